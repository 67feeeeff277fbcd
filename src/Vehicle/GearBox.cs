/*
 * Models a manual gearbox whose gear numbers index gearRatios: R=0, N=1, then forward gears.
 * Setting Gear calls ChangeGear, which records the target at once and starts a shift timer;
 * FixedUpdate counts the timer down and then SetGear applies the new ratio, reverse light, sound
 * and clutch release. Every physics step multiplies clutch torque from car.oldFrame by ratio,
 * takes load rpm from the driveshaft or clutch, and writes the results into car.newFrame. Shifting
 * with the clutch under 0.75 wears modifier, and a modifier below maxDamage forces neutral when
 * the shift completes.
 */
using UnityEngine;

namespace JALVIVIK.Vehicle
{
    public class GearBox : VComp
    {
        public enum Gears
        {
            R = 0, N, D1, D2, D3, D4, D5, D6, INVALID
        }

        public GameObject shifter;
        public AudioSource shiftSFX;
        public AudioSource wrongShiftSFX;
        public float shiftSFXOwnVolume = 1f;
        public float wrongShiftSFXOwnVolume = 1f;
        /// <summary>
        /// R, N, D1...n
        /// </summary>
        public float[] gearRatios = new float[] { -2.85f, 0, 2.97f, 2.07f, 1.43f, 1.00f };
        public float shiftTime = 1f;
        private float shiftingTime;
        private int shiftGear;
        private int gear = 1;
        public int Gear
        {
            get
            {
                return gear;
            }
            set
            {
                if (value != gear)
                {
                    ChangeGear(value);
                }
            }
        }

        public bool Shifting
        {
            get
            {
                return shiftingTime > 0;
            }
        }

        /// <summary>
        /// The default six ratios give 4 forward gears.
        /// </summary>
        public int NumberOfGears
        {
            get
            {
                return gearRatios.Length - 2;
            }
        }

        [HideInInspector]
        private float ratio;
        [HideInInspector]
        public float torque = 0f;
        [HideInInspector]
        public float rpmLoad;
        [HideInInspector]
        public float brakeTorque = 0;
        /// <summary>
        /// Six poses cover R to D4; the guard in Update leaves the shifter unmoved in any higher
        /// gear.
        /// </summary>
        private Quaternion[] gearsRot;

        private Clutch clutch;
        private DriveShaft dShaft;

        public override void Init()
        {
            base.Init();

            if (inited)
            {
                clutch = (Clutch)car.Get("Clutch", "Root");

                dShaft = (DriveShaft)car.Get("DriveShaft", "Root");
            }

            gear = (int)Gears.N;
            rpmLoad = 0f;
            torque = 0f;
            shiftingTime = 0;

            gearsRot = new Quaternion[6];
            gearsRot[0] = Quaternion.Euler(new Vector3(10, 0, 20)); // R
            gearsRot[1] = Quaternion.Euler(new Vector3(0, 0, 0)); // N
            gearsRot[2] = Quaternion.Euler(new Vector3(10, 0, 10)); // 1
            gearsRot[3] = Quaternion.Euler(new Vector3(-10, 0, 10)); // 2
            gearsRot[4] = Quaternion.Euler(new Vector3(10, 0, -10)); // 3
            gearsRot[5] = Quaternion.Euler(new Vector3(-10, 0, -10)); // 4

            if (shiftSFX != null)
            {
                shiftSFX.volume = sfxVolume * shiftSFXOwnVolume;
            }
            if (wrongShiftSFX != null)
            {
                wrongShiftSFX.volume = sfxVolume * wrongShiftSFXOwnVolume;
                wrongShiftSFX.pitch = 0.7f;
            }
            UpdateFrame(car.newFrame);
        }

        private void FixedUpdate()
        {
            if (!inited)
            {
                return;
            }
            VFrame frame = car.oldFrame;

            torque = 0;
            brakeTorque = 0;
            rpmLoad = 0f;

            if(shiftingTime > 0)
            {
                // During a shift the gearbox still passes clutch torque at the current ratio and
                // reports free clutch rpm as load, with no brake torque.
                shiftingTime -= Time.fixedDeltaTime;
                if(shiftingTime <= 0)
                {
                    // SetGear runs before the torque below, so the step that finishes the shift
                    // already uses the new ratio.
                    SetGear(shiftGear);
                }

                if (clutch != null)
                {
                    torque = frame.torqueClutch * ratio;
                    rpmLoad = frame.rpmClutchFree;
                }
                brakeTorque = 0;
                UpdateFrame(car.newFrame);
                return;
            }
            
            // Neutral passes no torque.
            if (gear == (int)Gears.N)
            {
                // if gear is Neutral then set load rpm equal rpm of clutch for overrev
                if (clutch != null)
                {
                    rpmLoad = frame.rpmClutchFree;
                }
            }
            else
            {
                if (clutch != null)
                {
                    torque = frame.torqueClutch * ratio;
                    brakeTorque = frame.brakeTorqueClutch;
                }
                if (dShaft != null)
                {
                    // Shaft rpm goes up by the ratio: 1000 at 2.97 gives 2970.
                    rpmLoad = dShaft.rpmLoad * ratio;
                }
            }
            UpdateFrame(car.newFrame);
        }

        private void UpdateFrame(VFrame frame)
        {
            frame.rpmGBox = rpmLoad;
            frame.torqueGBox = torque;
            frame.brakeTorqueGBox = brakeTorque;
            // Because ChangeGear stores the target at once, this reports the new gear even while
            // the shift is still running.
            frame.gear = gear;
            frame.gearRatio = ratio;
            if (dShaft != null)
            {
                frame.torqueDShaft = torque;
                frame.brakeTorqueDShaft = brakeTorque;
            }
        }

        public override void SetProp(VProp newProp)
        {
            try
            {
                base.SetProp(newProp);
            }
            catch { }
        }

        public override VProp GetProp()
        {
            VProp prop = base.GetProp();

            return prop;
        }

        private void Update()
        {
            if (inited && (shifter != null) && (gearsRot != null) && gear < gearsRot.Length)
            {
                shifter.transform.localRotation = gearsRot[gear];
            }
        }

        private void ChangeGear(int value)
        {
            // The top valid gear is gearRatios.Length - 1, so with six ratios that is 5 (D4).
            if (car == null || gear == value || value > gearRatios.Length - 1 || value < 0)
            {
                return;
            }

            // The clutch is pressed automatically for auto-clutch, AI drivers, or a player using
            // the auto shifter.
            if (VFactory.useAutoClutch || car.AiMode != AIMode.Player || ((car.AiMode == AIMode.Player) && car.Driver.AutoShifter))
            {
                car.clutch = 1f;
            }

            // Shifting into neutral takes a third of shiftTime, and AI drivers take half. Example:
            // with shiftTime 1, a player takes 1 s and an AI 0.5 s, or 0.167 s into neutral.
            shiftingTime = ((value == gear) || (value == (int)Gears.N)) ? (shiftTime / 3.0f) : shiftTime;
            if (car.AiMode != AIMode.Player)
            {
                shiftingTime *= 0.5f;
            }
            shiftGear = value;
            gear = value;


            // check shift before actually shifted
            if (clutch != null && clutch.Shift < 0.75f && shiftGear != (int)Gears.N)
            {
                // Wear grows with how far the clutch is from fully disengaged, and with rpm.
                // Example: Shift 0.5, 3000 rpm and both factors 1 give 0.5 * 3000 * 0.00001 =
                // 0.015.
                float dMod = (1f - clutch.Shift) * clutch.RPM * 0.00001f * damageFactor * VFactory.damageFactor;
                modifier -= dMod;
                if (modifier < 0)
                {
                    modifier = 0f;
                }
                if (wrongShiftSFX != null)
                {
                    wrongShiftSFX.pitch = 1f;
                    wrongShiftSFX.volume = sfxVolume * wrongShiftSFXOwnVolume;
                }
                PlaySound(wrongShiftSFX, true);
            }
        }

        private void SetGear(int value)
        {
            if (car == null)
            {
                return;
            }

            car.reverseLightSwitch = false;

            // Gear 1 is neutral, whose default ratio is 0, so a worn gearbox stops passing torque.
            if (modifier < maxDamage) // Broken gear. Send to neutral.
            {
                gear = 1;
                if (wrongShiftSFX != null)
                {
                    wrongShiftSFX.pitch = 0.7f;
                    wrongShiftSFX.volume = sfxVolume * wrongShiftSFXOwnVolume;
                }
                PlaySound(wrongShiftSFX, true);
            }
            else if (value >= gearRatios.Length)
            {
                gear = gearRatios.Length - 1;
            }
            else if (value < 0)
            {
                gear = 0;
                car.reverseLightSwitch = true;
            }
            else if (value == 0) // Reverse
            {
                car.reverseLightSwitch = true;
                gear = value;
                if (shiftSFX != null)
                {
                    shiftSFX.volume = sfxVolume * shiftSFXOwnVolume;
                }
                PlaySound(shiftSFX, true);
            }
            else if (value < gearRatios.Length) // Forward only
            {
                gear = value;
                if (shiftSFX != null)
                {
                    shiftSFX.volume = sfxVolume * shiftSFXOwnVolume;
                }
                PlaySound(shiftSFX, true);
            }

            // The ratio follows whichever gear the branches above settled on.
            ratio = gearRatios[gear];
            shiftingTime = 0;

            // The && pair binds first, so the clutch is released for AI drivers other than Ready,
            // or whenever auto-clutch is on.
            if (car.AiMode != AIMode.Player && car.AiMode != AIMode.Ready || VFactory.useAutoClutch)
            {
                car.clutch = 0;
            }
        }

        private void PlaySound(AudioSource source, bool flag)
        {
            if (source != null)
            {
                if (flag)
                {
                    source.Play();
                }
                else
                {
                    source.Stop();
                }
            }
        }

        public override void OnSFXVolumeChanged(float volume)
        {
            if (shiftSFX != null)
            {
                shiftSFX.volume = volume * shiftSFXOwnVolume;
            }
            if (wrongShiftSFX != null)
            {
                wrongShiftSFX.volume = volume * wrongShiftSFXOwnVolume;
            }
        }

        public override string GetDetailedInfo(string str)
        {
            str = str.Replace("[mass]", string.Format("{0:F0}", mass));

            string numbers = string.Empty;
            // Reverse and neutral are skipped. The default ratios give "4 (2.97, 2.07, 1.43,
            // 1.00)".
            for (int i = 2; i < gearRatios.Length ; i++)
            {
                numbers += numbers.Length == 0 ? string.Format("({0:F2}", gearRatios[i]) : string.Format(", {0:F2}", gearRatios[i]);
            }
            numbers += ")";
            string speeds = string.Format("{0} {1}", (gearRatios.Length - 2).ToString(), numbers); 
            str = str.Replace("[speeds]", speeds);
            str = str.Replace("[shiftingtime]", string.Format("{0:F1}", shiftTime));
            return str;
        }
    }
}
