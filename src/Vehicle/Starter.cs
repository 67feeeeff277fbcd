/*
 * Cranks the motor using the battery. While switched on, each physics step reads the previous
 * VFrame (car.oldFrame) and works out the current drawn and the power delivered. It then writes
 * rpm, consumption and motor state into car.newFrame through UpdateFrame. Cranking ends when the
 * old frame reports a running motor, or after maxStartingTime seconds, when it broadcasts two
 * events. Init needs both a Motor and a Battery.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
namespace JALVIVIK.Vehicle
{
	public class Starter : VComp
	{
		public AudioSource starterSFX;
		public float starterSfxOwnVolume = 1f;
		public float power;
		public float rpm;
		private Motor motor;
		private Battery battery;
		private int curve;
		private float otherConsumption;
		private float cancelStarterTime;
		private float speed;
		private bool isOn;
		private float actualPower;
		private float amp;
		private List<VComp> list = new List<VComp>();
		private float maxStartingTime = 3f;
		public bool IsOn
		{
			get
			{
				return this.isOn;
			}
			// Switching off resets the timeout and stops the starter sound.
			set
			{
				this.isOn = value;
				if (this.car != null)
				{
					this.car.newFrame.switchStarter = value;
				}
				if (!value)
				{
					this.cancelStarterTime = this.maxStartingTime;
					this.PlaySound(this.starterSFX, false, true);
				}
			}
		}
		public override void Init()
		{
			base.Init();
			this.curve = 90;
			this.isOn = false;
			if (this.inited)
			{
				this.battery = (Battery)this.car.Get("Battery", "Root");
				this.motor = (Motor)this.car.Get("Motor", "Root");
				this.list = this.car.GetComponentsByType("Electric");
				if (this.motor == null || this.battery == null)
				{
					this.inited = false;
				}
			}
			this.cancelStarterTime = this.maxStartingTime;
		}
		private void FixedUpdate()
		{
			if (!this.inited || !this.isOn)
			{
				if (this.starterSFX != null && this.starterSFX.isPlaying)
				{
					this.starterSFX.Stop();
				}
				// Zero consumption while off keeps the starter from loading the battery.
				this.consumption = 0f;
				return;
			}
			VFrame frame = this.car.oldFrame;
			this.consumption = 0f;
			this.otherConsumption = 0f;
			if (frame.isRunningMotor)
			{
				this.IsOn = false;
				this.cancelStarterTime = this.maxStartingTime;
				this.UpdateFrame(car.newFrame);
				return;
			}
			if (this.cancelStarterTime < 0f)
			{
				// The field is cleared directly, so the sound stops on the next step through the
				// branch above, and newFrame is updated by UpdateFrame.
				this.isOn = false;
				this.cancelStarterTime = this.maxStartingTime;
				this.car.Event(UpdateCommand.Notify, 4f, 0f, VComponent.All, SubSystem.None);
				this.car.Event(UpdateCommand.InternalCommand, 9f, 0f, VComponent.All, SubSystem.None);
				this.UpdateFrame(car.newFrame);
				return;
			}
			this.cancelStarterTime -= Time.fixedDeltaTime;
			if (frame.stateMotor == MotorState.Idle)
			{
				this.rpm = frame.rpmMotor;
				// Example wear: 800 rpm with a 0.02 s step gives 800 × 1e-5 × 0.02 × 60 ≈ 0.0096
				// per step.
				this.modifier -= frame.rpmMotor * 1E-05f * Time.fixedDeltaTime * 60f;
				this.UpdateFrame(car.newFrame);
				return;
			}
			this.motor.state = MotorState.Start;
			this.CalculatePower();
			this.PlaySound(this.starterSFX, true, true);
			// Example: full power with a 0.02 s step adds 15 × 1.2 = 18 rpm per step.
			this.rpm = frame.rpmMotor + this.actualPower * 15f * Time.fixedDeltaTime * 60f;
			this.UpdateFrame(car.newFrame);
		}
		private void UpdateFrame(VFrame frame)
		{
			frame.powerStarter = this.actualPower;
			frame.amperStarter = this.amp;
			frame.actualConsumptionStarter = this.consumption;
			frame.switchStarter = this.isOn;
			frame.modifierStarter = this.modifier;
			frame.rpmStarter = this.rpm;
			frame.stateMotor = this.motor.state;
		}
		private void PlaySound(AudioSource sfx, bool play = true, bool loop = true)
		{
			if (sfx != null)
			{
				if (!play)
				{
					if (sfx.isPlaying)
					{
						sfx.Stop();
						return;
					}
				}
				else if (play)
				{
					if (!sfx.isPlaying)
					{
						sfx.loop = loop;
						sfx.Play();
					}
					if (sfx.isPlaying)
					{
						sfx.volume = VComp.sfxVolume;
						// Example pitch: a stalled motor at power 0.5 gives (1 + 0) × 0.5 = 0.5;
						// the floor is 0.2.
						sfx.pitch = Mathf.Max((1f + this.motor.RPM / this.motor.MinRPM / 4f) * this.actualPower, 0.2f);
					}
				}
			}
		}
		private void CalculatePower()
		{
			// curve starts at 90 from Init, so the sine ripple begins at its peak and then cycles
			// through 0..360 degrees.
			if (this.curve < 360)
			{
				this.curve++;
			}
			else
			{
				this.curve = 0;
			}
			float ripple = (Mathf.Sin(this.curve * Mathf.Deg2Rad) + 1f) / 2f;
			// Clamping keeps the draw between half and all of requiredAmper. Below modifier 0.7, a
			// worn starter draws more; for example, 0.5 gives 1.5 times.
			this.amp = Mathf.Clamp(this.requiredAmper * ripple, this.requiredAmper / 2f, this.requiredAmper);
			if (this.modifier < 0.7f)
			{
				this.amp += this.amp * (1f - this.modifier);
			}
			// otherConsumption was reset in FixedUpdate, so this sums only this step's positive
			// draws from electric components.
			foreach (VComp comp in this.list)
			{
				if (comp.consumption > 0f)
				{
					this.otherConsumption += comp.consumption;
				}
			}
			float powerFactor = 1f;
			VFrame frame = car.oldFrame;
			if (frame.amperBattery - this.otherConsumption - this.amp > 0f)
			{
				if (this.amp < frame.amperBattery - this.otherConsumption)
				{
					this.consumption = this.amp;
					powerFactor = this.modifier;
				}
				else
				{
					this.consumption = frame.amperBattery - this.otherConsumption / 2f;
					powerFactor = this.modifier * this.consumption / this.amp;
				}
				if (this.modifier <= maxDamage)
				{
					// Force stop
					this.consumption = amp;
					powerFactor = 0f;
					rpm = 0;
				}
			}
			else
			{
				// When the battery cannot cover the other loads plus the starter, the starter
				// takes the battery's whole current and delivers no power.
				this.consumption = frame.amperBattery;
				powerFactor = 0f;
				rpm = 0;
			}

			// Mathf.Lerp clamps its factor, so displacement maps linearly onto 0..500 and caps at
			// 10000. For example, 2000 gives 100, so power 50 at factor 1 yields 0.5.
			float dis = Mathf.Lerp(0f, 500f, motor.displacement / 10000);
			this.actualPower = Mathf.Clamp((powerFactor * this.power)/dis, 0f, 1f);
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
		public override void OnSFXVolumeChanged(float volume)
		{
			if (this.starterSFX != null)
			{
				this.starterSFX.volume = volume * this.starterSfxOwnVolume;
			}
		}
		public override string GetDetailedInfo(string str)
		{
			str = str.Replace("[mass]", string.Format("{0:F1}", this.mass));
			str = str.Replace("[power]", string.Format("{0:F1}", this.power));
			return str;
		}
	}
}
