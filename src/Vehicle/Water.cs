/*
 * Simulates a car's coolant: its amount, its temperature and the mass it adds. Init links the
 * car's Motor, Radiator and Thermostat and takes the motor's temperature limits. Each physics step
 * pulls the coolant toward the motor's heat and boils coolant off at maximum temperature. It cools
 * through the radiator while the thermostat is absent or switched on. It also keeps the
 * component's mass in step with the amount and asks the car to recompute its weight. Only the
 * amount is persisted.
 */
using UnityEngine;

namespace JALVIVIK.Vehicle
{
	/// <summary>
	/// Holds the coolant amount and temperature of the car.
	/// </summary>
	public class Water : VComp
	{
		public const float MIN_TEMP = 40f;

		Motor motor = null;
		Radiator radiator = null;
		Thermostat thermostat = null;
				
		[SerializeField]
		float amount = 0.0f;
		
		public float maxAmount = 0.0f;
		
		[SerializeField]
		float temperature = MIN_TEMP;

		float maxTemperature = 150.0f;
		float minTemperature = MIN_TEMP;

		public float Temperature
		{
			get { return this.temperature; }
			// Clamps to the current limits, which Init replaces with the motor's own when a motor
			// exists.
			set { this.temperature = Mathf.Clamp(value, this.minTemperature, this.maxTemperature); }
		}

		public float MaxTemperature
		{
			get { return maxTemperature; }
			set { maxTemperature = value; }
		}

		public float Amount
		{
			get { return this.amount; }
			set 
			{
				// Writes are dropped entirely when no radiator was linked, and NaN is treated as a
				// full fill.
				if (radiator != null)
				{
					if (float.IsNaN(value))
						value = this.maxAmount;

					this.amount = Mathf.Clamp(value, 0, this.maxAmount);
				}
			}
		}

		public override void Init ()
		{
			base.Init ();

			if (this.inited)
			{
				this.motor = (Motor)car.Get("Motor", "Root");
				this.radiator = (Radiator)car.Get("Radiator", "Root");
				thermostat = (Thermostat)car.Get("Thermostat", "Root");
				
			}

			this.temperature = MIN_TEMP;
			this.mass = this.amount;

			// Without a radiator, any stored coolant is discarded.
			if(this.radiator == null && this.amount > 0)
			{
				this.amount = 0;
			}
			if(this.motor != null)
			{
				minTemperature = motor.minTemperature;
				maxTemperature = motor.maxTemperature;
			}
		}
	
		void FixedUpdate()
		{
			if (!this.inited)
			{
				this.Temperature = MIN_TEMP;
				return;
			}

			if (amount < 0) 
				amount = 0;

			// Mass may lag the amount by up to 1 before the car weight is recomputed: with amount
			// 5, a mass of 5.8 is kept and a mass of 6.2 is reset.
			if(this.mass > this.amount +1 || this.mass < this.amount)
			{
			    this.mass = this.amount;
				car.SetWeight(true);
			}

			if (this.motor != null)
			{
				// The motor temperature counts with weight 1 against the coolant amount. For
				// example, motor 100, amount 4 and coolant 60 give (100+240)/5 = 68, and the
				// coolant moves toward it at 5 times fixedDeltaTime.
				float mtmp = (this.motor.temperature + (this.amount * this.temperature))/(this.amount+1);
				this.temperature = Mathf.Lerp(this.temperature, mtmp, Time.fixedDeltaTime * 5);
			}
			if (this.amount == 0 && this.temperature > minTemperature)
			{
				this.temperature -= 0.001f;
				return;
			}
			if (this.temperature >= this.maxTemperature && this.amount > 0)
			{
				// Boil-off per step shrinks as the amount grows: amount 2 loses 0.005, amount 0.5
				// loses 0.02.
				this.amount -= 0.01f / this.amount;

				if (this.amount < 0)
					this.amount = 0;
			}
			if (this.radiator != null && this.amount > 0)
			{
				if(thermostat == null || (thermostat != null && thermostat.SwitchedOn))
				{
					// The fill ratio sets how far toward the radiator temperature the target lies;
					// half full targets the midpoint, which is then approached by fixedDeltaTime.
					float newTemperature = Mathf.Lerp(this.temperature, this.radiator.Temperature, this.amount/this.maxAmount);
					this.temperature = Mathf.Lerp(this.temperature, newTemperature, Time.fixedDeltaTime);
				}
			}
			
			this.temperature = Mathf.Clamp(this.temperature, this.minTemperature, this.maxTemperature);
		}
		
		#region Date

		public override void SetProp (VProp newProp)
		{
			try 
			{
				base.SetProp (newProp);
				this.amount = newProp.GetFloat ("amount", this.amount);
			} catch 
			{
			}
		}

		public override VProp GetProp ()
		{
			VProp newProp = base.GetProp ();
			newProp.SetFloat ("amount", this.amount);
			return newProp;
		}
		
		#endregion

		public override bool IsGood()
		{
			// Good only when the coolant is exactly at maxAmount.
			return base.IsGood() && this.amount == this.maxAmount;
		}
	}
}
