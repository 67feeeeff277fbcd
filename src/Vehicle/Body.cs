/*
 * Drives the car body's paint state, chrome material, aerodynamic downforce, dirt particles,
 * damage sound and cargo list. Paint, stripe, dirt, wear and rust setters ask the required
 * BodyPaint to rebuild its material when a value changes. Dirt, rust and chrome settings also flag
 * the procedural chrome material, which Update rebuilds once the previous rebuild has finished.
 * FixedUpdate pushes the body down at front and rear points in proportion to squared speed, while
 * Update drives dust and rattle sound from surface, speed and wear. Commands clean, repaint,
 * toggle damage colliders or merge accumulated wear, and SetProp/GetProp round-trip everything
 * through VProp keys.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace JALVIVIK.Vehicle
{
	[RequireComponent(typeof(BodyPaint))]
	public class Body : VComp
	{
		[SerializeField]
		private Color paintcolor = Color.black;
		[SerializeField]
		private Color stripecolor = Color.black;
		private Color dirtcolor = new Color(0.2549019607843137f, 0.1176470588235294f, 0.01176470588235294f);
		private PaintMode bodyMode;
		public bool detailedInterior;
		public float bodySFXOwnVolume = 1f;
		public AudioSource bodySFX;
		public float bottomOffset = 0f;
		public ParticleSystem dirtSmoke;
		private ParticleSystem.EmissionModule dirtSmokeEmission;
		private int stripetype = 1;
		private int randomseed = 0;
		public bool applyDownForce = true;
		public float downForceFront = 10f;
		public float downForceRear = 10f;
		public float aeroForce = 10f;
		private float maxDownForce = 2500f;
		public float height = 1.5f;
		public float width = 2f;
		private float wear = 0;
		private float dirt = 0;
		private float rust = 0;
		public float cargoSpaceUsed = 0;
		public float cargoMassCapacity = 0;
		public float cargoSpaceCapacity = 0;
		public float cargoMass = 0;
		private List<string> cargoContent = new List<string>();
		public Transform cameraMounts = null;
		public Transform lookLeftTransform = null;
		public Transform lookRightTransform = null;

		private Transform downforcePositionFront;
		private Transform downforcePositionRear;

		public ProceduralMaterial chromePbr = null;
		public MeshRenderer chrome = null;
		private ProceduralMaterial substanceChromeReference = null;
		private float chromeMetallic = 1f;
		private float chromeRoughness = 0.15f;

		private bool processingChrome = false;
		private bool invalidChromeMaterial = false;

		/// <summary>
		/// Starts true and is set by Repaint; its value is what ChangeMaterial receives on a return
		/// to Normal mode.
		/// </summary>
		private bool repaintHappened = true;
		/// <summary>
		/// Paint snapshot: taken on leaving Normal mode or by Repaint, restored on returning, and
		/// compared by the isChanged properties.
		/// </summary>
		private Color initialBodyColor;
		private Color initialStripeColor;
		private int initialStripeType;

		private BodyPaint bodyPaint;
		private TriggerCollider[] damageColliders;

		public PaintMode BodyMode
		{
			get
			{
				return this.bodyMode;
			}
			// Switching away from Normal mode stores the current paint as a snapshot; switching back
			// restores it, so edits made outside Normal mode are discarded unless Repaint ran.
			set
			{
				if (value != this.bodyMode)
				{
					this.bodyMode = value;
					if (value == PaintMode.Normal)
					{
						this.paintcolor = this.initialBodyColor;
						this.stripecolor = this.initialStripeColor;
						this.stripetype = this.initialStripeType;
						this.bodyPaint.ChangeMaterial(this.repaintHappened);
					}
					else
					{
						this.initialBodyColor = this.paintcolor;
						this.initialStripeColor = this.stripecolor;
						this.initialStripeType = this.stripetype;
						this.bodyPaint.ChangeMaterial(true);
					}
					// Cleared on every mode change so a later return to Normal mode does not rebuild
					// again for the same repaint.
					this.repaintHappened = false;
				}
			}
		}

		/// <summary>
		/// True while the current paint differs from the last snapshot, for example a colour picked
		/// in a non-Normal mode before Repaint.
		/// </summary>
		public bool isBodyColorChanged
		{
			get
			{
				return this.initialBodyColor != this.paintcolor;
			}
		}

		public bool isStripeColorChanged
		{
			get
			{
				return this.initialStripeColor != this.stripecolor;
			}
		}

		public bool isStripeTypeChanged
		{
			get
			{
				return this.initialStripeType != this.stripetype;
			}
		}

		public Color Paintcolor
		{
			get
			{
				return this.paintcolor;
			}
			set
			{
				// Refreshes the paint only for a real change and only once Awake has cached
				// BodyPaint; the value is stored either way.
				if (value != this.paintcolor && this.bodyPaint != null)
				{
					this.bodyPaint.ChangeMaterial(true);
				}
				this.paintcolor = value;
			}
		}

		public Color Stripecolor
		{
			get
			{
				return this.stripecolor;
			}
			set
			{
				if (value != this.stripecolor && this.bodyPaint != null)
				{
					this.bodyPaint.ChangeMaterial(true);
				}
				this.stripecolor = value;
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
				// Dirt color only triggers a refresh in Normal mode; in other modes the new value is
				// stored silently.
				if (value != this.dirtcolor && this.bodyMode == PaintMode.Normal && this.bodyPaint != null)
				{
					this.bodyPaint.ChangeMaterial(true);
				}
				this.dirtcolor = value;
			}
		}

		public int Stripetype
		{
			get
			{
				return this.stripetype;
			}
			set
			{
				if (value != this.stripetype && this.bodyPaint != null)
				{
					this.bodyPaint.ChangeMaterial(true);
				}
				this.stripetype = value;
			}
		}

		public int Randomseed
		{
			get
			{
				return this.randomseed;
			}
			set
			{
				if (value != this.randomseed && this.bodyMode == PaintMode.Normal && this.bodyPaint != null)
				{
					this.bodyPaint.ChangeMaterial(true);
				}
				this.randomseed = value;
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
				// The change test uses the unclamped value, so setting 1.5 while wear is already 1
				// still asks for a refresh, yet 1 is what gets stored.
				if (value != this.wear && this.bodyMode == PaintMode.Normal && this.bodyPaint != null)
				{
					this.bodyPaint.ChangeMaterial(true);
				}
				this.wear = Mathf.Clamp01(value);
			}
		}

		public float ChromeMetallic
		{
			get
			{
				return this.chromeMetallic;
			}
			set
			{
				if (value != this.chromeMetallic)
				{
					// Chrome settings only flag the chrome material; UpdateTextures applies them
					// on a later Update.
					this.invalidChromeMaterial = true;
				}
				this.chromeMetallic = value;
			}
		}

		public float ChromeRoughness
		{
			get
			{
				return this.chromeRoughness;
			}
			set
			{
				if (value != this.chromeRoughness)
				{
					this.invalidChromeMaterial = true;
				}
				this.chromeRoughness = value;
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
				if (value != this.dirt)
				{
					// Dirt is kept within 0 to 1 and also feeds the chrome material's DirtLevel,
					// hence the chrome flag.
					this.dirt = Mathf.Clamp01(value);
					this.invalidChromeMaterial = true;
					if (this.bodyMode == PaintMode.Normal && this.bodyPaint != null)
					{
						this.bodyPaint.ChangeMaterial(true);
					}
				}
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
					// Rust is stored without clamping and likewise feeds the chrome material's
					// RustLevel.
					this.rust = value;
					this.invalidChromeMaterial = true;
					if (this.bodyMode == PaintMode.Normal && this.bodyPaint != null)
					{
						this.bodyPaint.ChangeMaterial(true);
					}
				}
			}
		}

		public Body() { }

		private void Awake()
		{
			// Cached here so that setters called later can refresh paint; RequireComponent
			// guarantees a BodyPaint exists.
			this.bodyPaint = base.GetComponent<BodyPaint>();
			damageColliders = base.gameObject.GetComponentsInChildren<TriggerCollider>();
		}

		public override void Init()
		{
			base.Init();
			// Nothing below runs when base initialisation left the part uninitialised.
			if (!inited)
			{
				return;
			}
			// Done once and only in play mode: the renderer's instanced material becomes the
			// chrome reference, processor usage is set for all procedural materials, and the flag
			// forces a first rebuild.
			if (substanceChromeReference == null && chromePbr != null && Application.isPlaying)
			{
				this.chrome.material = chromePbr;
				substanceChromeReference = (ProceduralMaterial) chrome.material;
				ProceduralMaterial.substanceProcessorUsage = ProceduralProcessorUsage.Half;
				invalidChromeMaterial = true;
			}

			if (dirtSmoke != null) {
				dirtSmoke.Stop();
				// The emission module is cached so UpdateDirt can adjust its rate.
				dirtSmokeEmission = dirtSmoke.emission;
			}
			Transform tra = VFactory.FindChild (base.transform, "FrameLevel");
			// The offset adds the FrameLevel marker's local height to the parent's local height,
			// for example 0.3 + 0.5 = 0.8; this needs the body to have a parent.
			if (tra != null)
				bottomOffset = tra.transform.localPosition.y + base.transform.parent.transform.localPosition.y;
				
			
			// Both points are optional; FixedUpdate falls back to 30% of car length ahead of and
			// behind the body origin.
			downforcePositionFront = VFactory.FindChild(base.transform, "Downforce_F");
			downforcePositionRear = VFactory.FindChild(base.transform, "Downforce_R");
		}

		private void UpdateTextures()
		{
			// Starts a rebuild only when something changed, no rebuild is in flight and the
			// material is idle; VFactory.Loading stays raised for the rebuild's duration.
			if (invalidChromeMaterial && substanceChromeReference != null && !substanceChromeReference.isProcessing && !processingChrome)
			{
				substanceChromeReference.SetProceduralFloat("Metallic", ChromeMetallic);
				substanceChromeReference.SetProceduralFloat("Roughness", ChromeRoughness);
				substanceChromeReference.SetProceduralFloat("RustLevel", Rust);
				substanceChromeReference.SetProceduralFloat("DirtLevel", Dirt);
				// The seed comes from the part's serial, not from Randomseed.
				substanceChromeReference.SetProceduralFloat("$randomseed", (float)serial);
				VFactory.Loading++;
				substanceChromeReference.RebuildTextures();
				invalidChromeMaterial = false;
				processingChrome = true;
			}
			// Once processing ends, the loading counter is lowered exactly once; changes made in
			// the meantime wait for a following Update.
			if (substanceChromeReference != null && !substanceChromeReference.isProcessing && processingChrome)
			{
				VFactory.Loading--;
				processingChrome = false;
			}
		}

		private void FixedUpdate()
		{
			if (!inited || car.AiMode == AIMode.Parking)
			{
				return;
			}
			if (car.speed > VFactory.minAerodynamicSpeed && car.IsGrounded && applyDownForce)
			{
				float stepScale = Time.fixedDeltaTime * 60f;
				// Force grows with speed squared and is capped before step scaling: factor 10,
				// speed 30, modifier 1 and aerodynamic factor 1 give 18, and times 1.2 at a 0.02 s
				// step this is 21.6.
				float frontForce = Mathf.Clamp(downForceFront * car.speed * car.speed * modifier * VFactory.aerodynamicFactor * 0.002f, 0f, maxDownForce);
				float rearForce = Mathf.Clamp(downForceRear * car.speed * car.speed * modifier * VFactory.aerodynamicFactor * 0.002f, 0f, maxDownForce);
				Vector3 frontPosition = (downforcePositionFront != null) ? downforcePositionFront.position : transform.position + transform.forward * car.length * 0.3f;
				Vector3 rearPosition = (downforcePositionRear != null) ? downforcePositionRear.position : transform.position - transform.forward * car.length * 0.3f;
				// Applied along the body's down direction at each axle point, so unequal front and
				// rear values also pitch the car.
				car.RigidBody.AddForceAtPosition(-frontForce * stepScale * base.transform.up, frontPosition);
				car.RigidBody.AddForceAtPosition(-rearForce * stepScale * base.transform.up, rearPosition);
			}
		}
		private void Update()
		{
			if (!inited || car.AiMode == AIMode.Parking)
			{
				return;
			}
			// Dust and rattle run only on the ground above the aerodynamic speed threshold; the
			// rattle plays only once wear lowers the modifier below 1.
			if (car.speed > VFactory.minAerodynamicSpeed && car.IsGrounded)
			{
				UpdateDirt();
				PlaySound(bodySFX, (modifier < 1f));
			}
			else
			{
				PlaySound(bodySFX, false);
				if (dirtSmoke != null && dirtSmoke.isPlaying)
				{
					dirtSmoke.Stop();
				}
			}
			// Chrome rebuilds are polled every frame, even when slow or airborne, so pending
			// changes still apply.
			UpdateTextures();
		}

		private void UpdateDirt()
		{
			SurfaceMap.SurfaceType surface = car.Surface;
			if (dirtSmoke != null)
			{
				// Smoke appears only on dirt, sand and salt lake; any other surface stops it.
				if (surface == SurfaceMap.SurfaceType.DIRT || surface == SurfaceMap.SurfaceType.SAND || surface == SurfaceMap.SurfaceType.SALTLAKE)
				{
					if (dirtSmoke.isStopped)
					{
						dirtSmoke.Play();
					}
					if (dirtSmoke.isPlaying)
					{
						float absSpeed = ((car.speed < 0f) ? (-car.speed) : car.speed);
						// Rate follows absolute speed and is doubled on sand, and emission spans
						// 0.8 to 1.5 times it: speed 20 on sand gives 32 to 60.
						float rate = ((surface != SurfaceMap.SurfaceType.SAND) ? absSpeed : (absSpeed * 2f));
						ParticleSystem.MinMaxCurve rateOverTime = dirtSmokeEmission.rateOverTime;
						rateOverTime.constantMax = rate * 1.5f;
						rateOverTime.constantMin = rate * 0.8f;
						dirtSmokeEmission.rateOverTime = rateOverTime;
					}
					return;
				}
			}
			if (dirtSmoke != null && dirtSmoke.isPlaying)
			{
				dirtSmoke.Stop();
			}
		}

		protected override void InternalCommand(InternalCommandType command)
		{
			if (car == null)
			{
				return;
			}
			switch (command)
			{
			case InternalCommandType.Clean:
				Dirt = 0f;
				break;
			case InternalCommandType.Paint:
				Repaint();
				break;
			case InternalCommandType.AiModeChanged:
				// Damage triggers are switched off while the car is parked, stopped or finished,
				// and on in every other mode.
				if (car.AiMode == AIMode.Parking || car.AiMode == AIMode.Stop || car.AiMode == AIMode.Finish)
				{
					ActivateDamageColliders(false);
				}
				else
				{
					ActivateDamageColliders(true);
				}
				break;
			case InternalCommandType.UpdateMaterials:
				// Accumulated amounts from Stats are added only when at least 0.001. They go
				// through the setters so paint and chrome update; wear and dirt cap at 1, rust
				// does not.
				Stats stats = (Stats)car.Get("Stats", "Root");
				if (stats != null)
				{
					if (stats.Dirt >= 0.001f)
					{
						Dirt += stats.Dirt;
					}
					if (stats.Wear >= 0.001f)
					{
						Wear += stats.Wear;
					}
					if (stats.Rust >= 0.001f)
					{
						Rust += stats.Rust;
					}
				}
				break;
			}
		}

		private void ActivateDamageColliders(bool flag)
		{
			if (damageColliders != null && damageColliders.Length > 0)
			{
				foreach (TriggerCollider damageCollider in damageColliders)
				{
					if (damageCollider != null)
					{
						damageCollider.gameObject.SetActive(flag);
					}
				}
			}
		}

		private void Repaint()
		{
			// Commits the current paint as the new snapshot, so the next return to Normal mode
			// keeps it, then clears dirt, rust and wear through their setters.
			repaintHappened = true;
			initialBodyColor = paintcolor;
			initialStripeColor = stripecolor;
			initialStripeType = stripetype;
			Dirt = 0f;
			Rust = 0f;
			Wear = 0f;
		}

		private Color ToColor(int color)
		{
			// Unpacks RRGGBBAA from the int; masking after the shift keeps red correct even when
			// the int is negative, so 0xFF0000FF gives opaque red.
			byte r = (byte)((color >> 24) & 255);
			byte g = (byte)((color >> 16) & 255);
			byte b = (byte)((color >> 8) & 255);
			byte a = (byte)(color & 255);
			return new Color32(r, g, b, a);
		}

		public void ClearCargo()
		{
			this.cargoContent.Clear();
			this.cargoMass = 0f;
			this.cargoSpaceUsed = 0f;
		}

		public void AddItem(string item)
		{
			// Only records the name; mass and space used are not updated here.
			this.cargoContent.Add(item);
		}

		public string[] GetContent()
		{
			return this.cargoContent.ToArray();
		}

		public int GetCargoItemsCount()
		{
			return this.cargoContent.Count;
		}

		public override void SetProp(VProp newProp)
		{
			try
			{
				base.SetProp(newProp);
				// Values go through the property setters so paint refreshes and chrome flags fire;
				// an exception stops at that key and is swallowed, leaving later keys unapplied.
				this.Paintcolor = newProp.GetColor("Paintcolor", this.Paintcolor);
				this.Stripecolor = newProp.GetColor("Stripecolor", this.Stripecolor);
				this.Dirtcolor = newProp.GetColor("Dirtcolor", this.Dirtcolor);
				this.Stripetype = newProp.GetInt("Stripetype", this.Stripetype);
				this.Randomseed = newProp.GetInt("Randomseed", this.Randomseed);
				this.ChromeMetallic = newProp.GetFloat("ChromeMetallic", this.ChromeMetallic);
				this.ChromeRoughness = newProp.GetFloat("ChromeRoughness", this.ChromeRoughness);
				this.Wear = newProp.GetFloat("Wear", this.Wear);
				this.Dirt = newProp.GetFloat("Dirt", this.Dirt);
				this.Rust = newProp.GetFloat("Rust", this.Rust);
				string cargo = newProp.GetString("cargoContent", string.Empty);
				// An empty string clears the list, avoiding the single empty item Split would
				// return; item names must not contain commas, since they are comma-joined on save.
				if (cargo.Length == 0)
				{
					this.cargoContent.Clear();
				}
				else
				{
					this.cargoContent = new List<string>(cargo.Split(','));
				}
				this.cargoMass = newProp.GetFloat("cargoMass", this.cargoMass);
				this.cargoSpaceUsed = newProp.GetFloat("cargoSpaceUsed", this.cargoSpaceUsed);
			}
			catch { }
		}

		public override VProp GetProp()
		{
			VProp prop = base.GetProp();
			prop.SetColor("Paintcolor", this.Paintcolor);
			prop.SetColor("Stripecolor", this.Stripecolor);
			prop.SetColor("Dirtcolor", this.Dirtcolor);
			prop.SetInt("Stripetype", this.Stripetype);
			prop.SetInt("Randomseed", this.Randomseed);
			prop.SetFloat("ChromeMetallic", this.ChromeMetallic);
			prop.SetFloat("ChromeRoughness", this.ChromeRoughness);
			prop.SetFloat("Wear", this.Wear);
			prop.SetFloat("Dirt", this.Dirt);
			prop.SetFloat("Rust", this.Rust);
			string value = string.Join(",", this.cargoContent.ToArray());
			prop.SetString("cargoContent", value);
			prop.SetFloat("cargoMass", this.cargoMass);
			prop.SetFloat("cargoSpaceUsed", this.cargoSpaceUsed);
			return prop;
		}

		private void PlaySound(AudioSource source, bool flag)
		{
			if (source != null)
			{
				if (flag)
				{
					if (!source.isPlaying)
					{
						source.Play();
					}
					if (source == bodySFX)
					{
						// Loudness and pitch grow with speed and wear: speed 50 with modifier 0.6
						// gives 0.2, so volume is 0.2 of the base and pitch is 1.1.
						float t = Mathf.Clamp(car.speed * 0.01f * (1f - modifier), 0f, 1f);
						source.volume = VComp.sfxVolume * bodySFXOwnVolume * t;
						source.pitch = 1f + t * 0.5f;
					}
				}
				else if (source.isPlaying)
				{
					source.Stop();
				}
			}
		}

		public override void OnSFXVolumeChanged(float volume)
		{
			if (bodySFX != null)
			{
				// Sets the unscaled base volume; while the sound plays, PlaySound overwrites it
				// with the speed-scaled level on the next Update.
				bodySFX.volume = volume * bodySFXOwnVolume;
			}
		}
		public override string GetDetailedInfo (string str)
		{
			str = str.Replace("[mass]", string.Format("{0:F0}", mass));
			return str;
		}
	}
}
