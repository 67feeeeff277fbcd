/*
 * Models engine oil: its amount, its mass and a quality value (modifier) that, together with motor
 * temperature, sets Power. Init looks up the car's Motor and OilFilter, and without a motor the
 * component stays uninitialised, so FixedUpdate does nothing. On each physics step while the motor
 * is Idle, it keeps mass in line with amount and recomputes Power. It also leaks oil when the
 * motor is worn and ages the oil through the filter.
 */
using System;
using UnityEngine;
namespace JALVIVIK.Vehicle
{
	public class Oil : VComp
	{
		public Oil.OilType type;
		[SerializeField]
		private float power = 1f;
		private OilFilter filter;
		private Water water;
		private Motor motor;
		public float viscosity = 0.003001f;
		[SerializeField]
		private float amount = 5f;
		private float massFactor = 1f;
		public float Temperature
		{
			get
			{
				if (this.motor != null)
					return this.motor.temperature;
				return 40f;
			}
		}
		public float MaxTemperature
		{
			get
			{
				if (this.motor != null)
					return this.motor.maxTemperature;
				return 200f;
			}
		}
		public float Power
		{
			get
			{
				return this.power;
			}
			set
			{
				this.power = value;
			}
		}
		public float Amount
		{
			get
			{
				return this.amount;
			}
			set
			{
				// Filling from empty restores modifier to 1, emptying sets it to 0, and NaN
				// becomes a full fill; the result is then clamped to 0..MaxAmount.
				if (amount == 0f && value > 0f)
				{
					modifier = 1f;
				}
				else if (value == 0f)
				{
					modifier = 0f;
				}
				else if (Single.IsNaN(value))
				{
					value = this.MaxAmount;
				}
				this.amount = Mathf.Clamp(value, 0f, this.MaxAmount);
			}
		}
		public float MaxAmount
		{
			get
			{
				if (this.motor != null)
				{
					return this.motor.maxOilAmount;
				}
				return 5f;
			}
		}
		public override void Init()
		{
			base.Init();
			if (this.inited)
			{
				this.filter = (OilFilter)this.car.Get("OilFilter", "Root");
				this.motor = (Motor)this.car.Get("Motor", "Root");
				this.mass = this.amount * this.massFactor;
				if (this.motor == null)
				{
					this.inited = false;
				}
			}
		}
		private void FixedUpdate()
		{
			if (!this.inited || this.motor.state != MotorState.Idle)
			{
				return;
			}
			// Without a filter, any oil is dropped at once, and the car's weight is recomputed
			// only if mass actually changed.
			if (this.filter == null && this.amount > 0f)
			{
				this.amount = 0f;
				if (this.mass != 0f)
				{
					this.mass = 0f;
					this.car.SetWeight(true);
				}
				return;
			}
			float targetMass = this.amount * this.massFactor;
			// Mass is resynced only when it falls below the target or exceeds it by more than 1,
			// which limits how often SetWeight runs.
			if (this.mass > targetMass + 1f || this.mass < targetMass)
			{
				this.mass = targetMass;
				this.car.SetWeight(true);
			}
			this.tick++;
			// Example: optimalTemp 90 at 90 degrees with modifier 1 gives (2 + 1) / 3 = 1; at 180
			// degrees it gives (1 + 1) / 3 ≈ 0.67.
			this.power = ((this.motor.optimalTemp / this.motor.temperature * 2f + this.modifier) / 3f);
			this.power = Mathf.Clamp01(this.power);
			if (amount > 0 && this.motor.Modifier < 0.9f && this.tick % 100 == 0)
			{
				// Example: motor Modifier 0.5 at 100 degrees loses 0.5 × 0.0001 × 100 = 0.005
				// every hundred steps.
				this.amount -= (1f - this.motor.Modifier) * 0.0001f * this.motor.temperature;
				if (this.amount < 0f)
				{
					this.amount = 0f;
				}
			}
			if (this.tick % 1000 == 0 && this.modifier > 0.1f && this.filter != null)
			{
				this.modifier -= this.motor.RPM * (1f - this.filter.Modifier) * this.motor.temperature * 1E-09f;
			}
		}
		public override void SetProp(VProp newProp)
		{
			try
			{
				base.SetProp(newProp);
				this.Amount = newProp.GetFloat("amount", this.amount);
			}
			catch
			{
			}
		}
		public override VProp GetProp()
		{
			VProp prop = base.GetProp();
			prop.SetFloat("amount", this.amount);
			return prop;
		}
		public override bool IsGood()
		{
			return base.IsGood() && this.amount > this.MaxAmount * 0.98f;
		}
		public enum OilType
		{
			Normal,
			Sport,
			Racing
		}
	}
}
