/*
 * Drives a car tail light every physics step by drawing current for the tail and brake bulbs from
 * the generator or battery. It turns the supplied fraction into a red emission colour on the glass
 * and an intensity on a Light. Init finds the power parts and fusebox and disables the component
 * when a needed piece is missing. The first FixedUpdate with a driver calls SetLight once to set
 * up the light pair for non-player cars, and CalculateBulbConsumption scales each bulb's current.
 */
using UnityEngine;

namespace JALVIVIK.Vehicle
{
  public class TailLight : VComp
  {
    [SerializeField] private float maxEmissionValue = 3f;
    /// <summary>
    /// Nominal bulb currents: each lit bulb adds its value to requiredAmper, and consumption is
    /// this value scaled by the power source's ratio.
    /// </summary>
    private float tailLightAmper = 0.5f;
    private float brakeLightAmper = 2f;
    private float lightIntensity = 1f;
    private bool isLeft;
    private Color tailColor = new Color(0f, 0f, 0f, 0.5f);
    private Generator generator;
    private Fusebox fusebox;
    private Battery battery;
    private float brightness;
    private float brakeBrightness;
    private Color tailBrakeColor;
    /// <summary>
    /// Random dimming factor for a worn lamp. It starts at 1 and is only re-rolled while the lamp
    /// modifier is below damageFlashFactor.
    /// </summary>
    private float damageFlashing;
    private float damageFlashFactor;
    private float brightnessColor;
    private float defRange;
    private float currentEmission;
    private float averagedModifier;
    private bool isSet;

    public MeshRenderer redGlass;
    public Light lightsource;

    public override void Init()
    {
      base.Init();
      this.isLeft = this.mountPoint == "TailLightMountL";
      this.isSet = false;
      this.generator = (Generator) this.car.Get("Generator", "Root");
      this.fusebox = (Fusebox) this.car.Get("Fusebox", "Root");
      this.battery = (Battery) this.car.Get("Battery", "Root");
      if (this.redGlass != null)
      {
        if (Application.isPlaying)
        {
          this.redGlass.material.SetColor("_EmissionColor", Color.clear);
          this.currentEmission = 0.0f;
        }
      }
      if (this.lightsource != null)
      {
        // Capturing the range only while it is still zero keeps repeated Init calls from
        // multiplying lightRangeFactor into an already scaled range.
        if (this.defRange == 0f)
          this.defRange = this.lightsource.range;
        this.lightsource.range = this.defRange * VFactory.lightRangeFactor;
        this.lightsource.intensity = 0.0f;
      }
      this.damageFlashing = 1f;
      // Halfway point between the repair floor and full health; for example, maxRepairDamage 0.4
      // gives 1 - 0.6 / 2 = 0.7.
      this.damageFlashFactor = 1f - (1f - this.maxRepairDamage) / 2f;
      // Without glass, a Light, or at least one power source, the component stays uninitialised
      // and FixedUpdate only keeps it dark.
      if (this.lightsource == null || this.redGlass == null || (this.generator == null && this.battery == null))
        this.inited = false;
    }

    private void SetLight()
    {
      this.isSet = true;
      // Player cars keep both lights as they are; only other drivers get the merged setup below.
      if (this.car.Driver.isPlayer)
        return;
      // For non-player cars the left light stands in for the pair: it moves to x = 0, shortens its
      // range and uses the average wear of both lamps, while the right Light is switched off.
      if (this.isLeft)
      {
        TailLight tailLight = (TailLight) this.car.Get("TailLight", "TailLightMountR");
        if (tailLight != null)
          this.averagedModifier = (this.modifier + tailLight.modifier) / 2f;
        this.lightsource.transform.localPosition = new Vector3(0.0f, this.lightsource.transform.localPosition.y, this.lightsource.transform.localPosition.z);
        this.lightsource.range = this.defRange * 0.6f;
      }
      else
      {
        TailLight tailLight = (TailLight) this.car.Get("TailLight", "TailLightMountL");
        if (tailLight != null)
          this.averagedModifier = (this.modifier + tailLight.modifier) / 2f;
        this.lightsource.gameObject.SetActive(false);
      }
    }

    private void FixedUpdate()
    {
      if (!this.inited || this.car.Driver == null)
      {
        this.consumption = 0.0f;
        if (this.lightsource != null && this.lightsource.intensity > 0f)
          this.lightsource.intensity = 0.0f;
      }
      else
      {
        if (!this.isSet)
          this.SetLight();
        this.tailBrakeColor = Color.clear;
        this.consumption = 0.0f;
        this.requiredAmper = 0.0f;
        this.brightness = 0.0f;
        this.brakeBrightness = 0.0f;
        // Non-player cars use the averaged modifier from SetLight so both glasses show the same
        // brightness.
        float lampModifier = this.car.Driver.isPlayer ? this.modifier : this.averagedModifier;
        // A lamp worn to within 0.1 of the repair floor gives no light at all.
        if (this.car.lightSwitch && this.fusebox != null && this.fusebox.TailLightFuse && (double) lampModifier > (double) this.maxRepairDamage + 0.100000001490116)
        {
          this.requiredAmper += this.tailLightAmper;
          float bulbConsumption = this.CalculateBulbConsumption(this.tailLightAmper);
          this.consumption += bulbConsumption;
          if (lampModifier < this.damageFlashFactor)
            this.damageFlashing = Random.Range(0.25f, lampModifier);
          // At full supply and health, brightness is 1 * 1 * 1 * 0.5 = 0.5, and red is 0.5 * 1.5 =
          // 0.75 for the default max emission of 3.
          this.brightness = bulbConsumption / this.tailLightAmper * lampModifier * this.damageFlashing * 0.5f;
          this.brightnessColor = this.brightness * (this.maxEmissionValue / 2f);
          this.tailColor.r = this.brightnessColor;
          this.tailColor.g = this.brightnessColor * 0.2f;
          this.tailColor.b = this.brightnessColor * 0.2f;
          this.tailBrakeColor = this.tailColor;
        }
        if (this.car.brakeLightSwitch && this.fusebox != null && this.fusebox.BrakeLightFuse && (double) lampModifier > (double) this.maxRepairDamage + 0.100000001490116)
        {
          this.requiredAmper += this.brakeLightAmper;
          float bulbConsumption = this.CalculateBulbConsumption(this.brakeLightAmper);
          this.consumption += bulbConsumption;
          this.brakeBrightness = bulbConsumption / this.brakeLightAmper * lampModifier * 0.5f;
          this.brightnessColor = this.brakeBrightness * (this.maxEmissionValue / 2f);
          this.tailColor.r = this.brightnessColor;
          this.tailColor.g = this.brightnessColor * 0.2f;
          this.tailColor.b = this.brightnessColor * 0.2f;
          // Brake colour is added on top, so a full tail and brake light together reach red 1.5,
          // which equals half of maxEmissionValue.
          this.tailBrakeColor += this.tailColor;
        }
        // Rounding to two decimals means the material and Light are only touched when red changes
        // by about 0.01 or more.
        float emission = Mathf.Round(this.tailBrakeColor.r * 100f) / 100f;
        if (this.currentEmission != emission)
        {
          this.redGlass.material.SetColor("_EmissionColor", this.tailBrakeColor);
          // Intensity follows the emission share of the maximum and drops as the ambient red
          // rises; red 1.5 with no ambient gives 1 * 0.5 * 1 = 0.5.
          float intensity = (float) ((double) this.lightIntensity * ((double) emission / (double) this.maxEmissionValue) * (1.0 - (double) RenderSettings.ambientLight.r));
          if (!this.car.Driver.isPlayer)
          {
            if (this.isLeft)
              this.lightsource.intensity = this.car.Driver.isPlayer ? intensity : intensity * (4f / 5f);
          }
          else
            this.lightsource.intensity = this.car.Driver.isPlayer ? intensity : intensity * (4f / 5f);
          this.currentEmission = emission;
        }
      }
    }

    private float CalculateBulbConsumption(float amper)
    {
      // A generator is preferred; the battery is used only when no generator was found.
      if (this.generator != null)
        return amper * this.generator.ActualConsumptionRatio;
      if (this.battery != null)
        return amper * this.battery.ActualConsumptionRatio;
      return 0.0f;
    }
  }
}
