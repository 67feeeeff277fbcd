/*
 * Runs the clutch between motor and gearbox once per physics step. It reads the previous frame's
 * motor torque and brake torque, scales them by the disengagement value from CalculateShift, and
 * writes torque, rpm, spin ratio and auto-clutch state into the new frame. Init must find a motor
 * through car.Get; without one the component is uninitialised and only publishes zero torque and
 * brake torque. When a gearbox is present, AutoClutch can drive car.clutch itself for AI or
 * auto-clutch driving. Periodic wear lowers modifier, and modifier in turn scales the shift value.
 */
using UnityEngine;

namespace JALVIVIK.Vehicle
{
    public class Clutch : VComp
    {
        #region private variables

        private float shift;
        private float freeRPM;
        private float torque;
        private float brakeTorque;
        private float rpm;

        #endregion private variables

        #region public variables

        public bool autoClutchOn;
        public float clutchSpinRatio;
        public AnimationCurve controlCurve;

        #endregion public variables

        /// <summary>
        /// Each read recomputes the value through CalculateShift, which can also write car.clutch.
        /// </summary>
        public float Shift
        {
            get
            {
                return CalculateShift();
            }
        }

        public float FreeRPM
        {
            get { return freeRPM; }
            set { freeRPM = value; }
        }

        public float Torque
        {
            get { return torque; }
        }

        public float BrakeTorque
        {
            get { return brakeTorque; }
        }

        public float RPM
        {
            get { return rpm; }
        }

        private Motor motor;
        private GearBox gBox;

        private float useClutch;

        /// <summary>
        /// limitToRelease is replaced by the motor's BestRPM in Init. limitToLoad is the gearbox
        /// rpm below which auto-clutch engages.
        /// </summary>
        private float limitToRelease = 4000;
        private float limitToLoad = 1500;
        /// <summary>
        /// This is the pedal value auto-clutch uses once motor rpm has reached limitToRelease.
        /// </summary>
        private float autoClutchValue = 0.2f;

        public override void Init()
        {
            base.Init();

            // Motor and gearbox are looked up only when base initialisation succeeded.
            if (inited)
            {
                motor = (Motor)car.Get("Motor", "Root");

                gBox = (GearBox)car.Get("GearBox", "Root");
            }

            freeRPM = 0;
            rpm = 0;
            torque = 0;
            autoClutchOn = false;
            useClutch = 0.0f;

            clutchSpinRatio = 1f;
            shift = CalculateShift();

            // Without a motor, inited is cleared, so FixedUpdate takes the early zero-torque path.
            if (motor != null)
            {
                limitToRelease = motor.BestRPM;
            }
            else
            {
                inited = false;
            }

            // Publishes the reset values to the new frame straight away.
            UpdateFrame(car.newFrame);
        }

        private void FixedUpdate()
        {
            if (!inited)
            {
                torque = 0;
                brakeTorque = 0;
                UpdateFrame(car.newFrame);
                return;
            }

            // Inputs come from the previous frame (oldFrame), and all outputs go to newFrame.
            VFrame frame = car.oldFrame;

            shift = CalculateShift();

            // A shift of 0 passes all motor torque and a shift of 1 passes none. For example, 200
            // Nm at shift 0.25 gives 150 Nm.
            torque = frame.torqueMotor * (1 - shift);
            freeRPM = motor.AbsRPM;
            rpm = freeRPM;

            // Without a gearbox, clutch rpm stays at the free motor rpm and there is no
            // auto-clutch or brake torque handling.
            if (gBox == null)
            {
                UpdateFrame(car.newFrame);
                return;
            }

            AutoClutch();

            // Shift 0 ties clutch rpm to the gearbox load rpm, and shift 1 leaves it at motor rpm.
            // For example, rpmLoad 1000, freeRPM 3000 and shift 0.5 give 2000.
            rpm = Mathf.Lerp(gBox.rpmLoad, freeRPM, shift);
            // With the numbers above this gives 2000/3000 * 0.5 ≈ 0.33. When freeRPM is not
            // positive the ratio term is 1, and the result is 0 when the clutch is fully
            // disengaged.
            clutchSpinRatio = Mathf.Abs(freeRPM > 0 ? rpm / freeRPM : 1) * (1 - shift);

            brakeTorque = 0;

            if (!autoClutchOn)
            {
                brakeTorque = frame.brakeTorqueMotor * (1 - shift);
                // With negative gearbox rpm, torque is scaled again by throttle and (1 - shift).
                // At full throttle and shift 0.5, only a quarter of motor torque passes.
                if (gBox.rpmLoad < 0)
                {
                    torque = torque * frame.acceleration * (1 - shift);
                }
            }
            else
            {
                // Under auto-clutch with negative gearbox rpm, shift is ignored: off throttle the
                // full motor brake torque passes, otherwise motor torque times throttle passes.
                if (gBox.rpmLoad < 0)
                {
                    if (frame.acceleration == 0)
                    {
                        brakeTorque = frame.brakeTorqueMotor;
                    }
                    else
                    {
                        torque = frame.torqueMotor * frame.acceleration;
                    }
                }
            }

            // Clutch wear

            if ((tick++) % 20 == 0)
            {
                // Wear is checked on every 20th step and only while the clutch still has condition
                // left and is turning forward.
                if (modifier > 0 && rpm > 0)
                {
                    float time = Time.fixedDeltaTime;

                    // normal wear
                    modifier -= 0.0000001f * time;

                    // A partly engaged, slipping clutch wears in proportion to torque, capped at
                    // 1000. At that cap the loss per check is 0.0025 * both damage factors *
                    // fixedDeltaTime.
                    if (shift > 0 && shift < 1)
                    {
                        float ld = Mathf.Min(1000, torque);
                        modifier -= ld * 0.0001f * 0.025f * damageFactor * VFactory.damageFactor * time;
                    }

                    // modifier never goes below 0.
                    if (modifier < 0)
                    {
                        modifier = 0f;
                    }
                }
            }

            UpdateFrame(car.newFrame);
        }

        /// <summary>
        /// Writes the clutch outputs into the given frame, including the pedal value auto-clutch
        /// applied.
        /// </summary>
        private void UpdateFrame(VFrame frame)
        {
            frame.modifierClutch = modifier;
            frame.rpmClutch = rpm;
            frame.rpmClutchFree = freeRPM;
            frame.torqueClutch = torque;
            frame.brakeTorqueClutch = brakeTorque;
            frame.spinClutch = clutchSpinRatio;
            frame.shiftClutch = shift;
            frame.isAutoclutchOn = autoClutchOn;
            frame.clutch = useClutch;
        }

        /// <summary>
        /// Decides whether auto-clutch is engaged and, if so, sets the pedal itself. The value goes
        /// into car.clutch and the previous frame, so the CalculateShift call at the end sees it.
        /// </summary>
        private void AutoClutch()
        {
            VFrame cFrame = car.oldFrame;

            // In AIMode.Ready the pedal is held fully down, and autoClutchOn keeps its previous
            // value.
            if (car.AiMode == AIMode.Ready)
            {
                // AI disabled drive clutch completely
                cFrame.clutch = 1f;
                car.clutch = 1f;
                useClutch = 1f;
            }
            else if (((car.AiMode != AIMode.Player) && cFrame.stateMotor == MotorState.Idle)
                || (car.AiMode == AIMode.Player && VFactory.useAutoClutch && !car.burnout && car.Driver != null && cFrame.stateMotor == MotorState.Idle && cFrame.gear != 1))
            {
                if (autoClutchOn == false && cFrame.acceleration > 0)
                {
                    // Engages when gearbox rpm is under limitToLoad, or when motor rpm is under
                    // limitToRelease below speed 20. This also requires throttle, a released pedal
                    // and a gear other than 1.
                    if (cFrame.rpmGBox < limitToLoad || (cFrame.rpmMotor < limitToRelease && cFrame.speed < 20))
                    {
                        if (car.clutch == 0 && cFrame.gear != 1)
                        {
                            autoClutchOn = true;
                        }
                    }
                }
                else if (autoClutchOn)
                {
                    // Releases once motor rpm or gearbox rpm passes its limit, or when gear 1 is
                    // selected.
                    if (cFrame.rpmMotor > limitToRelease || cFrame.rpmGBox > limitToLoad || cFrame.gear == 1)
                    {
                        autoClutchOn = false;
                    }
                }

                if (autoClutchOn)
                {
                    // A harder press from the driver wins. Otherwise the pedal falls linearly as
                    // motor rpm rises from limitToLoad to limitToRelease. With limits 1500 and
                    // 4000, rpm 2750 gives 1 - 1250/2500 = 0.5, and any rpm at or below 1500
                    // clamps to 1.
                    if (car.clutch > useClutch)
                    {
                        useClutch = car.clutch;
                    }
                    else if (cFrame.rpmMotor < limitToRelease)
                    {
                        useClutch = Mathf.Clamp01(1 - ((cFrame.rpmMotor - limitToLoad) / (limitToRelease - limitToLoad)));
                    }
                    else
                    {
                        useClutch = autoClutchValue;
                    }

                    brakeTorque = 0;
                    cFrame.handbrake = 0;

                    // With negative gearbox rpm below speed 5, the handbrake is set to 1 -
                    // throttle to hold the car. Below release rpm the pedal is also kept fully
                    // down.
                    if (cFrame.rpmGBox < 0)
                    {
                        if (cFrame.speed < 5)
                        {
                            cFrame.handbrake = 1 - cFrame.acceleration;
                        }

                        if (cFrame.rpmMotor < limitToRelease)
                        {
                            useClutch = 1;
                        }
                    }

                    car.clutch = useClutch;
                    cFrame.clutch = useClutch;
                }
            }
            else
            {
                autoClutchOn = false;
            }

            shift = CalculateShift();
        }

        /// <summary>
        /// With auto-clutch enabled and no throttle, hard braking (over 0.9) or combined forward
        /// slide over 0.5 presses the pedal to the clamped sum. For example, brake 0.95 with no
        /// slide gives 0.95.
        /// </summary>
        private float CalculateShift()
        {
            if (VFactory.useAutoClutch && car.acceleration == 0)
            {
                if (car.brake > 0.9f || car.frontForwardSlide + car.rearForwardSlide > 0.5f)
                {
                    car.clutch = Mathf.Clamp01(car.brake + car.frontForwardSlide + car.rearForwardSlide);
                }
            }

            // Below maxRepairDamage the curve value is multiplied by modifier. A worn clutch at
            // modifier 0.6 therefore turns curve value 1 into 0.6 and can no longer fully
            // disengage.
            float clutchValue = controlCurve.Evaluate(car.clutch);
            return modifier < maxRepairDamage ? clutchValue * modifier : clutchValue;
        }

        public override void SetProp(VProp newProp)
        {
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
            VProp vProp = base.GetProp();
            return vProp;
        }

        /// <summary>
        /// Fills the [mass] placeholder with one decimal place.
        /// </summary>
        public override string GetDetailedInfo(string str)
        {
            str = str.Replace("[mass]", string.Format("{0:F1}", mass));

            return str;
        }
    }
}
