/*
 * Tracks whether the cooling thermostat is open by comparing the water temperature from the car's
 * Water part with a switch point that rises as the part wears, exposing the result through
 * SwitchedOn.
 */
using UnityEngine;

namespace JALVIVIK.Vehicle
{
  public class Thermostat : VComp
  {
    [SerializeField]
    private float workingTemp = 85f;
    private bool switchedOn;
    private float switchTemp;
    private Water water;

    public bool SwitchedOn
    {
      get
      {
        return this.switchedOn;
      }
    }

    public float SwitchTemp
    {
      get
      {
        return this.switchTemp;
      }
      set
      {
        this.switchTemp = value;
      }
    }

    public override void Init()
    {
      base.Init();
      if (!this.inited)
        return;
      this.water = (Water) this.car.Get("Water", "Root");
      if (this.water == null)
        this.inited = false;
    }

    private void FixedUpdate()
    {
      if (!this.inited)
        return;
      // Wear lifts the switch point: with the default 85 and a modifier of 0.8, it becomes 85 +
      // 0.5 * 85 * 0.2 = 93.5.
      this.switchTemp = this.workingTemp + 0.5f * (this.workingTemp * (1f - this.modifier));
      // The flag is recomputed every step, so it is true exactly while the water is at or above
      // the switch point.
      if (this.water.Temperature >= this.switchTemp)
      {
        this.switchedOn = true;
      }
      else
      {
        if (!this.switchedOn)
          return;
        this.switchedOn = false;
      }
    }

    public override void SetProp(VProp newProp)
    {
      // Exceptions from the base property load are swallowed so a bad saved value leaves the
      // thermostat usable.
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
      VProp vprop = base.GetProp();
      return vprop;
    }

    public override string GetDetailedInfo(string str)
    {
      str = str.Replace("[workingtemp]", string.Format("{0:F1}", (object) this.workingTemp));
      return str;
    }
  }
}
