/*
 * Drives a headlight's light source and glass emission from the light switch, the headlight fuse,
 * wear and the current actually supplied. Init applies the global shadow and optimisation
 * settings, finds the generator, fusebox and battery, and blanks the light and emission. It
 * disables the light without glass, light source or any power source. FixedUpdate checks for a
 * crack sound, calls SetLight once, and takes consumption from the generator ratio or else the
 * battery ratio. It then computes brightness and writes intensity and emission only when the
 * emission value changes. For non-player drivers with optimisation on, the left light is centred
 * and shortened, the right light's source is switched off, and both use their averaged wear.
 */
using UnityEngine;

namespace JALVIVIK.Vehicle
{
	public class HeadLight : VComp
	{
		public Light lightsource;

		public MeshRenderer glass;

		private bool isLeft;
		private Color glassColor;

		private Generator generator;
		private Fusebox fusebox;
		private Battery battery;

		public float lightIntensity = 1.0f;
		private float brightness;
		private float damageFlashing;
		private float damageFlashFactor;
		private float currentEmission;
		private float averagedModifier;
		private HeadLight otherLight;
		private bool isSet = false;
		private bool cracked = false;
		private bool castShadow = false;
		private bool headlightOptim = false;
        /// <summary>
        /// -1 means the left light's original x position has not been stored yet.
        /// </summary>
        private float originalLightSourcePosition = -1;
		/// <summary>
		/// Captured only on the first Init, so repeated Init calls do not multiply lightRangeFactor
		/// onto an already scaled range.
		/// </summary>
		private float defRange;

		[SerializeField]
		private float damageSfxOwnVolume = 0.8F;

		[SerializeField]
		private float maxEmissionValue = 4.0F;


		public override void Init()
        {
            base.Init();
			castShadow = VFactory.Instance.headLightShadows;
			SetCastShadow();
            headlightOptim = VFactory.Instance.headLightOptim;
			isLeft = mountPoint == "HeadLightMountL";
			isSet = false;

            generator = (Generator)car.Get("Generator", "Root");
            fusebox = (Fusebox)car.Get("Fusebox", "Root");
            battery = (Battery)car.Get("Battery", "Root");


			if(glass != null)
			{
				if (Application.isPlaying)
				{
					glass.material.SetColor("_EmissionColor", Color.clear);
					currentEmission = 0;
				}
			}

			if(lightsource != null)
			{
				if(defRange == 0)
					defRange = lightsource.range;
				lightsource.range = defRange * VFactory.lightRangeFactor;
				lightsource.intensity = 0;
			}

            damageFlashing = 1.0f;
			// Midway between maxRepairDamage and 1, e.g. 0.4 gives 0.7; below it the light
			// flickers.
			damageFlashFactor = 1.0f - (1.0f - maxRepairDamage) / 2.0f;

			// Set from the current wear so a light that is already damaged does not play the crack
			// sound at start.
			cracked = modifier < maxDamage;


			if(car == null || glass == null || lightsource == null || (battery == null && generator == null))
				inited = false;
        }

        private void SetLight()
        {
            // Marked done before the player check, so player cars skip all pairing changes until
            // an optimisation toggle resets the flag.
            isSet = true;

            if (car.Driver.isPlayer)
                return;

            if (headlightOptim)
            {
                if (isLeft)
                {
                    var pairedLight = (HeadLight) car.Get("HeadLight", "HeadLightMountR");
                    otherLight = pairedLight;
                    if (pairedLight != null) 
                        averagedModifier = (modifier + pairedLight.modifier) / 2;
                    originalLightSourcePosition = lightsource.transform.localPosition.x;
                    lightsource.transform.localPosition = new Vector3(0, 
                        lightsource.transform.localPosition.y, 
                        lightsource.transform.localPosition.z);
					lightsource.range = defRange * 0.6F;
                }
                else
                {
                    var pairedLight = (HeadLight)car.Get("HeadLight", "HeadLightMountL");
                    otherLight = pairedLight;
                    if (pairedLight != null)
                        averagedModifier = (modifier + pairedLight.modifier) / 2;
                    lightsource.gameObject.SetActive(false);
                }
            }
            else
            {
                // The stored position is restored only when it was saved; otherwise the source is
                // re-enabled, which turns back on the right light that optimisation had disabled.
                if(isLeft && originalLightSourcePosition != -1)
                {
                    lightsource.transform.localPosition = new Vector3(originalLightSourcePosition,
                        lightsource.transform.localPosition.y,
                        lightsource.transform.localPosition.z);
					lightsource.range = defRange;
				}
                else
                {
                    lightsource.gameObject.SetActive(true);
                }
            }
        }

		void FixedUpdate()
		{
			if (!inited || car.Driver == null)
			{
				consumption = 0;
                if(lightsource != null && lightsource.intensity > 0)
                    lightsource.intensity = 0;
				return;
            }
			
			// The crack check runs on every 5th fixed step.
			if (tick++ % 5 == 0)
			{
                // crack sound
                if (!cracked && modifier < maxDamage)
				{
					cracked = true;
                    if(damageSFX != null && damageSFX.clip != null)
                    {
                        damageSFX.pitch = 1.2f + UnityEngine.Random.Range(0.0f, 0.5f);
                        damageSFX.volume = sfxVolume * damageSfxOwnVolume;
						damageSFX.PlayOneShot(damageSFX.clip);
					}
				}
				else if (cracked && modifier > maxDamage)
				{
					// Repair above maxDamage re-arms the crack sound.
					cracked = false;
				}
			}

            if (!isSet)
			{
				SetLight();
			}


			brightness = 0;
			consumption = 0;

            if (!car.Driver.isPlayer && headlightOptim)
                averagedModifier = otherLight != null ? (modifier + otherLight.modifier) / 2 : modifier;
            float usedModifier = (!car.Driver.isPlayer && headlightOptim) ? averagedModifier : modifier;
			// Lights only with the switch on, a fusebox present with the headlight fuse on, and
			// wear above maxRepairDamage plus 0.1.
			if (car.lightSwitch && fusebox != null && fusebox.HeadLightFuse && usedModifier > maxRepairDamage + 0.1f)
			{
				// The generator's ratio is used whenever a generator exists; the battery's ratio
				// applies only without one.
				if (generator != null)
				{
					consumption = requiredAmper * generator.ActualConsumptionRatio;
				}
                else if (battery != null)
                {
                    consumption = requiredAmper * battery.ActualConsumptionRatio;
                }
                    
                if(usedModifier < damageFlashFactor)
                {
                    damageFlashing = UnityEngine.Random.Range(0.75f, 1.0f);
                }

                // Brightness is rounded to two decimals, e.g. supply share 0.8, modifier 0.9 and
                // flashing 1 give 0.72, so small changes do not pass the check below.
                brightness = Mathf.Round ((consumption / requiredAmper) * usedModifier * damageFlashing * 100) / 100;
			}
			// currentEmission holds the brightness scaled by maxEmissionValue, so it is compared
			// on that same scale.
			if (currentEmission != (brightness * maxEmissionValue))
			{
				// Brighter ambient red dims the lamp, e.g. an ambient r of 0.5 halves its
				// strength.
				float lightStrength = lightIntensity * brightness * (1f - RenderSettings.ambientLight.r);

                // A disabled source keeps its intensity, but the glass emission still updates.
                if (lightsource.gameObject.activeSelf)
                {
                    // "reduce" AI headlight power to conserve battery, possibly safer
                    lightsource.intensity = car.Driver.isPlayer ? lightStrength : lightStrength * 0.8f;
                }

				brightness *= maxEmissionValue;
				glass.material.SetColor ("_EmissionColor", brightness == 0 ? Color.clear : new Color (brightness, brightness, brightness, 1));
				currentEmission = brightness;
			}
		}

		private void SetCastShadow()
		{
			if(lightsource != null)
			{
				lightsource.shadows = castShadow ? LightShadows.Hard : LightShadows.None;
			}
		}

		public override void OnHeadLightShadowChanged ()
		{
			castShadow = !castShadow;
			SetCastShadow();
        }

		public override void OnHeadLightOptimChanged ()
		{
			headlightOptim = !headlightOptim;
			// Clearing isSet makes the next FixedUpdate rerun SetLight with the new mode.
			isSet = false;
        }
	}
}
