/*
 * Applies aerodynamic downforce and manages a wing's paint, dirt and wear. In Normal mode the
 * cover uses a Substance material, rebuilt from paint, dirt and wear whenever invalidMaterial is
 * set. In Paintshop mode it shows a plain material tinted with the paint color instead. Entering
 * Paintshop snapshots color, dirt and wear, and returning to Normal restores that snapshot. Each
 * rebuild increments VFactory.Loading and decrements it when the rebuild finishes or is abandoned
 * in Paintshop. FixedUpdate pushes the wing down in proportion to speed squared while the car is
 * grounded and upright.
 */
using UnityEngine;
using System;

namespace JALVIVIK.Vehicle
{
	/// <summary>
	/// Car wing that adds downforce and carries paint, dirt and wear.
	/// </summary>
	public class Wing : VComp
	{
		public Texture2D worldSpaceNormal;

		public Texture2D positionY;

		public Material paintMaterial;

        public ProceduralMaterial coverPbr;
        private ProceduralMaterial substanceReference;

        public MeshRenderer paintMeshRenderer;

		private float dirt = 0.0f;	
		private float wear = 0.0f;	
		
		private float initialDirt = 0.0f;
		private float initialWear = 0.0f; 

        private bool processing = false;

        public bool isPaintable = false;

		/// <summary>
		/// Downforce magnitude from the last physics step that met the downforce conditions, capped
		/// at maxDownForce.
		/// </summary>
		private float lift = 0;
		public bool applyDownForce = true;
		public float downForce = 10.0f;
		private float maxDownForce = 800f;
		
		[Range(0,1)]
		public float roughness = 0.12941177f;
		[Range(0,1)]
		public float metallic = 0.16470589f;

		/// <summary>
		/// Current display mode: the procedural Substance cover in Normal, a plain tinted material
		/// in Paintshop.
		/// </summary>
		private PaintMode mode = PaintMode.Paintshop;

        private Color dirtcolor = new Color(0.25490198f, 0.11764706f, 0.011764706f);

        [SerializeField]
        private Color paintColor = Color.black;
        
        private Color initialColor = Color.black;

        /// <summary>
        /// Starts true so the first Normal-mode update builds the procedural textures.
        /// </summary>
        private bool invalidMaterial = true;


		/// <summary>
		/// Leaving Paintshop for Normal discards its edits by restoring the snapshot. Only the
		/// Paint command updates the restored color and resets dirt and wear to zero.
		/// </summary>
		public PaintMode Mode
		{
			set 
			{
				if(value == PaintMode.Normal)
				{
					this.paintColor = this.initialColor;
					this.Dirt = this.initialDirt;
					this.Wear = this.initialWear;
					this.invalidMaterial = true;
					this.SetColor(this.paintColor);
				} else if (value == PaintMode.Paintshop)
				{
					this.initialColor = this.paintColor;
					this.initialDirt = this.Dirt;
					this.initialWear = this.Wear;
				}
				this.mode = value;
				ChangeMaterial();
			}
		}

		public float Dirt
		{
			get { return this.dirt; }
			set 
			{
				// Rebuilds are requested only in Normal mode with a renderer. The change test uses
				// the unclamped value.
				if (value != this.dirt && this.mode == PaintMode.Normal && this.paintMeshRenderer != null)
					this.invalidMaterial = true;

				this.dirt = Mathf.Clamp01(value);
			}
		}	       

		public float Wear
		{
			get { return this.wear; }
			set 
			{
				// A wing that is not paintable always keeps zero wear.
				if(!this.isPaintable)
					value = 0;
				if (value != this.wear && this.mode == PaintMode.Normal && this.paintMeshRenderer != null)
					this.invalidMaterial = true;

				this.wear = Mathf.Clamp01(value);
			}
		}	

		public Color Dirtcolor
		{
			get { return dirtcolor; }
			// Any assignment requests a rebuild in Normal mode, even if the color is unchanged.
			set { if(this.mode == PaintMode.Normal && this.paintMeshRenderer != null) this.invalidMaterial = true; dirtcolor = value; }
		}

		public Color PaintColor
		{
			get { return paintColor; }
			set { if(value != this.paintColor && this.mode == PaintMode.Normal && this.paintMeshRenderer != null) this.invalidMaterial = true; paintColor = value;}
		}

		public override void Init ()
		{
			base.Init ();
			if (this.isPaintable) 
			{
				if (Application.isPlaying && this.paintMeshRenderer != null && substanceReference == null) 
				{
					paintMeshRenderer.material = coverPbr;
					// Reading material back yields the renderer's own instance, which the
					// procedural updates then edit.
					substanceReference = (ProceduralMaterial)paintMeshRenderer.material;
					ProceduralMaterial.substanceProcessorUsage = ProceduralProcessorUsage.Half;
				}

			}
			// Sets the field directly, so Init takes no snapshot and does not swap materials.
			mode = PaintMode.Normal;

		}
			
		/// <summary>
		/// Sets the color of the cover. Used to avoid instatiating new materials.
		/// </summary>
		/// <param name="color">Color.</param>
		public void SetColor(Color color = new Color())
		{
			// Called with no argument (default all-zero Color), or on a wing that cannot be
			// painted, it only reapplies the stored paint color.
			if(color != new Color() && this.isPaintable)
				this.paintColor = color;
			if(this.paintMeshRenderer != null)
				this.paintMeshRenderer.material.color = paintColor;
		}
		
		public void ChangeMaterial()
		{
			if (this.paintMeshRenderer != null) 
			{
				if (mode == PaintMode.Normal) 
				{
					// Normal mode puts back the procedural material kept from Init.
					this.paintMeshRenderer.material = substanceReference;
				} else if (mode == PaintMode.Paintshop) 
				{
					this.paintMeshRenderer.material = paintMaterial;
					this.paintMeshRenderer.material.SetColor ("_Color", this.paintColor);
					this.paintMeshRenderer.material.SetFloat ("_Metallic", metallic);
					// Glossiness is the inverse of roughness: 0.13 roughness gives 0.87 gloss.
					this.paintMeshRenderer.material.SetFloat ("_Glossiness", 1 - roughness);
				}
			}
		}

		void FixedUpdate()
		{
			if (this.inited)
			{
				// Downforce needs the wing enabled, positive downForce, the car grounded and
				// upright, and speed above the factory minimum.
				if (this.applyDownForce && this.car.IsGrounded && this.downForce > 0 && !this.car.IsUpside && this.car.speed > VFactory.minAerodynamicSpeed)
				{
					// Scales by physics rate: at a fixed step of 0.02 the factor is 1.2.
					var newAeroFactor = (Time.fixedDeltaTime*60);
					// For example, downForce 10, speed 100, modifier 1, aerodynamicFactor 1 and
					// factor 1.2 give 10*10000*0.002*1.2 = 240, under the 800 cap.
					this.lift = Mathf.Clamp(downForce * car.speed * car.speed * modifier * 
					                             VFactory.aerodynamicFactor * 0.002f  * newAeroFactor, 0, maxDownForce);

					// The force acts at the wing's position, so an off-centre wing also adds
					// torque.
					car.RigidBody.AddForceAtPosition(-lift * transform.up, transform.position);
				}
			}
		}
		
		void Update()
		{
			if(this.inited)
				this.UpdateProceduralTextures();
		}

		private void UpdateProceduralTextures()
		{
			if(this.mode == PaintMode.Paintshop)
			{
				// In Paintshop, pending changes are dropped, and a rebuild still in flight
				// releases its Loading count.
				if(this.invalidMaterial)
				{
					this.invalidMaterial = false;
					if(this.processing)
						VFactory.Loading--;
					this.processing = false;
				}
			}
			else if (this.mode == PaintMode.Normal && this.invalidMaterial && this.substanceReference != null && !this.substanceReference.isProcessing && !this.processing)
			{
                this.substanceReference.SetProceduralColor("Color", this.paintColor);
                this.substanceReference.SetProceduralFloat("Metallic", this.metallic);
                this.substanceReference.SetProceduralFloat("Roughness", this.roughness);
                this.substanceReference.SetProceduralTexture("WorldSpaceNormal", this.worldSpaceNormal);
				this.substanceReference.SetProceduralTexture("PositionY", this.positionY);
                this.substanceReference.SetProceduralColor("DirtColor", this.Dirtcolor);
				this.substanceReference.SetProceduralFloat("DirtLevel", this.Dirt);
				this.substanceReference.SetProceduralFloat("WearLevel", this.Wear);
				// The part's serial seeds the generator so each wing's randomness stays fixed.
				this.substanceReference.SetProceduralFloat("$randomseed", (float)serial);
				VFactory.Loading++;
                this.substanceReference.RebuildTextures();
                this.invalidMaterial = false;
                this.processing = true;

            }

            // Runs once per rebuild, when the generator finishes, and releases the Loading count
            // taken when it started.
            if (this.substanceReference != null && !this.substanceReference.isProcessing && this.processing)
            {                
                this.processing = false;

                VFactory.Loading--;
            }
        }

        protected override void InternalCommand(InternalCommandType command)
        {
            switch(command)
            {
                case InternalCommandType.Paint:
				// Commits the current color as the one restored on leaving Paintshop. Clearing the
				// dirt and wear baselines makes the repainted wing come back clean.
				if(this.isPaintable)
					this.initialColor = this.paintColor;
				this.initialDirt = 0;
				this.initialWear = 0;
				this.SetColor();
                break;
				// Cleaning resets dirt only; wear is untouched.
				case InternalCommandType.Clean:
				this.Dirt = 0f; 
				break;
				case InternalCommandType.UpdateMaterials:
				var stats = (Stats)this.car.Get("Stats", "Root");
				if(stats != null)
				{
					// Increments below 0.001 are ignored; the setters cap the totals at 1.
					if(stats.Dirt >= 0.001f)
						this.Dirt = this.Dirt + stats.Dirt;
					if(stats.Wear >= 0.001f)
						this.Wear = this.Wear + stats.Wear;
				}
				break;
            }       
        }

		#region Data

		public override void SetProp (VProp newProp)
		{
			try
			{
				base.SetProp(newProp);
				
				// Goes through the property setters so loaded values trigger a rebuild in Normal
				// mode. A wing that cannot be painted keeps zero wear.
				this.PaintColor = newProp.GetColor("Paintcolor", this.PaintColor);
				this.Dirtcolor = newProp.GetColor("Dirtcolor", this.Dirtcolor);
				this.Dirt = newProp.GetFloat("Dirt", this.Dirt);
				this.Wear = newProp.GetFloat("Wear", this.Wear);
			} catch 
			{
			}
		}

		public override VProp GetProp ()
		{
            VProp newProp = base.GetProp();
            newProp.SetColor("Paintcolor", this.PaintColor);
            newProp.SetColor("Dirtcolor", this.Dirtcolor);
			newProp.SetFloat("Dirt", this.dirt);
			newProp.SetFloat("Wear", this.wear);
				
			return newProp;
		}

		#endregion
	}
}
