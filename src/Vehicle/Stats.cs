/*
 * Keeps a car's record and condition: model year, number plate, mileage, top speed, price factor,
 * race points, dirt, wear, rust and light switch, all saved and loaded through VProp. Each physics
 * step adds the distance driven to mileage and dirt unless the AI mode is Stop or Parking. Rim
 * reads Dirt and Rust from here when handling its UpdateMaterials command. ApplyMaterialFactors
 * broadcasts an internal command and then zeroes the condition values.
 */
using UnityEngine;
namespace JALVIVIK.Vehicle
{
	public class Stats : VComp
	{
		[SerializeField]
		private int modelYear;
		[SerializeField]
		private float mileage;
		[SerializeField]
		private float topSpeed;
		[SerializeField]
		private float priceFactor = 1f;
		[SerializeField]
		private float racePoints;
		[SerializeField]
		private string numberPlate = string.Empty;
		[SerializeField]
		private float dirt;
		[SerializeField]
		private float wear;
		[SerializeField]
		private float rust;
		[SerializeField]
		private bool lightSwitch;
		public int ModelYear
		{
			get
			{
				return this.modelYear;
			}
			set
			{
				this.modelYear = value;
			}
		}
		public float Mileage
		{
			get
			{
				return this.mileage;
			}
			set
			{
				this.mileage = value;
			}
		}
		public float TopSpeed
		{
            get
			{
				return this.topSpeed;
			}
			set
			{
				this.topSpeed = value;
			}
		}
		public float PriceFactor
		{
			get
			{
				return this.priceFactor;
			}
			set
			{
				this.priceFactor = value;
			}
		}
		public float RacePoints
		{
			get
			{
				return this.racePoints;
			}
			set
			{
				this.racePoints = value;
			}
		}
		public string NumberPlate
		{
			get
			{
				return this.numberPlate;
			}
			set
			{
				this.numberPlate = value;
			}
		}
		/// <summary>
		/// No clamping is applied, so dirt can grow past 1.
		/// </summary>
		public float Dirt
		{
			get
			{
				return this.dirt;
			}
			set
			{
				this.dirt = value;
			}
		}
		public float Wear
		{
			get
			{
				return this.wear;
			}
			set
			{
				this.wear = value;
			}
		}
		public float Rust
		{
			get
			{
				return this.rust;
			}
			set
			{
				this.rust = value;
			}
		}
		public bool LightSwitch
		{
			get
			{
				return this.lightSwitch;
			}
			set
			{
				this.lightSwitch = value;
			}
		}
		private void FixedUpdate()
		{
			if (!this.inited)
			{
				return;
			}
			// Inside FixedUpdate, Unity's Time.deltaTime equals the fixed step, so at 20 m/s and
			// 0.02 s this adds 0.0004 to mileage.
			float distance = this.car.RigidBody.velocity.magnitude * Time.deltaTime * 0.001f;
			if (this.car.AiMode != AIMode.Stop && this.car.AiMode != AIMode.Parking)
			{
				this.mileage += distance;
				// Dirt, sand and salt lake also fall through to the final else below, so they gain
				// distance / 10 + distance / 50. Gravel gains distance / 20, and other surfaces
				// gain distance / 50.
				if (this.car.Surface == SurfaceMap.SurfaceType.DIRT || this.car.Surface == SurfaceMap.SurfaceType.SAND || this.car.Surface == SurfaceMap.SurfaceType.SALTLAKE)
				{
					this.Dirt += distance / 10f;
				}
				if (this.car.Surface == SurfaceMap.SurfaceType.GRAVEL)
				{
					this.Dirt += distance / 10f / 2f;
				}
				else
				{
					this.Dirt += distance / 10f / 5f;
				}
			}
		}
		public void ApplyMaterialFactors()
		{
			this.car.Event(UpdateCommand.InternalCommand, 12f, 0f, VComponent.All, SubSystem.None);
			this.Dirt = 0f;
			this.Wear = 0f;
			this.Rust = 0f;
		}
		public override void SetProp(VProp newProp)
		{
			try
			{
				base.SetProp(newProp);
				// Each key falls back to the current value, so missing keys leave fields
				// unchanged. An exception is swallowed, keeping the fields already set.
				this.ModelYear = newProp.GetInt("modelYear", this.modelYear);
				this.NumberPlate = newProp.GetString("numberPlate", this.numberPlate);
				this.Mileage = newProp.GetFloat("mileage", this.mileage);
				this.TopSpeed = newProp.GetFloat("topSpeed", this.topSpeed);
				this.PriceFactor = newProp.GetFloat("priceFactor", this.priceFactor);
				this.RacePoints = newProp.GetFloat("racePoints", this.racePoints);
				this.Dirt = newProp.GetFloat("dirt", this.dirt);
				this.Wear = newProp.GetFloat("wear", this.wear);
				this.Rust = newProp.GetFloat("rust", this.rust);
				this.LightSwitch = newProp.GetBool("lightSwitch", this.lightSwitch);
			}
			catch
			{
			}
		}
		public override VProp GetProp()
		{
			VProp prop = base.GetProp();
			// Keys match SetProp, so a saved prop loads back to the same values.
			prop.SetInt("modelYear", this.modelYear);
			prop.SetString("numberPlate", this.numberPlate);
			prop.SetFloat("mileage", this.mileage);
			prop.SetFloat("topSpeed", this.topSpeed);
			prop.SetFloat("priceFactor", this.priceFactor);
			prop.SetFloat("racePoints", this.racePoints);
			prop.SetFloat("dirt", this.dirt);
			prop.SetFloat("wear", this.wear);
			prop.SetFloat("rust", this.rust);
			prop.SetBool("lightSwitch", this.lightSwitch);
			return prop;
		}
	}
}
