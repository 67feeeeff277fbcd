/*
 * Cools the coolant loop on each physics step. While the thermostat is open or absent, the
 * radiator's own temperature is blended with the Water component's temperature. It is then lowered
 * by a cooling term that grows with the gap to air temperature, pump, fan, condition and car
 * speed. The radiator also drives steam particles and sound while the water is above boiling, and
 * it leaks water when badly worn. Without a pump, it simply tracks the water temperature.
 */
using System;
using UnityEngine;
namespace JALVIVIK.Vehicle
{
	public class Radiator : VComp
	{
		private Water water;
		private WaterPump pump;
		private Thermostat thermostat;
		private Fan fan;
		[SerializeField]
		private float temperature;
		public ParticleSystem steam;
		public AudioSource steamSFX;
		public float steamSfxOwnVolume = 0.5f;
		public float coolingFactor = 1f;
		[SerializeField]
		private float boilingTemperature = 115f;
		private float optimalTemperatureOffset = 60f;
		private float airTemperature = 30f;
		public float Temperature
		{
			get
			{
				return this.temperature;
			}
			set
			{
				this.temperature = value;
				if (this.temperature < this.airTemperature)
				{
					this.temperature = this.airTemperature;
				}
			}
		}
		public override void Init()
		{
			base.Init();
			if (this.inited)
			{
				this.water = (Water)this.car.Get("Water", "Root");
				this.pump = (WaterPump)this.car.Get("WaterPump", "Root");
				this.thermostat = (Thermostat)this.car.Get("Thermostat", "Root");
				this.fan = (Fan)this.car.Get("Fan", "Root");
				if (this.water == null)
				{
					this.inited = false;
				}
			}
			this.temperature = 30f;
		}
		private void FixedUpdate()
		{
			if (this.car == null || this.water == null)
			{
				return;
			}
			// Example: at 90 degrees against 30 degrees of air, the strength is (90 - 30) / 60 =
			// 1.
			float coolingStrength = (this.temperature - this.airTemperature) / this.optimalTemperatureOffset;
			if (this.pump != null)
			{
				coolingStrength *= this.pump.Modifier;
			}
			else
			{
				this.temperature = this.water.Temperature;
				return;
			}
			if (this.fan != null)
			{
				coolingStrength *= this.fan.coolingFactor;
			}
			// Unity's bool conversion makes a missing thermostat count as open. Example mix:
			// radiator at 30 and 5 units of water at 90 with modifier 1 gives (30 + 450) / 6 = 80.
			if (!this.thermostat || (this.thermostat != null && this.thermostat.SwitchedOn))
			{
				this.Temperature = (this.temperature + this.water.Amount * this.water.Temperature) / (this.water.Amount + (0.7f + this.modifier * 0.3f));
			}
			// At speed 70, the airflow term alone adds one full coolingFactor of cooling per step.
			float cooling = this.modifier * coolingStrength * (this.coolingFactor * 0.7f);
			cooling += this.coolingFactor * (this.car.speed / 70f);
			this.Temperature -= cooling;
			if (this.water.Temperature > this.boilingTemperature && this.water.Amount > 0f)
			{
				this.water.Temperature = (this.water.Temperature > this.water.MaxTemperature) ? this.water.MaxTemperature : this.water.Temperature;
				// Runs from 0 at boilingTemperature to 1 at the water's MaxTemperature, which the
				// line above enforces as a ceiling.
				float boilIntensity = (this.water.Temperature - this.boilingTemperature) / (this.water.MaxTemperature - this.boilingTemperature);
				var main = this.steam.main;
				var rateOverTime = this.steam.emission.rateOverTime;
				main.startLifetime = 3f + 3f * boilIntensity;
				this.steamSFX.volume = VComp.sfxVolume * boilIntensity * 0.7f * this.steamSfxOwnVolume;
				this.steamSFX.pitch = 1f + boilIntensity;

				// MinMaxCurve is a value type, so the edited rate only takes effect once it is
				// written back to the emission module below. Example: speed 36 gives 36 / 3.6 × 20
				// = 200; at speed 4 or below, it is 150.
				rateOverTime.constantMax = ((this.car.speed > 4f) ? (this.car.speed / 3.6f * 20f) : 150f);
				rateOverTime.constantMin = rateOverTime.constantMax;
				var emission = this.steam.emission;
				emission.rateOverTime = rateOverTime;
				main.startSize = (1.5f + this.car.speed / 100f);
				main.startColor = new Color(1f, 1f, 1f, 0.3f + boilIntensity * 0.7f);

				if (!this.steam.isPlaying)
				{
					this.steam.Play();
				}
				if (!this.steamSFX.isPlaying)
				{
					this.steamSFX.Play();
				}
			}
			else
			{
				if (this.steam.isPlaying)
				{
					this.steam.Stop();
				}
				if (this.steamSFX.isPlaying)
				{
					this.steamSFX.Stop();
				}
			}
			this.tick++;
			// Example leak: modifier 0.2 at 5000 RPM loses 0.8 × 0.03 × 1 = 0.024 every hundred
			// steps.
			if (this.tick % 100 == 0 && this.modifier < 0.5f && this.water.Amount > this.water.maxAmount * 0.5f)
			{
				this.water.Amount -= (1f - this.modifier) * 0.03f * (this.car.RPM / 5000f);
				if (this.water.Amount < 0.5f)
				{
					this.water.Amount = 0.5f;
				}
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
		public override void OnSFXVolumeChanged(float volume)
		{
			if (this.steamSFX != null)
			{
				this.steamSFX.volume = volume * this.steamSfxOwnVolume;
			}
		}
		public override string GetDetailedInfo(string str)
		{
			str = str.Replace("[mass]", string.Format("{0:F1}", this.mass));
			str = str.Replace("[coolingeffect]", string.Format("{0:F1}", this.coolingFactor));
			return str;
		}
	}
}
