/*
 * Views a car from mount points supplied by its body. CameraManager passes a mount group through
 * CameraMounts, which snaps to the child named after the current Direction. Unless fixedMount is
 * set, it also derives follow distance, height and look offset from that mount. Each LateUpdate
 * re-reads the car from CameraManager. While the car is upside down, and for one second after, the
 * camera hovers above it; otherwise it re-snaps to the mount (fixedMount) or smoothly trails the
 * car from the chosen side. Changing Direction reruns the mount lookup.
 */
using UnityEngine;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
	public class CameraControlCar : ACameraControl
	{
		/// <summary>
		/// Member names must match mount child names, because SetCameraPosition compares
		/// Direction.ToString() with child.name.
		/// </summary>
		public enum Dir
		{
			Forward, Backward, Left, Right	
		}

		private Dir direction;

		/// <summary>
		/// Reapplies the mount only on a real change, so assigning the same direction is free.
		/// </summary>
		public Dir Direction { get{ return direction; } set
			{
				if(direction != value)
				{
					direction = value;
					SetCameraPosition();
				}
			}
		}

        /// <summary>
        /// Time until which the overhead view holds; it is refreshed every frame the car is upside
        /// down, so the view lasts one second after it rights itself.
        /// </summary>
        private float upsideTimer = 0;

        public bool fixedMount = false;

		private Transform cameraMounts;
		public Transform CameraMounts
		{
			set
			{
				cameraMounts = value;
				// Assigning Forward triggers a lookup only if the direction was something else, so
				// SetCameraPosition is also called explicitly.
				Direction = Dir.Forward;
				SetCameraPosition();
			}
		}

        public CarLogic car;

        private Transform marker;
		public float horizontalDamping = 0.95f;
		public float verticalDamping = 6f;

        private float height;
        private Vector3 targetVerticalOffset;
        private float followDistance;

		void OnEnable()
		{
			Direction = Dir.Forward;
            upsideTimer = 0;
        }

		void LateUpdate()
		{
            // Overwrites the public car field every frame with CameraManager's current car.
            car = CameraManager.Instance.Car;

		    if (car != null)
		    {                
                // if the car is flipped, position the camera above the car
                if (car.IsUpside)
                {
                    upsideTimer = Time.time + 1f;
                }

                if (upsideTimer > Time.time)
                {
                    // Overhead view: 15 units up and 5 along world right, looking down at the car.
                    transform.position = car.transform.position + Vector3.up * 15f + Vector3.right * 5f;
                    transform.LookAt(car.transform);
                }
                else if(fixedMount)
                {
                    SetCameraPosition();                    
                }
                else
                {
                    SmoothFollow();
                }
            }		    
		}

        private void SetCameraPosition()
        {
            // Without a mount group assigned yet, the camera keeps its current transform.
            if (cameraMounts == null) { return; }

            string dirName = Direction.ToString();
            var cm = CameraManager.Instance;

            // Every child whose name matches is applied in turn, so a later duplicate name wins.
            for (int i = 0; i < cameraMounts.childCount; ++i)
            {
                Transform child = cameraMounts.GetChild(i);

                if (child != null && child.name == dirName)
                {
                    transform.position = child.position;

                    // In a detailed cockpit facing forward, the rotation blends toward the
                    // look-left or look-right transform by |headAngle|*0.75. For example,
                    // headAngle -0.4 turns 30% toward the left transform; Slerp clamps the factor
                    // at 1.
                    if(body != null && body.detailedInterior && cameraMounts.gameObject.name == "Cockpit" && Direction == Dir.Forward)
                    {
                        transform.rotation = Quaternion.Slerp(child.rotation, (cm.headAngle < 0 ? body.lookLeftTransform.rotation : body.lookRightTransform.rotation), Mathf.Abs(cm.headAngle) * 0.75f);
                    }
                    else
                    {
                        transform.rotation = child.rotation;
                    }

                    // Fixed mounts only need the snapped transform; the follow values below serve
                    // SmoothFollow alone.
                    if (fixedMount == true) { continue; }

                    // Reads car's position, so car must be assigned before CameraMounts is set, as
                    // SetCarCameraTransform does.
                    marker = child;

                    // get horizontal distance
                    Vector2 f = new Vector2(car.transform.position.x, car.transform.position.z);
                    Vector2 w = new Vector2(marker.position.x, marker.position.z);
                    // Distance on the x-z plane only, ignoring the height difference.
                    followDistance = Vector2.Distance(f, w);

                    // get the height difference
                    height = marker.localPosition.y;

                    // calculate the vertical offset of the target based on the difference in height and the camera angle
                    targetVerticalOffset = Vector3.up * (height - Mathf.Tan(Mathf.PI * (marker.localEulerAngles.x / 180f)) * followDistance);
                }
            }
        }

        void SmoothFollow()
        {
            target = car.transform;
            if (!target) { return; }

            // Calculate the current rotation angles
            var wantedRotationY = target.eulerAngles.y;
            // Left subtracts 90°, Right adds 90°, Backward adds 180° to the car's yaw; the camera
            // is then placed opposite that yaw, so Backward sits in front of the car.
            switch (Direction)
            {
                case Dir.Left:
                    wantedRotationY -= 90;
                    break;
                case Dir.Right:
                    wantedRotationY += 90;
                    break;
                case Dir.Backward:
                    wantedRotationY += 180;
                    break;
            }

            // The pitch correction is divided by 8 here, so the car's tilt lifts the camera far
            // less than in the avatar camera.
            var height = target.position.y + this.height + Mathf.Tan(Mathf.Deg2Rad * target.transform.localEulerAngles.x) * followDistance / 8;

            var currentRotationY = transform.eulerAngles.y;
            var currentHeight = transform.position.y;

            // Damp the rotation around the y-axis
            currentRotationY = Mathf.LerpAngle(currentRotationY, wantedRotationY, horizontalDamping * (1f - Mathf.Exp(-10 * Time.deltaTime)));

            // Damp the height
            currentHeight = Mathf.Lerp(currentHeight, height, verticalDamping * (1f - Mathf.Exp(-10 * Time.deltaTime)));

            // Convert the angle into a rotation
            var currentRotation = Quaternion.Euler(0, currentRotationY, 0);

            // Set the position of the camera on the x-z plane to:
            // distance meters behind the target
            transform.position = target.position;
            transform.position -= currentRotation * Vector3.forward * followDistance;
            
            transform.rotation = Quaternion.Euler(transform.rotation.x, transform.rotation.y, target.rotation.z);

            var pos = transform.position;
            pos.y = Mathf.Lerp(pos.y, currentHeight, verticalDamping);
            transform.position = pos;

            // Always look at the target
            transform.LookAt(target.position + targetVerticalOffset);
        }

		/// <summary>
		/// Undamped variant placed along the car's own axes. Left uses target.right and subtracts
		/// it, putting the camera on the car's left; Right puts it on the right; Backward puts it
		/// in front.
		/// </summary>
		void SmoothFollow_Static()
		{
		    target = car.transform;


			if (target)
			{
				var height = target.position.y + this.height + Mathf.Tan(Mathf.Deg2Rad * target.transform.localEulerAngles.x) * followDistance;
				var dir = target.forward;
				switch(Direction)
				{
					case Dir.Left:
					dir = target.right;
					break;
				case Dir.Right:
					dir = -target.right;
					break;
				case Dir.Backward:
					dir = -dir;
					break;
				}

				var pos = target.position - dir * followDistance;
				pos.y = height;
				transform.position = pos;

				// Always look at the target
				transform.LookAt(target.position + targetVerticalOffset);
			}	
		}

		/// <summary>
		/// Matching is case-sensitive; any other string leaves Direction unchanged.
		/// </summary>
		public void SetDirection(string dir)
		{
			switch(dir)
			{
				case "Forward": Direction = Dir.Forward; break;
				case "Backward": Direction = Dir.Backward; break;
				case "Left": Direction = Dir.Left; break;
				case "Right": Direction = Dir.Right; break;
                		}
		}
	}
}
