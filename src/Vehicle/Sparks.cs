/*
 * Wears the sparks while the motor overheats: every 100th physics step with motor temperature at
 * or above its maximum, modifier drops by 0.06 × fixedDeltaTime. Needs a Motor, or it stays
 * uninitialised.
 */
using System;
using UnityEngine;
namespace JALVIVIK.Vehicle
{
	public class Sparks : VComp
	{
		private Motor motor;
		public float performanceRate = 1f;
		public override void Init()
		{
			base.Init();
			if (this.inited)
			{
				this.motor = (Motor)this.car.Get("Motor", "Root");
				if (this.motor == null)
				{
					this.inited = false;
				}
			}
		}
		private void FixedUpdate()
		{
			if (!this.inited)
			{
				return;
			}
			this.tick++;
			if (this.tick % 100 == 0 && this.motor.temperature >= this.motor.maxTemperature)
			{
				this.modifier -= 0.06f * Time.fixedDeltaTime;
			}
		}
		public override string GetDetailedInfo(string str)
		{
			// A rate of 1.15 shows as 15%.
			str = str.Replace("[performance]", (this.performanceRate == 1f) ? "-" : string.Format("{0:F0}%", (this.performanceRate - 1f) * 100f));
			return str;
		}
	}
}
