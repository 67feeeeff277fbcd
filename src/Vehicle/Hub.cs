/*
 * Bridges a Unity WheelCollider and the car model for one wheel corner. Init finds the Frame
 * above, and the Brake and Tire below, then the Suspension above and its wheel collider; it
 * mirrors a left-hand model and disables the hub without a frame, suspension or wheel. Each
 * FixedUpdate rebuilds the collider's motor and brake torque from zero. It adds drive with
 * traction control, wear drag, shared brakes, brake lock, burnout release and an AI brake release.
 * It then tracks rpm, wears the hub, steers, spins the wheel mount and writes corner values into
 * car.newFrame. HalfAxle sets IsMotorized and the requested torques.
 */
using UnityEngine;

namespace JALVIVIK.Vehicle
{
	public class Hub : VComp
	{
        public GameObject WheelMount;
        public GameObject  model3D;

        [HideInInspector]
        public Frame frame;

        [HideInInspector]
        public Suspension suspension;

        [HideInInspector]
        public bool isSteering;

        /// <summary>
        /// Cleared on every Init; only a motorized hub passes MotorTorque and BrakeTorque to the
        /// collider.
        /// </summary>
        private bool isMotorized = false;

        /// <summary>
        /// Requested torques; they reach the collider only during FixedUpdate, not when set.
        /// </summary>
        private float brakeTorque = 0;

        private float motorTorque = 0;

        [HideInInspector]
        public WheelCollider wheel = null;

        [HideInInspector]
        public Brake brake;

        /// <summary>
        /// Ranges from 1 to 2; a higher value lowers the slip limit used by traction control.
        /// </summary>
        private float tcs;

        private Tire tire;

        [HideInInspector]
        public float rpmLoad = 0;

        private float rotDirection;

        private float maxRPMValue = 20000;

        public Vector3 mirroringScale = Vector3.one;

        public float radius = 0.75F;
        public float wheelDampingRate = 1;

        public bool IsMotorized
        {
            get { return isMotorized; }
            set { isMotorized = value; }
        }
        /// <summary>
        /// Without a suspension, both IsFront and IsLeft report true.
        /// </summary>
        public bool IsFront
        {
            get
            {
                if (suspension != null)
                    return suspension.isFront;
                return true;
            }
        }
        public bool IsLeft
        {
            get
            {
                if (suspension != null)
                    return suspension.isLeft;
                return true;
            }
        }

        public float BrakeTorque
        {
            get { return brakeTorque; }
            set { brakeTorque = value; }
        }

        public float MotorTorque
        {
            get { return motorTorque; }
            set { motorTorque = value; }
        }

        public float RPM
        {
            get { return rpmLoad; }
        }

        public bool Grounded
        {
            get 
            { 
                if (suspension != null)
                    return suspension.IsGrounded;
                return false;
            }
        }

        public float WheelDampingRate
        {
            get { return wheelDampingRate; }
            // Pushed to the collider at once, but FixedUpdate multiplies it by the tire's damping
            // ratio when a tire exists.
            set
            {
                wheelDampingRate = value;
                if (wheel != null)
                    wheel.wheelDampingRate = wheelDampingRate;
            }
        }

        void Awake()
        {

        }


		public override void Init()
		{
			base.Init();
            if (!inited)
                return;

            rpmLoad = 0;
            isMotorized = false;
        
            frame = (Frame)VFactory.FindComponentUp("Frame", transform);
            if (frame == null)
            {
                inited = false;
                return;
            }


            brake = (Brake)VFactory.FindComponent("Brake", transform);

            tire = (Tire)VFactory.FindComponent("Tire", transform);

            suspension = (Suspension)VFactory.FindComponentUp("Suspension", transform);

            if (suspension != null)
            {
                if (suspension.transform.parent != null)
                    mountRoot = suspension.transform.parent.name;

                wheel = suspension.wheel;
                if (wheel != null)
                {
                    wheel.brakeTorque = 0;
                    wheel.motorTorque = 0;
                    wheel.steerAngle = 0;
                    // Only grows the collider up to radius; a larger collider is left as it is.
                    if (wheel.radius< radius)
                        wheel.radius += radius - wheel.radius;
                    wheel.wheelDampingRate = wheelDampingRate;
                }
            }

            Transform model = VFactory.FindChild(transform, "3D");

            if (model != null)
            {
                // Left-hand hubs get mirroringScale on the 3D model.
                model.localScale = IsLeft ? mirroringScale : Vector3.one;
            }

            if (suspension == null || wheel == null)
            {
                inited = false;
                return;
            }

            tcs = 1 + Mathf.Clamp01(VFactory.tractionControl);

            UpdateFrame(car.newFrame);
		}
		
		private void FixedUpdate()
		{
            if (!inited)
                return;

			float factor = Time.fixedDeltaTime * 60F;

            // Zeroed each step so every rule below adds to a fresh total.
            wheel.brakeTorque = 0;
            wheel.motorTorque = 0;

            // Drive
            if (isMotorized)
            {
                // In-Air
                if(!suspension.IsGrounded)
                {
                    // When airborne, 10% of the drive torque and a fixed brake of 100 are applied.
                    wheel.motorTorque = motorTorque*0.1F;
                    wheel.brakeTorque = 100;
                }
                else
                {

                    float slipThreshold = 1;
                    // Limit is 0.3/tcs, e.g. 0.2 at tcs 1.5; a slip of 0.5 then cuts the torque to
                    // half, and a slip of 1 or more cuts it to zero.
                    float limit = 0.3F/tcs;
                    // Traction Control
                    float value = Mathf.Clamp01(Mathf.Abs(suspension.Hit.forwardSlip)/slipThreshold);
                    wheel.motorTorque = value > limit ? motorTorque*(1-value) : motorTorque;

                    // BrakeTorque set by HalfAxle only reaches the collider when the hub is
                    // motorized and grounded.
                    wheel.brakeTorque = brakeTorque;
                }
            }

            if (Modifier < 0.8F && wheel.rpm > 1)
            {
                // Wear drag, e.g. modifier 0.5 adds 50 times factor while the wheel turns forward.
                wheel.brakeTorque += 100f * (1 - Modifier) * factor;
            }

            if (brake != null)
            {
                // Regular brakes
                if (brake.brakeTorque > 0)
                {
                    float shareableBrake = brake.brakeTorque;
                    float forwardSlip = suspension.travelAxisRatio/2;
                    if (forwardSlip > 0 && IsFront)
                    {
                        float factorBrakeForce = 2;
                        // Front brakes scale from half to double as forwardSlip goes from 0 to 1;
                        // at 0.5 this gives 1.25 times the brake.
                        shareableBrake = Mathf.Lerp(shareableBrake/factorBrakeForce, shareableBrake*factorBrakeForce, forwardSlip);
                    }
                    wheel.brakeTorque += shareableBrake;
                }
                else if (wheel.motorTorque == 0 && wheel.rpm == 0)
                {
                    // With no brake, no torque and a stopped wheel, a motor torque of 1 and zero
                    // brake are applied.
                    wheel.motorTorque = 1;
                    wheel.brakeTorque = 0;
                }


            }

            if (car.brakeLock)
            {
                wheel.brakeTorque += 10000;
            }

            if (isMotorized)
            {
                // Below speed 10 with the brake held and drive torque above 20 either way, all
                // brake torque is dropped, including brake lock, and car.burnout is set.
                if (car.speed < 10 && brake != null && brake.brakeTorque > 0 && (motorTorque > 20 || motorTorque < -20))
                {
                    wheel.brakeTorque = 0;
                    car.burnout = true;
                }
                else if (car.burnout)
                    car.burnout = false;
            }

            float clampedRpm = Mathf.Clamp(wheel.rpm, -maxRPMValue, maxRPMValue);

            if (clampedRpm > 10 && brakeTorque > 0)
			{
                // Lerp clamps t at 1, so when factor is 1 or more rpmLoad simply equals
                // clampedRpm.
                rpmLoad = Mathf.Lerp(rpmLoad, clampedRpm, factor);
			}
			else
			{
				rpmLoad = clampedRpm;
			}
			
			// Every 500th step, wear grows with |rpmLoad| and both damage factors.
			if (tick++ % 500 == 0 && modifier > 0 && rpmLoad != 0)
			{
					modifier -= (0.00001f * Mathf.Abs(rpmLoad)) * 0.0002f * (damageFactor) * VFactory.damageFactor * factor;
			}
			
            if (car.AiMode != AIMode.Player && car.speed > 20 && wheel.rpm == 0)
            {
                // For AI cars moving above 20 with a stopped wheel, the brake is eased toward
                // zero, reaching it when factor*2 is 1 or more.
                wheel.brakeTorque = Mathf.Lerp(wheel.brakeTorque, 0, factor * 2);
            }

			// Steering
			if(isSteering)
			{
                        Quaternion rotation = Quaternion.identity;
                        // The hub turns by the collider's steer angle, corrected by its own z
                        // angle.
                        rotation.eulerAngles = new Vector3(transform.localRotation.eulerAngles.x, wheel.steerAngle - transform.localRotation.eulerAngles.z, transform.localRotation.eulerAngles.z);
                        transform.localRotation = rotation;
			}

            // Degrees per frame are rpm/60*360*deltaTime, e.g. 60 rpm at 0.02 s gives 7.2; left
            // wheels spin the opposite way.
            float frac = (float)wheel.rpm/60 *360*Time.deltaTime * (IsLeft ? -1 : 1);
            WheelMount.transform.Rotate(frac, 0, 0);

            if (tire != null)
            {
                wheel.wheelDampingRate = wheelDampingRate * tire.dampingRatio;
            }

            UpdateFrame(car.newFrame);
		}

        private void UpdateFrame(VFrame frame)
        {
            // Each corner writes to its own set of frame fields, chosen by IsFront and IsLeft.
            if (IsFront && IsLeft)
            {
                frame.rpmHubFL = wheel.rpm;
                frame.torqueHubFL = wheel.motorTorque;
                frame.brakeTorqueHubFL = brakeTorque;
                frame.brakeHubFL = wheel.brakeTorque;
            }
            else if (IsFront && !IsLeft)
            {
                frame.rpmHubFR = wheel.rpm;
                frame.torqueHubFR = wheel.motorTorque;
                frame.brakeTorqueHubFR = brakeTorque;
                frame.brakeHubFR = wheel.brakeTorque;
            }
            else if (!IsFront && IsLeft)
            {
                frame.rpmHubRL = wheel.rpm;
                frame.torqueHubRL = wheel.motorTorque;
                frame.brakeTorqueHubRL = brakeTorque;
                frame.brakeHubRL = wheel.brakeTorque;
            }
            else if (!IsFront && !IsLeft)
            {
                frame.rpmHubRR = wheel.rpm;
                frame.torqueHubRR = wheel.motorTorque;
                frame.brakeTorqueHubRR = brakeTorque;
                frame.brakeHubRR = wheel.brakeTorque;
            }
    
        }

        private void OnDrawGizmos()
        {
            if (!(car != null && car.visualizeAckermann))
                return;

            Gizmos.color = Color.yellow;
            Gizmos.DrawLine(transform.position, transform.position + Quaternion.Euler(transform.eulerAngles.x, transform.eulerAngles.y, transform.eulerAngles.z) * (IsLeft ? Vector3.left : Vector3.right) * 10F);
        }
		
		public override void SetProp (VProp newProp)
		{
            try
            {
                // Any exception from the base SetProp is swallowed, leaving whatever properties
                // were set before it was thrown.
                base.SetProp(newProp);
            }
            catch
            {
            }
		}
		
		public override VProp GetProp ()
		{
			VProp prop = base.GetProp ();
			return prop;
		}
		
		public override string GetDetailedInfo(string str)
		{
			str = str.Replace("[mass]", string.Format("{0:F1}",mass));
			// The diameter shown is radius times 2000, e.g. 0.75 gives 1500.
			str = str.Replace("[diameter]", string.Format("{0:F1}",radius*2000));
			return str;
		}

        public string GetPositionName()
        {
            string position = IsFront ? "F" : "R";
            position += IsLeft ? "L" : "R";
            return position;

        }
	}
}
