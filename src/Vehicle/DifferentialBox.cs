/*
 * Splits drive-shaft torque and brake torque among up to four half axles on each physics step.
 * Init looks up the front and/or rear half axles by mount name and counts them. For 4x4 it places
 * the front mounts one wheelbase ahead of the rear ones, and without a drive shaft the component
 * is uninitialised. FixedUpdate multiplies the previous frame's drive-shaft torque by ratio and
 * gives each driven end a front/rear share. AddForceToAxle then divides that share between right
 * and left by their rpm shares, shaped by distributionLimit and stiffness. The mean of the slowest
 * and fastest axle rpm, times ratio, goes back to the frame as load rpm.
 */
using UnityEngine;

namespace JALVIVIK.Vehicle
{
    public class DifferentialBox : VComp
    {
        [HideInInspector]
        public float rpmLoad;
        [HideInInspector]
        public float torque;
        [HideInInspector]
        public float brakeTorque;

        [HideInInspector]
        public HalfAxle axleFL;

        [HideInInspector]
        public HalfAxle axleFR;
        [HideInInspector]
        public HalfAxle axleRL;
        [HideInInspector]
        public HalfAxle axleRR;

        [Tooltip("Does this diff support rear wheels?")]
        public bool rearDrive = true;
        [Tooltip("Does this diff support front wheels?")]
        public bool frontDrive = false;

        [Tooltip("Ratio of the diff used to calculate power/rpm distribution")]
        public float ratio = 3.36f;

        private DriveShaft dShaft;

        [Tooltip("Stiffnes of the diff. Values in range of 0-1 , where 1 = hardest, 0 = softest")]
        public float stiffness = 0.85f;

        [Tooltip("Switch ON for locked differentials")]
        public bool locked;

        /// <summary>
        /// Sets the clamp range around 0.5 for the right-side rpm share. For example, 0.5 allows 0
        /// to 1, and 0 pins the share at 0.5.
        /// </summary>
        [Tooltip("hard distribution limit of movement of the ball, 0 = always 50%-50%, 1 = range of 0-100% * default")]
        public float distributionLimit = 0.5f;

        /// <summary>
        /// These hold the last clamped right-side share computed for each end.
        /// </summary>
        public float gearPosF = 0.5f;
        public float gearPosR = 0.5f;

        /// <summary>
        /// Number of half axles found in Init, from 0 to 4.
        /// </summary>
        private int wheelNum;

        public override void Init()
        {
            base.Init();

            if (inited)
            {
                // Cleared first so that a re-init with a drive flag off does not keep axles from
                // before.
                axleFL = null;
                axleFR = null;
                axleRL = null;
                axleRR = null;

                if (frontDrive)
                {
                    axleFL = (HalfAxle)car.Get("HalfAxle", "HalfAxleMountFL");
                    axleFR = (HalfAxle)car.Get("HalfAxle", "HalfAxleMountFR");
                }

                if (rearDrive)
                {
                    axleRL = (HalfAxle)car.Get("HalfAxle", "HalfAxleMountRL");
                    axleRR = (HalfAxle)car.Get("HalfAxle", "HalfAxleMountRR");
                }

                if (frontDrive && rearDrive)
                {
                    // For 4x4 setups 
                    // place the front axle mounts relative to the rear ones using the wheelbase
                    // (distance between front & rear axles = wheelbase)

                    Transform fl1 = null;

                    // Each mount comes from the found axle's parent or, failing that, a child
                    // lookup by mount name.
                    if (axleFL != null)
                    {
                        fl1 = axleFL.transform.parent;
                    }
                    else
                    {
                        fl1 = VFactory.FindChild(transform, "HalfAxleMountFL");
                    }

                    Transform fr1 = null;

                    if (axleFR != null)
                    {
                        fr1 = axleFR.transform.parent;
                    }
                    else
                    {
                        fr1 = VFactory.FindChild(transform, "HalfAxleMountFR");
                    }

                    Transform rl1 = null;

                    if (axleRL != null)
                    {
                        rl1 = axleRL.transform.parent;
                    }
                    else
                    {
                        rl1 = VFactory.FindChild(transform, "HalfAxleMountRL");
                    }

                    Transform rr1 = null;

                    if (axleRR != null)
                    {
                        rr1 = axleRR.transform.parent;
                    }
                    else
                    {
                        rr1 = VFactory.FindChild(transform, "HalfAxleMountRR");
                    }

                    // Positions are moved only when all four mounts and a Frame exist. Each front
                    // mount takes the same-side rear mount's local position, shifted forward by
                    // wheelBase.
                    if (fl1 != null && fr1 != null && rr1 != null && rl1 != null)
                    {
                        Frame frame = (Frame)car.Get("Frame", "Root");

                        if (frame != null)
                        {
                            fl1.localPosition = rl1.localPosition + Vector3.forward * frame.wheelBase;
                            fr1.localPosition = rr1.localPosition + Vector3.forward * frame.wheelBase;
                        }
                    }
                }

                gearPosF = 0.5f;
                gearPosR = 0.5f;

                wheelNum = 0;

                if (axleFL != null)
                {
                    wheelNum++;
                }

                if (axleFR != null)
                {
                    wheelNum++;
                }

                if (axleRL != null)
                {
                    wheelNum++;
                }

                if (axleRR != null)
                {
                    wheelNum++;
                }

                dShaft = (DriveShaft)car.Get("DriveShaft", "Root");

                // Without a drive shaft, FixedUpdate only publishes zero torque and zero load rpm.
                if (dShaft == null)
                {
                    inited = false;
                }

                stiffness = Mathf.Clamp01(stiffness);

                // A locked diff is fully stiff, which also makes the detent 100 in AddForceToAxle.
                if (locked)
                {
                    stiffness = 1f;
                }
            }
            else
            {
                inited = false;
            }

            // Publishes the values even when initialisation failed.
            UpdateFrame(car.newFrame);
        }

        private void FixedUpdate()
        {
            if (!inited)
            {
                torque = 0;
                rpmLoad = 0;
                UpdateFrame(car.newFrame);
                return;
            }

            VFrame frame = car.oldFrame;

            torque = frame.torqueDShaft * ratio;
            // Brake torque is kept positive, whatever its sign on the shaft.
            brakeTorque = Mathf.Abs(frame.brakeTorqueDShaft * ratio);

            if (wheelNum == 0)
            {
                // With no axles connected, a load rpm of torque * 10 is reported instead.
                rpmLoad = torque * 10;
                UpdateFrame(car.newFrame);
                return;
            }

            // Check most powering wheels

            float totalF = 0f;
            float totalR = 0;

            float minRPM = wheelNum > 0 ? 1000000f : 0;
            float maxRPM = 0;

            // The signed rpm of each side is summed for the split. Minimum and maximum use
            // absolute rpm.
            if (axleFR != null)
            {
                totalF += axleFR.RPM;

                if (Mathf.Abs(axleFR.RPM) < minRPM)
                {
                    minRPM = Mathf.Abs(axleFR.RPM);
                }

                if (Mathf.Abs(axleFR.RPM) > maxRPM)
                {
                    maxRPM = Mathf.Abs(axleFR.RPM);
                }
            }

            if (axleFL != null)
            {
                totalF += axleFL.RPM;

                if (Mathf.Abs(axleFL.RPM) < minRPM)
                {
                    minRPM = Mathf.Abs(axleFL.RPM);
                }

                if (Mathf.Abs(axleFL.RPM) > maxRPM)
                {
                    maxRPM = Mathf.Abs(axleFL.RPM);
                }
            }

            if (axleRR != null)
            {
                totalR += axleRR.RPM;

                if (Mathf.Abs(axleRR.RPM) < minRPM)
                {
                    minRPM = Mathf.Abs(axleRR.RPM);
                }

                if (Mathf.Abs(axleRR.RPM) > maxRPM)
                {
                    maxRPM = Mathf.Abs(axleRR.RPM);
                }
            }

            if (axleRL != null)
            {
                totalR += axleRL.RPM;

                if (Mathf.Abs(axleRL.RPM) < minRPM)
                {
                    minRPM = Mathf.Abs(axleRL.RPM);
                }

                if (Mathf.Abs(axleRL.RPM) > maxRPM)
                {
                    maxRPM = Mathf.Abs(axleRL.RPM);
                }
            }

            // With more than two axles, front takes 36% and rear 64% of the torque. Otherwise each
            // driven end gets the full torque, and three axles still use 36/64.
            float frontRatio = wheelNum > 2 ? 0.36f : 1f;
            float rearRatio = wheelNum > 2 ? 0.64f : 1f;

            if (frontDrive)
            {
                AddForceToAxle(true, totalF, frontRatio);
            }

            if (rearDrive)
            {
                AddForceToAxle(false, totalR, rearRatio);
            }

            // For example, axle rpms of 200, 210, 190 and 220 with ratio 3.36 give (190 + 220) / 2
            // * 3.36 = 688.8.
            rpmLoad = (minRPM + maxRPM) / 2f * ratio;

            UpdateFrame(car.newFrame);
        }

        private void UpdateFrame(VFrame frame)
        {
            frame.rpmDBox = rpmLoad;
            frame.torqueDBox = torque;
            frame.brakeTorqueDBox = brakeTorque;

            if (dShaft != null)
            {
                // The same load rpm is written as drive-shaft rpm when a shaft exists.
                frame.rpmDShaft = rpmLoad;
            }
        }

        /// <summary>
        /// axleA is the right axle when present, otherwise the left one alone. axleB is the left
        /// axle, or null when only one side exists.
        /// </summary>
        private void AddForceToAxle(bool isFront, float rpmLoadTotal, float tqRatio)
        {
            HalfAxle axleA = null;
            HalfAxle axleB = null;
            float distFraction;

            // front or rear ?
            if (isFront)
            {
                // check if front wheels selected
                if (axleFR == null && axleFL == null)
                {
                    return;
                }

                // right or left in front?
                if (axleFR == null)
                {
                    // left only
                    axleA = axleFL;
                    axleB = null;
                }
                else
                {
                    // right
                    axleA = axleFR;
                    axleB = axleFL;
                }

                distFraction = gearPosF;
            }
            else
            {
                // check if rear wheels selected
                if (axleRR == null && axleRL == null)
                {
                    return;
                }

                // right or left in rear?
                if (axleRR == null)
                {
                    // left only
                    axleA = axleRL;
                    axleB = null;
                }
                else
                {
                    // right
                    axleA = axleRR;
                    axleB = axleRL;
                }

                distFraction = gearPosR;
            }

            // When the summed rpm is not positive, for example standing still or reversing, the
            // split is treated as even.
            float ratioA = 0.5f;

            // get rpm share of axle A
            if (rpmLoadTotal > 0)
            {
                ratioA = axleA.RPM / rpmLoadTotal;
            }

            // For example, right 120 and left 80 rpm give ratioA 0.6, which a distributionLimit of
            // 0.5 leaves unchanged.
            distFraction = Mathf.Clamp(ratioA, 0.5f - distributionLimit, 0.5f + distributionLimit); ;

            // This end's torque starts as two equal halves.
            float torqueA = torque * tqRatio;
            float driveEngA = torqueA / 2f;
            float driveEngB = driveEngA;

            float torqueBrakeA = Mathf.Abs(brakeTorque * tqRatio);
            float driveBrakeA = torqueBrakeA / 2f;
            float driveBrakeB = driveBrakeA;

            // Stiffness calculation

            float stiffnessMax = 5;

            // For example, stiffness 0.85 gives a detent of 1 + 0.85 * 5 = 5.25, and a locked diff
            // gives 100.
            float detent = locked ? 100f : 1f + stiffness * stiffnessMax;

            float powerDistribution = 1f - stiffness;

            // Mathf.Lerp clamps its factor to 1, so a large detent reaches the target split even
            // for small imbalances. A fraction of exactly 0.5 gives factor 0 and leaves equal
            // halves.
            if (distFraction <= 0.5f)
            {
                float tmpFactorEng = (1f - distFraction * 2f) * detent;
                float tmpFactorBrake = (1f - distFraction * 2f) * detent;

                driveEngA = Mathf.Lerp(driveEngA, torqueA * powerDistribution, tmpFactorEng);
                driveEngB = torqueA - driveEngA;

                driveBrakeA = Mathf.Lerp(driveBrakeA, torqueBrakeA * powerDistribution, tmpFactorBrake);
                driveBrakeB = torqueBrakeA - driveBrakeA;
            }
            else if (distFraction > 0.5f)
            {
                float tmpFactorEng = ((distFraction - 0.5f) * 2f) * detent;
                float tmpFactorBrake = ((distFraction - 0.5f) * 2f) * detent;

                // With fraction 0.6, stiffness 0.85 and torqueA 1000, the factor is 0.2 * 5.25 =
                // 1.05, which clamps to 1. driveEngB becomes 150 and driveEngA becomes 850.
                driveEngB = Mathf.Lerp(driveEngB, torqueA * powerDistribution, tmpFactorEng);
                driveEngA = torqueA - driveEngB;

                driveBrakeB = Mathf.Lerp(driveBrakeB, torqueBrakeA * powerDistribution, tmpFactorBrake);
                driveBrakeA = torqueBrakeA - driveBrakeB;
            }

            if (isFront)
            {
                gearPosF = distFraction;
            }
            else
            {
                gearPosR = distFraction;
            }

            // The values cross over: driveEngA goes to axleB and driveEngB to axleA. In the
            // example above, the faster right axle gets 150 and the left gets 850. A lone axle
            // receives the whole end torque and brake torque.
            if (axleB != null)
            {
                axleB.MotorTorque = driveEngA;
                axleB.BrakeTorque = driveBrakeA;
            }

            if (axleA != null)
            {
                axleA.MotorTorque = axleB != null ? driveEngB : torqueA;
                axleA.BrakeTorque = axleB != null ? driveBrakeB : torqueBrakeA;
            }
        }

        public bool IsConnected(HalfAxle axle)
        {
            // A null axle is never reported as connected.
            return axle != null && (axle == axleFL || axle == axleFR || axle == axleRR || axle == axleRL);
        }

        /// <summary>
        /// The mode comes from the drive flags, not from which axles were found, and is "NA" when
        /// neither flag is set.
        /// </summary>
        public string DriveMode()
        {
            string mode = "NA";

            if (frontDrive && rearDrive)
            {
                mode = "4x4";
            }
            else if (frontDrive)
            {
                mode = "FW";
            }
            else if (rearDrive)
            {
                mode = "RW";
            }

            return mode;
        }

        public override string GetDetailedInfo(string str)
        {
            str = str.Replace("[mass]", string.Format("{0:F0}", mass));

            str = str.Replace("[ratio]", string.Format("{0:F2}", ratio));

            // Stiffness is shown as a whole percentage, for example 0.85 as 85%.
            str = str.Replace("[stiffness]", string.Format("{0:F0}%", stiffness * 100));

            str = str.Replace("[drive]", GetLabelForDetailedInfo(string.Format("drivetype.{0}", DriveMode())));

            str = str.Replace("[locked]", locked ? GetLabelForDetailedInfo("locked.yes") : GetLabelForDetailedInfo("locked.no"));

            return str;
        }
    }
}
