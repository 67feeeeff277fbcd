/*
 * Holds a wheel rim's appearance and sets up its wheel. Init finds the Hub above the rim, takes
 * the hub's WheelCollider and sizes it from this rim and any child Tire. The appearance setters
 * only mark the material stale. Update then calls UpdateTextures, which shows a plain paint
 * material when dirt and rust are both zero; otherwise it rebuilds a procedural material
 * asynchronously and swaps it in once finished. SavePaintState and ApplyPaintState snapshot and
 * restore the appearance.
 */
using System;
using UnityEngine;
namespace JALVIVIK.Vehicle
{
	public class Rim : VComp
	{
		public enum RimMaterial
		{
			steel,
			alloy,
			magnesium
		}
		public Rim.RimMaterial rimMaterial;
		private Color rimcolor = Color.white;
		private Color dirtcolor = new Color(0.2549019607843137f, 0.11764705882352941f, 0.011764705882352941f);
		private float metallic = 0.3f;
		private float dirt;
		private float rust;
		private float roughness;
		public float R = 17f;
		public float radius = 0.215f;
		public float width = 200f;
		public Material paintMaterial;
		public ProceduralMaterial rimPbr;
		public MeshRenderer rim;
		[HideInInspector]
		public WheelCollider wheel;
		[HideInInspector]
		public Hub hub;
		private bool isGrounded;
		/// <summary>
		/// True from the start of a procedural rebuild until UpdateTextures sees that it has
		/// finished.
		/// </summary>
		private bool processing;
		/// <summary>
		/// Records whether the running rebuild raised VFactory.Loading, so that only that rebuild
		/// lowers it.
		/// </summary>
		private bool loadingCounted;
		/// <summary>
		/// Set by any setter that changes a value; cleared only once UpdateTextures has pushed the
		/// values to a material.
		/// </summary>
		private bool invalidMaterial;
		private ProceduralMaterial substanceReference;
		private float initialMetallic;
		private float initialRoughness;
		private float initialDirt;
		private float initialRust;
		private Color initialColor = Color.white;
		private PaintMode mode;
		public Color Rimcolor
		{
			get
			{
				return this.rimcolor;
			}
			set
			{
				if (value != this.rimcolor)
				{
					this.invalidMaterial = true;
				}
				this.rimcolor = value;
			}
		}
		public Color Dirtcolor
		{
			get
			{
				return this.dirtcolor;
			}
			set
			{
				if (value != this.dirtcolor)
				{
					this.invalidMaterial = true;
				}
				this.dirtcolor = value;
			}
		}
		public float Dirt
		{
			get
			{
				return this.dirt;
			}
			set
			{
				// The comparison uses the unclamped value, so setting 1.5 over a stored 1 still
				// flags a rebuild.
				if (value != this.dirt)
				{
					this.invalidMaterial = true;
				}
				this.dirt = Mathf.Clamp01(value);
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
				if (value != this.rust)
				{
					this.invalidMaterial = true;
				}
				this.rust = value;
			}
		}
		public float InitialRust
		{
			get
			{
				return this.initialRust;
			}
		}
		public float InitialDirt
		{
			get
			{
				return this.initialDirt;
			}
		}
		public float Roughness
		{
			get
			{
				return this.roughness;
			}
			set
			{
				// Clamping happens before the comparison, so out-of-range writes at a limit that
				// is already stored do not trigger a rebuild.
				value = ((value < 0f) ? 0f : value);
				value = ((value > 1f) ? 1f : value);
				if (value != this.roughness)
				{
					this.invalidMaterial = true;
				}
				this.roughness = value;
			}
		}
		public float Metallic
		{
			get
			{
				return this.metallic;
			}
			set
			{
				value = ((value < 0f) ? 0f : value);
				value = ((value > 1f) ? 1f : value);
				if (value != this.metallic)
				{
					this.invalidMaterial = true;
				}
				this.metallic = value;
			}
		}
		public bool Grounded
		{
			get
			{
				if (this.hub != null)
					return this.hub.Grounded;
				// Without a hub, the rim counts as grounded.
				return true;
			}
		}
		public override void Init()
		{
			base.Init();
			this.hub = (Hub)VFactory.FindComponentUp("Hub", base.transform, false);
			if (this.hub != null)
			{
				this.wheel = this.hub.wheel;
			}
			// Returning here skips Reset, which uses both the wheel and the hub.
			if (this.wheel == null)
			{
				this.inited = false;
				return;
			}
			this.Reset();
			this.InitProceduralTextures();
		}
		public void Reset()
		{
			if (this.wheel != null)
			{
				Tire tire = base.gameObject.GetComponentInChildren<Tire>();
				if (tire != null)
				{
					// Example: a 10 kg rim with a 15 kg tire gives 25 kg and a damping rate of 25
					// / 150 ≈ 0.17.
					this.wheel.mass = this.mass + tire.mass;
					this.wheel.radius = tire.radius;
				}
				else
				{
					this.wheel.mass = this.mass;
					this.wheel.radius = this.radius;
				}
				this.hub.WheelDampingRate = this.wheel.mass / 150f;
			}
		}
		private void Update()
		{
			if (!this.inited)
			{
				return;
			}
			this.UpdateTextures(false);
		}
		public void InitProceduralTextures()
		{
			// Runs once, and only in play mode; the processor usage setting applies to all
			// procedural materials, not just this one.
			if (this.substanceReference == null && Application.isPlaying)
			{
				this.rim.material = this.rimPbr;
				this.substanceReference = (ProceduralMaterial)this.rim.material;
				ProceduralMaterial.substanceProcessorUsage = ProceduralProcessorUsage.Half;
			}
		}
		public void ChangeMaterial()
		{
			if (this.rim == null)
				return;
			PaintMode paintMode;
			if (this.Dirt == 0f && this.Rust == 0f)
			{
				paintMode = PaintMode.Paintshop;
			}
			else
			{
				paintMode = PaintMode.Normal;
			}
			// Only a change of mode swaps materials here; the procedural material comes back in
			// UpdateTextures when its rebuild finishes.
			if (paintMode == this.mode)
			{
				return;
			}
			this.mode = paintMode;
			if (this.mode == PaintMode.Paintshop)
			{
				this.rim.material = this.paintMaterial;
			}
		}
		public void SetColor(Color color, float m, float r)
		{
			this.Rimcolor = color;
			this.Metallic = m;
			this.Roughness = r;
		}
		public void SavePaintState()
		{
			this.initialColor = this.Rimcolor;
			this.initialMetallic = this.Metallic;
			this.initialRoughness = this.Roughness;
			this.initialDirt = this.Dirt;
			this.initialRust = this.Rust;
		}
		public void ApplyPaintState()
		{
			this.Rimcolor = this.initialColor;
			this.Metallic = this.initialMetallic;
			this.Roughness = this.initialRoughness;
			this.Dirt = this.initialDirt;
			this.Rust = this.initialRust;
		}
		public void UpdateTextures(bool silentUpdate = false)
		{
			if (this.invalidMaterial)
			{
				this.ChangeMaterial();
			}
			// The paint path returns early, so the procedural path below never runs while there is
			// no dirt and no rust.
			if (this.mode == PaintMode.Paintshop)
			{
				if (this.invalidMaterial)
				{
					this.rim.material.SetColor("_Color", this.Rimcolor);
					this.rim.material.SetFloat("_Metallic", this.Metallic);
					// Glossiness is the inverse of roughness; for example, roughness 0.3 gives
					// 0.7.
					this.rim.material.SetFloat("_Glossiness", 1f - this.Roughness);
					this.invalidMaterial = false;
				}
				return;
			}
			// A rebuild only starts while none is in flight; otherwise invalidMaterial stays set
			// and the change is retried on a later frame.
			if (this.invalidMaterial && this.substanceReference != null && this.substanceReference.isProcessing == false && !this.processing)
			{
				this.substanceReference.SetProceduralColor("Color", this.Rimcolor);
				this.substanceReference.SetProceduralFloat("Metallic", this.Metallic);
				this.substanceReference.SetProceduralFloat("Roughness", this.Roughness);
				this.substanceReference.SetProceduralColor("DirtColor", this.Dirtcolor);
				this.substanceReference.SetProceduralFloat("DirtLevel", this.Dirt);
				this.substanceReference.SetProceduralFloat("RustLevel", this.Rust);
				// Seeds the procedural pattern with this part's serial.
				this.substanceReference.SetProceduralFloat("$randomseed", (float)this.serial);
				if (!silentUpdate)
				{
					// The global loading counter is raised here and lowered when the rebuild
					// finishes, so these two calls must stay paired. A rebuild started silently
					// touches neither.
					VFactory.Loading++;
				}
				this.loadingCounted = !silentUpdate;
				this.substanceReference.RebuildTextures();
				this.invalidMaterial = false;
				this.processing = true;
			}
			// Once the rebuild completes, the loading counter is released and the procedural
			// material is put back in case paintMaterial was showing.
			if (this.substanceReference != null && !this.substanceReference.isProcessing && this.processing)
			{
				if (this.loadingCounted)
				{
					VFactory.Loading--;
					this.loadingCounted = false;
				}
				if (this.rim.material != this.substanceReference)
				{
					this.rim.material = this.substanceReference;
				}
				this.processing = false;
			}
		}
		protected override void InternalCommand(InternalCommandType command)
		{
			if (command == InternalCommandType.Clean)
			{
				this.Dirt = 0f;
				return;
			}
			if (command == InternalCommandType.Paint)
			{
				// Snapshots the current paint with dirt and rust cleared, so a later
				// ApplyPaintState restores a clean painted rim.
				this.initialColor = this.rimcolor;
				this.initialMetallic = this.metallic;
				this.initialRoughness = this.roughness;
				this.initialDirt = 0f;
				this.initialRust = 0f;
				return;
			}
			if (command == InternalCommandType.UpdateMaterials)
			{
				Stats stats = (Stats)this.car.Get("Stats", "Root");
				if (stats != null)
				{
					// Adds the car-wide Stats dirt and rust, each only when it is at least 0.001.
					if (stats.Dirt >= 0.001f)
					{
						this.Dirt += stats.Dirt;
					}
					if (stats.Rust >= 0.001f)
					{
						this.Rust += stats.Rust;
					}
				}
			}
		}
		public override void SetProp(VProp newProp)
		{
			try
			{
				base.SetProp(newProp);
				// Values go through the setters, so loaded changes flag a rebuild. An exception
				// stops loading midway and is swallowed, keeping the fields already set.
				this.Rimcolor = newProp.GetColor("Rimcolor", this.Rimcolor);
				this.Metallic = newProp.GetFloat("Metallic", this.Metallic);
				this.Roughness = newProp.GetFloat("Roughness", this.Roughness);
				this.Dirtcolor = newProp.GetColor("Dirtcolor", this.Dirtcolor);
				this.Dirt = newProp.GetFloat("Dirt", this.Dirt);
				this.Rust = newProp.GetFloat("Rust", this.Rust);
			}
			catch
			{
			}
		}
		public override VProp GetProp()
		{
			VProp prop = base.GetProp();
			// Uses the same keys as SetProp, so a saved prop loads back unchanged.
			prop.SetColor("Rimcolor", this.Rimcolor);
			prop.SetFloat("Metallic", this.Metallic);
			prop.SetFloat("Roughness", this.Roughness);
			prop.SetColor("Dirtcolor", this.Dirtcolor);
			prop.SetFloat("Dirt", this.Dirt);
			prop.SetFloat("Rust", this.Rust);
			return prop;
		}
		public override string GetDetailedInfo(string str)
		{
			// The label key is built from the enum name, for example material.alloy.
			str = str.Replace("[type]", this.GetLabelForDetailedInfo(string.Format("material.{0}", this.rimMaterial.ToString())));
			str = str.Replace("[width]", string.Format("{0:F0}", this.width));
			str = str.Replace("[r]", string.Format("{0:F0}", this.R));
			return str;
		}
	}
}
