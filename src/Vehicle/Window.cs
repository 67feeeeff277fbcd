/*
 * Drives a car window's procedural glass material and its wind sound. Color, metallic, roughness
 * and damage setters set invalidMaterial when a value changes. UpdateProceduralTextures then
 * pushes them to the Substance material and rebuilds it when the generator is idle. Once that
 * rebuild finishes, the inside pane copies the new textures. The component's modifier feeds
 * Damage, and it drops while the car is upside down. The wind loop plays above speed 50, with
 * pitch and volume rising with speed.
 */
using UnityEngine;

namespace JALVIVIK.Vehicle
{
	/// <summary>
	/// Car window glass with damage shading and wind sound.
	/// </summary>
	public class Window : VComp
	{
		private float damage = 0;
		public ProceduralMaterial glassPbr;
		public MeshRenderer window;
		public MeshRenderer windowInside;
		public AudioSource windSFX;
		private ProceduralMaterial substanceReference;
        private bool processing = false;
        private bool 
			invalidMaterial = false;

		private float currentModifier = 0;

		private Color windowcolor = new Color(0.5f, 0.5f, 0.5f);
		private float roughness = 0.047058824f;
		private float metallic = 0.92941177f;

		public float windSfxOwnVolume = 1.0f;

		public Color Windowcolor
		{
			get { return this.windowcolor; }
			// Assigning the same color does not trigger a rebuild.
			set { if(value != this.windowcolor) this.invalidMaterial = true; this.windowcolor = value; }
		}

		public float Damage
		{
			get { return this.damage; }
			set 
			{
				// Stores the inverse of the input in quarter steps: 0.8 becomes round(0.2*4)/4 =
				// 0.25, and 1 becomes 0.
				float newDamage = Mathf.Round((1f - value) * 4f)/4;
				
				if(newDamage != damage)
					invalidMaterial = true;
				
				damage = newDamage;
			}
		}	


		public float Roughness
		{
			get { return this.roughness; }
			set 
			{
				// Both bounds clamp the value to 0..1 before the change test.
				value = value < 0.0f ? 0.0f : value;
				value = value > 1.0f ? 1.0f : value;
				
				if(value != this.roughness)
					invalidMaterial = true;
				this.roughness = value;
			}
		}	
		
		public float Metallic
		{
			get { return this.metallic; }
			set 
			{
				value = value < 0.0f ? 0.0f : value;
				value = value > 1.0f ? 1.0f : value;
				
				if(value != this.metallic)
					invalidMaterial = true;
				this.metallic = value;
			}
		}	       

		public override void Init ()
		{
			base.Init ();

			if (windSFX != null)
			{
				windSFX.loop = true;
			}
			if (inited) 
			{
				Body body = (Body)car.Get("Body", "Root");
				if (body != null && body.detailedInterior)
				{
					// A detailed interior makes the glass tint fully transparent black.
					windowcolor = new Color(0,0,0, 0);   
				}
			}

			// The procedural material is set up once and only in play mode. Reading
			// window.material back gives the renderer's own instance, which is then edited.
			if (substanceReference == null && glassPbr != null && Application.isPlaying) 
			{
				window.material = glassPbr;
				substanceReference = (ProceduralMaterial)window.material;
				substanceReference.isReadable = true;
				ProceduralMaterial.substanceProcessorUsage = ProceduralProcessorUsage.Half;

				invalidMaterial = true;

				if(windowInside != null)
				{
					// The inside pane gets its own material copy. It blends by DstColor and
					// OneMinusSrcAlpha, has no metal or gloss and a clear colour, and uses the
					// outer material's texture scale.
					Material mat = GameObject.Instantiate(windowInside.material);
					mat.SetFloat("_SrcBlend", (float)UnityEngine.Rendering.BlendMode.DstColor);
					mat.SetFloat("_DstBlend", (float)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
					mat.SetFloat("_Metallic", 0);
					mat.SetFloat("_GlossMapScale", 0);
					mat.EnableKeyword("_METALLICGLOSSMAP");
					mat.SetColor("_Color", Color.clear);
					Vector2 texOffset = substanceReference.GetTextureScale("_MainTex");
					mat.SetTextureScale("_MainTex", texOffset);
					windowInside.material = mat;
				}
			}
			
			// Init forces a texture sync only when modifier has changed since the last sync.
			if(currentModifier != this.modifier)
				UpdateProceduralTextures();
			
			currentModifier = this.modifier;
			this.Damage = this.modifier;
		}

		void FixedUpdate()
		{
			if(!this.inited)
				return;

			// While the car is upside down, modifier falls by 0.01 per physics step until it is no
			// longer above 0.01, and through Damage this cracks the glass.
			if(this.car.IsUpside && this.modifier > 0.01f)
			{
				this.modifier -= 0.01f;
			}

			float speed = this.car.speed;
			if(speed > 50)
			{
				if(windSFX != null)
				{
					if(!windSFX.isPlaying)
					{
						windSFX.Play();
					}
					// At speed 150, pitch is 1.15 and volume is 0.3 of the scaled maximum; volume
					// reaches full at about speed 383.
					windSFX.pitch = 1f + speed*0.001f;
					windSFX.volume = VComp.sfxVolume * windSfxOwnVolume * Mathf.Clamp01((speed - 50) * 0.003f);
				}
			}
			else if(windSFX != null)
			{
				if(windSFX.isPlaying)
				{
					windSFX.Stop();
				}
			}
		}


        void Update()
        {
            UpdateProceduralTextures();
        }

        void UpdateProceduralTextures()
        {
            // Resyncs Damage when modifier moved or the generator's Damage value differs from the
            // stored one.
            if (modifier != currentModifier || (substanceReference != null && substanceReference.GetProceduralFloat("Damage") != Damage))
            {
				this.Damage = modifier;

                currentModifier = modifier;
            }

            // Inputs are pushed only while the generator is idle. processing marks a rebuild in
            // flight so the inside pane is updated once, after it completes.
            if(invalidMaterial && substanceReference != null && !substanceReference.isProcessing)
            {
                substanceReference.SetProceduralColor("Color", Windowcolor);
				substanceReference.SetProceduralFloat("Metallic", Metallic);
				substanceReference.SetProceduralFloat("Roughness", Roughness);
				substanceReference.SetProceduralFloat("Damage", Damage);

                substanceReference.RebuildTextures();
                invalidMaterial = false;
                processing = true;
            }

            // Runs after the rebuild completes, copying the main and metallic-gloss textures onto
            // the inside pane.
            if (substanceReference != null && !substanceReference.isProcessing && processing)
            {
                processing = false;
				if(windowInside != null)
				{
					windowInside.material.mainTexture = substanceReference.mainTexture;
					var tex = substanceReference.GetTexture("_MetallicGlossMap");
					windowInside.material.SetTexture ("_MetallicGlossMap", tex);
				}
            }
        }

		#region Data

		public override void SetProp (VProp newProp)
		{
			// Goes through the property setters, so loaded values that differ mark the material
			// for rebuild.
			this.Windowcolor = newProp.GetColor("Windowcolor", this.Windowcolor);
			this.Metallic = newProp.GetFloat("Metallic", this.Metallic);
			this.Roughness = newProp.GetFloat("Roughness", this.Roughness);
			this.Damage = newProp.GetFloat("Damage", this.Damage);
			try
			{
				base.SetProp(newProp);
			} catch
			{
			}
		}

        public override VProp GetProp()
        {
			VProp newProp = base.GetProp();
			newProp.SetColor("Windowcolor", this.Windowcolor);
			newProp.SetFloat("Metallic", this.Metallic);
			newProp.SetFloat("Roughness", this.Roughness);
			newProp.SetFloat("Damage", this.Damage);

			return newProp;
		}
		
		#endregion
		
		/// <summary>
		/// Replaces the speed-scaled wind volume with the plain volume times this window's own
		/// factor until the next FixedUpdate above speed 50.
		/// </summary>
		public override void OnSFXVolumeChanged(float volume)
		{
			if (windSFX != null)
			{
				windSFX.volume = (volume * windSfxOwnVolume);
			}
		}
	}
}
