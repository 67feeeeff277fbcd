/*
 * Runs an electric radiator fan from coolant temperature and reports its cooling and current draw.
 * Init takes Water, Generator, Battery and Fusebox from the car and turns itself off when there is
 * no water, or neither a generator nor a battery. Each physics step applies the on/off rule,
 * scales current draw and cooling by the generator's ActualConsumptionRatio (or the battery's when
 * there is no generator), and ramps the looped sound's pitch up or down. While off, coolingFactor
 * returns to 1 and consumption to 0.
 */
using UnityEngine;

namespace JALVIVIK.Vehicle
{
    public class Fan : VComp
    {
        public AudioSource fanSFX;
        public float fanSFX_OwnVolume = 0.05f;
        /// <summary>
        /// Maximum or startup pitch (original fan sound is looped and pitch changed from max to 0 when fan is off)
        /// </summary>
        public float fanMaxPitch = 3f;

        /// <summary>
        /// Stock coolingEffect = 1.0f. More is more efficient.
        /// </summary>
        [SerializeField]
        private float coolingEffect = 1.0f;
        /// <summary>
        /// Equal to modifier times coolingEffect times the supply ratio while running, and 1 while
        /// off.
        /// </summary>
        [HideInInspector]
        public float coolingFactor = 1.0f;
        /// <summary>
        /// Temps Overheated
        /// </summary>
        [SerializeField]
        private float switchOnTemp = 93f;
        [SerializeField]
        private float switchOffTemp = 88f;

        private bool switchedOn = false;
        private Water water;
        private Generator generator;
        private Battery battery;
        private Fusebox fusebox;


        public float CoolingEffect
        {
            get
            {
                return coolingEffect;
            }
            set
            {
                coolingEffect = value;
            }
        }

        public float SwitchOnTemp
        {
            get
            {
                return switchOnTemp;
            }
            set
            {
                switchOnTemp = value;
            }
        }

        public float SwitchOffTemp
        {
            get
            {
                return switchOffTemp;
            }
            set
            {
                switchOffTemp = value;
            }
        }

        public bool SwitchedOn
        {
            get
            {
                return switchedOn;
            }
        }

        public override void Init()
        {
            base.Init();

            if (inited)
            {
                water = (Water)car.Get("Water", "Root");
                generator = (Generator)car.Get("Generator", "Root");
                battery = (Battery)car.Get("Battery", "Root");
                fusebox = (Fusebox)car.Get("Fusebox", "Root");
                // A missing fusebox does not cancel Init, but the switch condition in FixedUpdate
                // requires one, so the fan then never starts.
                if ((water == null) || ((battery == null) && (generator == null)))
                {
                    inited = false;
                }
            }
        }

        private void FixedUpdate()
        {
            if (!inited)
            {
                return;
            }
            // Hysteresis: it starts above switchOnTemp while drawing nothing and keeps running
            // down to switchOffTemp. Starting and staying on need a fusebox with an intact fan fuse. With
            // 93/88 it starts at 93.1 and stops at 88.
            if (fusebox != null && fusebox.FanFuse && ((switchOnTemp < water.Temperature && consumption == 0f) || (switchOffTemp < water.Temperature && consumption > 0f)))
            {
                if (generator != null)
                {
                    // The generator is preferred, and the battery is only used when there is no
                    // generator.
                    consumption = requiredAmper * generator.ActualConsumptionRatio;
                    coolingFactor = modifier * coolingEffect * generator.ActualConsumptionRatio;
                }
                else if (battery != null)
                {
                    consumption = requiredAmper * battery.ActualConsumptionRatio;
                    coolingFactor = modifier * coolingEffect * battery.ActualConsumptionRatio;
                }
                switchedOn = true;

                if (fanSFX != null)
                {
                    fanSFX.volume = fanSFX_OwnVolume * SFXVolume;
                    if (!fanSFX.isPlaying)
                    {
                        fanSFX.Play();
                        // A fresh start drops pitch to one below maximum, then each step closes 5
                        // percent of the gap. With max 3, this runs 2, 2.05, 2.0975 and so on.
                        fanSFX.pitch = fanMaxPitch - 1f;
                    }
                    fanSFX.pitch = Mathf.Lerp(fanSFX.pitch, fanMaxPitch, 0.05f);
                }
            }
            else
            {
                coolingFactor = 1.0f;
                consumption = 0f;
                switchedOn = false;

                if (fanSFX != null && fanSFX.isPlaying)
                {
                    // Volume fades in proportion to the falling pitch.
                    fanSFX.volume = fanSFX_OwnVolume * SFXVolume * (fanSFX.pitch / fanMaxPitch);
                    // Each step closes 10 percent of the gap to max minus 1. From pitch 3, it
                    // takes about 22 steps to reach 2.1, and the sound then stops.
                    if (fanSFX.pitch <= fanMaxPitch - 0.9f)
                    {
                        fanSFX.Stop();
                    }
                    else
                    {
                        fanSFX.pitch = Mathf.Lerp(fanSFX.pitch, fanMaxPitch - 1f, 0.1f);
                    }
                }
            }
        }

        public override void OnSFXVolumeChanged(float volume)
        {
            if (fanSFX != null)
            {
                // This sets the plain volume, without the pitch fade used while the fan spins
                // down.
                fanSFX.volume = volume * fanSFX_OwnVolume;
            }
        }

        public override string GetDetailedInfo(string str)
        {
            str = str.Replace("[coolingeffect]", string.Format("{0:F1}", coolingEffect));
            return str;
        }
    }
}
