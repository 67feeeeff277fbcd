/*
 * Turns a normalized steering input into front-wheel steer angles and a matching steering-wheel
 * rotation for a car built from VComp parts. The SteerAngle setter clamps the input to -1..1 and,
 * for player cars, reshapes it through controlCurve before storing it in steerAngle. Each
 * FixedUpdate applies that value to the right and left front hubs found in Init, and copies it
 * into the car's new frame. Init must succeed first, because FixedUpdate does nothing until inited
 * is set.
 */
namespace JALVIVIK.Vehicle
{
	using UnityEngine;

	public class Steering : VComp
	{
		public static bool directSteering = false;

		public float steerMaxAngle = 40;
		public GameObject SteeringColumn;
        public float maxSteeringWheelRotation = 90;
        public float sensitivity = 1;
		public static float globalSensitivity = 0;
		public static float globalGamma;
		public float gravity = 5;
        public float adaptiveSteering = 1;
        public bool enableAckerman = true;
        public float ackerman = 1.6f;
		public float steerAngle;
		public AnimationCurve controlCurve;

        [HideInInspector]
        public float SteerAngle
        {
            get
            {
                return steerAngle;
            }
            set
            {
                // For the player, controlCurve is read at a + 1, so the curve covers 0..2. rt
                // reflects the curve value about a, and globalGamma picks between the two. For
                // example, with a = 0.5 and t = 0.3, rt is 0.7, and a globalGamma of 0.5 gives
                // 0.5.
                float a = Mathf.Clamp(value, -1, 1);
                if (car.AiMode == AIMode.Player)
                {
                    float t = controlCurve.Evaluate(a + 1);
                    float rt = a + (a - t);
                    steerAngle = Mathf.Lerp(t, rt, 1 - globalGamma);
                }
                else
                {
                    steerAngle = a;
                }
            }
        }

		private Hub hubFR ,hubFL;
		private float originalLength;
        private SteeringWheel steeringwheel;
        
		public override void Init()
		{
			base.Init ();

			if (inited) {
                // The hubs are found by their mount names and flagged as steering. Their wheels
                // start at zero so FixedUpdate begins from straight ahead.
                hubFR = (Hub)car.Get ("Hub", "SuspensionMountFR");
				hubFL = (Hub)car.Get ("Hub", "SuspensionMountFL");

				steerAngle = 0;

				if (hubFR) {
					hubFR.isSteering = true;
					if (hubFR.wheel != null)
					{
						hubFR.wheel.steerAngle = steerAngle;						
					}
				}
				if (hubFL) {
					hubFL.isSteering = true;
					if (hubFL.wheel != null)
					{
						hubFL.wheel.steerAngle = steerAngle;
					}
				}

                steeringwheel = (SteeringWheel)car.Get("SteeringWheel", "Root");
				if (SteeringColumn != null && Application.isPlaying)
				{
					Body body = (Body)car.Get ("Body", "Root");
					if (body != null) {
						Transform t = VFactory.FindChild (body.transform, "SteeringWheelMount");
						if (t != null) {
							// The column is stretched along local z until the mesh length equals
							// the distance to the mount. For example, a mesh 0.5 long and a gap of
							// 0.8 give a z scale of 1.6. LookAt then points it at the mount.
							originalLength = SteeringColumn.GetComponent<MeshFilter> ().mesh.bounds.size.z;
							float length = (t.position - SteeringColumn.transform.position).magnitude;
							SteeringColumn.transform.localScale = new Vector3 (SteeringColumn.transform.localScale.x, SteeringColumn.transform.localScale.y, length / originalLength);
							SteeringColumn.transform.LookAt (t.position);
						}
					}
				}

			}
		}

		private void FixedUpdate()
		{
			if (!inited)
				return;
			SteerWheel (hubFR, steerAngle);
			SteerWheel (hubFL, steerAngle);
			UpdateFrame (car.newFrame);
		}

		private void UpdateFrame(VFrame frame)
		{
			frame.steering = SteerAngle;
		}


        private void SteerWheel(Hub hub, float angle)
        {
            // Nothing is done when the wheel already sits at angle × steerMaxAngle, or when no
            // SteeringWheel was found in Init.
            if (hub != null && hub.wheel != null && hub.wheel.steerAngle != angle * steerMaxAngle)
            {
                if (steeringwheel != null)
                {
                    float localSensitivity = car.AiMode != AIMode.Player ? 1 : sensitivity;
                    float BeginLimitingAt = 330 * adaptiveSteering;
                    // At 165 km/h with adaptiveSteering 1 this gives 0.5, so the input is clamped
                    // to ±0.5. From 247.5 km/h upward it stays at 0.25.
                    float LimitDivisor = Mathf.Clamp(1 - car.speed / BeginLimitingAt, 0.25f, 1);//330 km/h start limiting, min value 25%
                    float steering = Mathf.Clamp(angle, -LimitDivisor, LimitDivisor);
                    steering = steering * steerMaxAngle * localSensitivity;
                    if (enableAckerman)
                    {
                        //Ackerman calculation
                        if (angle > 0 && !hub.IsLeft || angle < 0 && hub.IsLeft)
                            steering *= ackerman;
                        if (angle > 0 && hub.IsLeft || angle < 0 && !hub.IsLeft)
                            steering /= ackerman;
                    }

                    if (car.AiMode == AIMode.Player)
                    {
                        // For the player, the wheel eases toward its target with a factor scaled
                        // by frame time and globalSensitivity. When globalSensitivity is zero, the
                        // factor is zero and the wheel keeps its angle.
                        localSensitivity *= Time.deltaTime * 6 * globalSensitivity;
                        if (steering == 0 || (hub.wheel.steerAngle > 0 && hub.wheel.steerAngle >= steering || hub.wheel.steerAngle < 0 && hub.wheel.steerAngle <= steering))
                        {
                            // When centring, or when the wheel is already at or past the target on
                            // the same side, easing is boosted. The boost is up to 4× near the
                            // centre and 1× at full lock.
                            localSensitivity *= Mathf.Lerp(4, 1, Mathf.Abs(angle)) * (1 - globalSensitivity / 8);
                        }
                        steering = Mathf.Lerp(hub.wheel.steerAngle, steering, localSensitivity);
                    }
                    hub.wheel.steerAngle = steering;

                    // The wheel turns from the shaped steerAngle, not from the limited per-wheel
                    // value. For example, steerAngle 0.5 with a 90° maximum gives -45°.
                    steeringwheel.SteeringWheelAngle = -maxSteeringWheelRotation * steerAngle;
                }
            }
        }


		public override string GetDetailedInfo (string str)
		{
			str = str.Replace ("[sensitivity]", string.Format ("{0:F1}", sensitivity));
			str = str.Replace ("[maxangle]", string.Format ("{0:F1}", steerMaxAngle));
			str = str.Replace ("[ackermann]", string.Format ("{0:F2}", ackerman));
            // The integer division rounds down to a multiple of ten, so adaptiveSteering 1 gives
            // 230.
            int limitStart = (int)(231 * adaptiveSteering) / 10 * 10;
            str = str.Replace("[speed]", string.Format("{0:F0}", limitStart));
			
			return str;
		}
	}

}
