/*
 * Computes brake torque for the wheel of the Hub found above it, combining the handbrake on rear
 * hubs with the curved foot-brake input. Braking a turning wheel builds heat; past damageHeat,
 * heat thins fluid effectiveness and wears the part, and it cools in steps once braking stops.
 * Init widens the wheel to the brake radius and disables the part when no hub or wheel is found.
 */
using System;
using UnityEngine;

namespace JALVIVIK.Vehicle
{
	public class Brake : VComp
	{
		public float brakeTorque;
		public Vector3 mirroringScale = Vector3.one;
		public float brakePower = 500f;
		public int damageHeat = 300;
		public AnimationCurve controlCurve;
		public float radius;
		private float fluid;
		private float brakeHeat;
		private Hub hub;
		private WheelCollider wheel;

		public float Heat
		{
			get
			{
				return this.brakeHeat;
			}
		}

		public Brake() { }

		public override void Init()
		{
			base.Init();
			this.fluid = 1f;
			this.hub = (Hub)VFactory.FindComponentUp("Hub", base.transform, false);
			if (this.hub != null)
			{
				this.wheel = this.hub.wheel;
				if (this.wheel == null)
				{
					this.hub.Init();
					this.wheel = this.hub.wheel;
				}
				if (this.wheel != null && this.wheel.radius < this.radius)
				{
					// Raises the wheel radius to exactly the brake radius when the wheel is
					// smaller.
					this.wheel.radius += this.radius - this.wheel.radius;
				}
				Transform model = VFactory.FindChild(base.transform, "3D");
				if (model != null)
				{
					model.localScale = ((!hub.IsLeft) ? Vector3.one : mirroringScale);
				}
			}
			if (this.hub == null || this.wheel == null)
			{
				inited = false;
			}
		}

		private void FixedUpdate()
		{
			if (!inited)
			{
				this.brakeTorque = 0f;
				this.brakeHeat = 0f;
				this.fluid = 1f;
				return;
			}
			if (car.brakeLock)
			{
				this.brakeTorque = 1000f;
				car.brakeLightSwitch = false;
				return;
			}
			// Unity returns the fixed step for deltaTime inside FixedUpdate, so this is 1 at 60
			// Hz.
			float stepScale = Time.deltaTime * 60f;
			this.brakeTorque = 0f;
			if (!this.hub.IsFront)
			{
				this.brakeTorque += car.handBraking * this.brakePower * modifier * 2.25f;
			}

			float brakeInput = this.controlCurve.Evaluate(car.brake);
			if (brakeInput > 0f)
			{
				car.brakeLightSwitch = true;
				if (this.wheel.rpm > 0f)
				{
					this.brakeHeat += 0.5f * stepScale;
					if (this.brakeHeat > 0f)
					{
						// Lerp clamps its ratio, so fluid stays 1 up to damageHeat and falls after
						// that: heat 600 with damageHeat 300 gives 0.5, about the lowest reached,
						// since heat is capped near twice damageHeat.
						this.fluid = Mathf.Lerp(0f, 1f, this.damageHeat / this.brakeHeat);
					}
					if (this.brakeHeat > this.damageHeat)
					{
						this.Modifier -= this.wheel.rpm * 0.00000001f * stepScale;
						if (this.brakeHeat > this.damageHeat * 2)
						{
							this.brakeHeat = this.damageHeat * 2;
						}
					}
					if (tick++ % 100 == 0)
					{
						this.Modifier -= 0.0001f * brakeInput * (this.wheel.rpm / 100f) * stepScale;
					}
				}
				this.brakeTorque += brakeInput * this.brakePower * this.fluid * this.modifier;
			}
			else
			{
				car.brakeLightSwitch = false;
			}
			// Cooling is checked when the tick counter hits a multiple of 10, dropping 0.3 per 60
			// Hz step while the pedal is off or the wheel is stopped, never below 0.
			if (tick++ % 10 == 0)
			{
				if (brakeInput == 0f || this.wheel.rpm == 0f)
				{
					this.brakeHeat -= 0.3f * stepScale;
					if (this.brakeHeat < 0f)
					{
						this.brakeHeat = 0f;
					}
				}
			}
		}
		public override string GetDetailedInfo (string str)
		{
			// The radius in metres is shown as a diameter in millimetres, so 0.15 reads 300.
			str = str.Replace("[diameter]", string.Format("{0:F0}", this.radius * 2000f));
			str = str.Replace("[force]", string.Format("{0:F0}", this.brakePower));
			str = str.Replace("[damageheat]", string.Format("{0:F0}", this.damageHeat));
			return str;
		}
	}
}
