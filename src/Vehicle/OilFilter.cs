/*
 * Wears the filter while the car's RPM is positive: every 100th physics step, its modifier falls
 * by RPM × 1e-8 × VFactory.damageFactor, stopping once it is at or below 0.1.
 */
using UnityEngine;
namespace JALVIVIK.Vehicle
{
	public class OilFilter : VComp
	{
		public override void Init()
		{
			base.Init();
		}
		private void FixedUpdate()
		{
			if (!this.inited)
			{
				return;
			}
			if (this.tick++ % 100 == 0 && this.car.RPM > 0f && this.modifier > 0.1f)
			{
				this.modifier -= this.car.RPM * 1E-08f * VFactory.damageFactor;
			}
		}
		public override void SetProp(VProp newProp)
		{
			try
			{
				base.SetProp(newProp);
			}
			catch
			{
			}
		}
		public override VProp GetProp()
		{
			VProp prop = base.GetProp();
			return prop;
		}
	}
}
