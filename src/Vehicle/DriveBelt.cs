/*
 * Wears a drive belt slowly with motor rpm and plays a squeal while the worn belt turns on an
 * idling motor. Init needs a motor from car.Get, or the component is uninitialised and does
 * nothing. Compatibility checks allow only mounted generators, and they compare the belt's
 * distribution with that of the motor found above the generator.
 */
using UnityEngine;

namespace JALVIVIK.Vehicle
{
    public class DriveBelt : VComp
    {
        public Motor.Distributions distribution;
        public AudioSource beltSFX;
        public float beltSfxOwnVolume = 0.6f;
        private Motor motor;

        public override void Init()
        {
            base.Init();

            if (inited)
            {
                motor = (Motor)car.Get("Motor", "Root");

                if (motor == null)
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

            // Wear is checked only when tick is a multiple of 1000. Each check removes rpm/MaxRPM
            // * 0.000001, and once modifier is at or below 0.1 it drops straight to 0.
            if (tick % 1000 == 0 && modifier > 0)
            {
                if (modifier > 0.1f)
                {
                    modifier -= (motor.RPM / motor.MaxRPM) * 0.000001f;
                }
                else
                {
                    modifier = 0f;
                }
            }

            // The sound plays only between modifier 0 and 0.8. Volume rises with wear: modifier
            // 0.7 gives 0.9 * sfxVolume * beltSfxOwnVolume, and 0.5 or less gives the full 1.
            // Pitch at half of MaxRPM is 1.5.
            if (modifier < 0.8f && modifier > 0 && beltSFX != null && motor.state == MotorState.Idle)
            {
                if (!beltSFX.isPlaying)
                {
                    beltSFX.Play();
                }

                if (beltSFX.isPlaying)
                {
                    beltSFX.pitch = 1 + car.RPM / motor.MaxRPM;
                    beltSFX.volume = sfxVolume * Mathf.Clamp(3 * (1 - modifier), 0, 1f) * beltSfxOwnVolume;
                }
            }
            else if (beltSFX != null && beltSFX.isPlaying)
            {
                beltSFX.Stop();
            }
        }

        protected override Compatibility InternalCheckCompatibility(VComp comp)
        {
            if (comp.Id == VComponent.Generator && comp.MountPoint != string.Empty)
            {
                // If no motor is found above the generator, it counts as compatible. A motor with
                // a different distribution returns Compatibility.Distribution.
                Motor m = (Motor)VFactory.FindComponentUp("Motor", comp.transform, true);

                if (m != null)
                {
                    if (m.distribution != distribution)
                    {
                        return Compatibility.Distribution;
                    }
                }

                return Compatibility.Compatible;
            }

            return Compatibility.Incompatible;
        }

        public override void OnSFXVolumeChanged(float volume)
        {
            if (beltSFX != null)
            {
                beltSFX.volume = volume * beltSfxOwnVolume;
            }
        }

        public override string GetDetailedInfo(string str)
        {
            str = str.Replace("[layout]", GetLabelForDetailedInfo(string.Format("distribution.{0}", distribution.ToString())));

            return str;
        }
    }
}
