/*
 * Supplies engine air flow: on init and on each physics step it writes air times its wear modifier
 * into the car's new frame, where the carburetor later reads it from the old frame. Wear comes
 * from running the motor, and compatibility is judged only against a carburetor.
 */
using System;
using UnityEngine;

namespace JALVIVIK.Vehicle
{
	public class AirFilter : VComp
	{
		public bool forV;

		public float performanceRate = 1f;

		public float air = 1f;

		public AirFilter() { }

		public override void Init()
		{
			base.Init();
			UpdateFrame(car.newFrame);
		}

		private void FixedUpdate()
		{
			if (inited)
			{
				// Every 2000 ticks with the motor turning, wear scales with RPM: 3000 RPM at a
				// 0.02 s step removes about 0.0011, and wear stops once the modifier is 0.1 or
				// less.
				if (tick++ % 2000 == 0 && car.oldFrame.rpmMotor > 0f && modifier > 0.1f)
				{
					modifier -= car.oldFrame.rpmMotor * 3E-07f * Time.fixedDeltaTime * 60f;
				}
				UpdateFrame(car.newFrame);
			}
		}

		private void UpdateFrame (VFrame frame)
		{
			frame.airFlow = air * modifier;
		}

		public override void SetProp(VProp newProp)
		{
			try {
				base.SetProp(newProp);
			}
			catch {}
		}

		public override VProp GetProp()
		{
			VProp prop = base.GetProp();
			return prop;
		}

		public override string GetDetailedInfo (string str)
		{
			str = str.Replace("[forv]", GetLabelForDetailedInfo(string.Format("forv.{0}", forV ? "yes" : "no")));
			str = str.Replace("[performance]", performanceRate == 1 ? "-" : string.Format("{0:F0}%", (performanceRate - 1) * 100));
			return str;
		}

		protected override Compatibility InternalCheckCompatibility(VComp comp)
		{
			if (comp.Id == VComponent.Carburetor)
			{
				Carburetor present = (Carburetor)comp;
				// A V-engine filter accepts only a V6 or V8 carburetor.
				if (forV && present.distribution != Motor.Distributions.V6 && present.distribution != Motor.Distributions.V8)
				{
					return Compatibility.Distribution;
				}
				return Compatibility.Compatible;
			}
			return Compatibility.Incompatible;
		}
	}
}
