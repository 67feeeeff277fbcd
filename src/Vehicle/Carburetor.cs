/*
 * Turns pedal input into a fuel-air mixture published in the car's new frame. Each physics step it
 * reads acceleration, air flow and fuel performance from the car's old frame. It combines them
 * with its own wear modifier and writes throttle, mixture and modifier to the new frame, and
 * Update turns the valve model to match. Init needs both a Motor and a Fuel part, or the
 * carburetor stays inactive.
 */
using System;
using UnityEngine;

namespace JALVIVIK.Vehicle
{
	public class Carburetor : VComp
	{
		public enum BarrelType
		{
			twin,
			single
		}

		public GameObject valve;

		public float choke = 0f;
		public float sensitivity = 1f;
		public float baseLevel = 0.1f;
		public float throtle = 0f;
		public float mixture = 0f;
		public float factoryMaxFlow;

		[SerializeField]
		private BarrelType type = BarrelType.twin;

		public Motor.Distributions distribution;

		public AnimationCurve controlCurve;

		public Motor motor;

		public Fuel fuel;

		public float air = 1;

		private float gas = 1;

		public Carburetor() { }

		public override void Init()
		{
			base.Init();
			if (inited)
			{
				motor = (Motor)car.Get("Motor", "Root");
				fuel = (Fuel)car.Get("Fuel", "Root");
				if (fuel != null)
				{
					gas = fuel.performance;
				}
				else
				{
					gas = 1f;
				}
				if (motor == null || fuel == null)
				{
					inited = false;
				}
			}
			// Runs even when inactive, publishing the current field values to the new frame.
			UpdateFrame(car.newFrame);
		}

		private void FixedUpdate()
		{
			if (inited)
			{
				VFrame frame = car.oldFrame;

				throtle = Mathf.Clamp01(controlCurve.Evaluate(frame.acceleration));
				float condition = Modifier;

				air = frame.airFlow;
				gas = frame.fuelPerformance;

				// Example: fuel 1, air 0.9, throttle 0.5 and modifier 0.8 give 0.36; a closed
				// throttle gives 0, which is lifted to baseLevel.
				mixture = gas * air * throtle * condition;
				if (mixture < baseLevel)
				{
					mixture = baseLevel;
				}
				// An empty tank overrides the idle floor with 0; below 1 the mixture jitters
				// randomly between a third of its value and the full value.
				if (frame.fuelAmount == 0f)
				{
					mixture = 0f;
				}
				else if (frame.fuelAmount < 1f)
				{
					mixture = UnityEngine.Random.Range(mixture / 3f, mixture);
				}
				UpdateFrame(car.newFrame);
			}
		}

		private void UpdateFrame (VFrame frame)
		{
			frame.throtleCarb = throtle;
			frame.mixtureCarb = mixture;
			frame.modifierCarb = modifier;
		}

		private void Update()
		{
			if (inited && car != null && motor != null)
			{
				if (motor.RPM == 0f)
				{
					// The valve rests closed while the engine is stopped and otherwise opens up to
					// 90° with throttle.
					valve.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, 0f));
				}
				else
				{
					float x = 90f * this.throtle;
					Quaternion b = Quaternion.Euler(new Vector3(x, 0f, 0f));
					valve.transform.localRotation = b;
				}
			}
		}

		public override void SetProp(VProp newProp)
		{
			try {
				base.SetProp(newProp);
				sensitivity = newProp.GetFloat("sensitivity", sensitivity);
			}
			catch {}
		}

		public override VProp GetProp()
		{
			VProp prop = base.GetProp();
			prop.SetFloat("sensitivity", this.sensitivity);
			return prop;
		}

		protected override Compatibility InternalCheckCompatibility(VComp comp)
		{
			if (comp.Id == VComponent.Motor)
			{
				Motor present = (Motor)comp;
				// A motor is accepted only with the same distribution; any other part is
				// incompatible.
				if (present.distribution != this.distribution)
				{
					return Compatibility.Distribution;
				}
				return Compatibility.Compatible;
			}
			return Compatibility.Incompatible;
		}
		public override string GetDetailedInfo (string str)
		{
			str = str.Replace("[distribution]", GetLabelForDetailedInfo(string.Format("distribution.{0}", distribution.ToString())));
			str = str.Replace("[barrels]", GetLabelForDetailedInfo(string.Format("barrels.{0}", type.ToString())));
			str = str.Replace("[factoryflow]", string.Format("{0:F0}", factoryMaxFlow));
			str = str.Replace("[baselevel]", string.Format("{0:F2}", baseLevel));
			return str;
		}
	}
}
