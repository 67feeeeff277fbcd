/*
 * Models the battery's charge and voltage each physics step and publishes charge level, current
 * and the supply ratio to the car's new frame. Init must run first to cache the generator and the
 * car's electric parts. Without a generator the battery computes how much of the parts' demand it
 * can meet and drains accordingly. With one, the generator's charge rate raises voltage and either
 * charges or drains the battery instead, and the supply ratio keeps its last value.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace JALVIVIK.Vehicle
{
	public class Battery : VComp
	{
		private Generator generator;

		private float actualConsumptionRatio;
		[SerializeField]
		private float fullchargetime = 21600f;
		[SerializeField]
		private float chargeLevel = 1f;
		[SerializeField]
		private float maxAmper = 650f;
		[SerializeField]
		private float currentAmper = 650f;
		private float volt = 13.5f;
		[SerializeField]
		private float ah = 55f;
		private float voltage = 12f;
		private List<VComp> list = new List<VComp>();

		public float ChargeLevel
		{
			get
			{
				return this.chargeLevel;
			}
			set
			{
				this.chargeLevel = value;
			}
		}

		public float MaxAmper
		{
			get
			{
				return this.maxAmper;
			}
			set
			{
				this.maxAmper = value;
			}
		}

		public float CurrentAmper
		{
			get
			{
				return this.currentAmper;
			}
			set
			{
				this.currentAmper = value;
			}
		}

		public float ActualConsumptionRatio
		{
			get
			{
				return this.actualConsumptionRatio;
			}
		}

		public float Volt
		{
			get
			{
				return this.volt;
			}
			set
			{
				this.volt = value;
			}
		}

		public float Ah
		{
			get
			{
				return this.ah;
			}
			set
			{
				this.ah = value;
			}
		}

		public Battery() { }

		public override void Init()
		{
			base.Init();
			this.generator = (Generator)car.Get("Generator", "Root");
			this.list = car.GetComponentsByType("Electric");
			UpdateFrame(car.newFrame);
		}

		private void FixedUpdate()
		{
			if (inited)
			{
				if (tick++ % 100 == 0)
				{
					if (modifier > 0.1f)
					{
						modifier -= 0.000000001f * Time.fixedDeltaTime * 60f;
					}
				}

				// Current falls with charge and wear, and voltage maps that fraction onto 9–13 V,
				// so a full, unworn battery reads 13 V before any generator boost.
				currentAmper = MaxAmper * chargeLevel * modifier;
				volt = 9f + currentAmper / MaxAmper * 4f;

				if (generator == null)
				{
					CalculateConsumptionRatio();
					UpdateFrame(car.newFrame);
					return;
				}

				float chargePart = 1.0f/30f;

				volt += generator.ChargeRate / generator.MaxAmper * 5f;

				if (generator.ChargeRate > 0f && chargeLevel < 1f) {
					// Charging slows as the level nears 1 because the gain is scaled by the
					// remaining capacity (1 - chargeLevel).
					chargeLevel += modifier * ( generator.ChargeRate * (1f- chargeLevel) /  generator.MaxAmper  )* (chargePart/fullchargetime);
				}
				else if (generator.ChargeRate < 0f && chargeLevel > 0f)
				{
					chargeLevel -= generator.ChargeRate * -1f / Ah * (chargePart / 2000f);		// chargeRate는 음수이니 조심...
				}
				UpdateFrame(car.newFrame);
			}
		}

		private void UpdateFrame (VFrame frame)
		{
			frame.actualConsumptionBattery = actualConsumptionRatio;  // 밧데리를 소모하는 부품끼리 부품 수요 값이랑 전력 수급 비율을 곱하는 용도. with CalculateConsumptionRatio
			frame.levelBattery = chargeLevel;
			frame.amperBattery = currentAmper;
		}

		private void CalculateConsumptionRatio()
		{
			float requiredAmper = 0f;
			foreach (VComp comp in list)
			{
				if (comp.consumption > 0f)
				{
					if (comp.Id != VComponent.Starter)
					{
						requiredAmper += comp.requiredAmper;
					}
					else
					{
						Starter starter = comp.GetComponent<Starter>();
						requiredAmper += starter.consumption;
					}
				}
			}
			// With no demand and positive current, the division gives infinity, which clamps to
			// full supply; since demand is zero, nothing drains.
			actualConsumptionRatio = Mathf.Clamp01(currentAmper / requiredAmper);		// 전력수요에 얼마나 충족되었는지가 actualConsumptionRatio
			// Drain is the supplied current over capacity: 100 A demanded from a 55 Ah battery at
			// full supply removes about 0.00003 per step.
			chargeLevel -= requiredAmper * actualConsumptionRatio / Ah * 1.6666667E-05f;

		}

		public override void SetProp(VProp newProp)
		{
			try {
				base.SetProp(newProp);
				// Any exception is swallowed, so a failing base read leaves chargeLevel as it was.
				chargeLevel = newProp.GetFloat("chargeLevel", chargeLevel);
			}
			catch {}
		}

		public override VProp GetProp()
		{
			VProp prop = base.GetProp();
			prop.SetFloat("chargeLevel", chargeLevel);
			return prop;
		}
		public override string GetDetailedInfo (string str)
		{
			str = str.Replace("[volt]", string.Format("{0:F0}", voltage));
			str = str.Replace("[ah]", string.Format("{0:F0}", ah));
			str = str.Replace("[maxamp]", string.Format("{0:F0}", maxAmper));
			return str;
		}
	}
}
