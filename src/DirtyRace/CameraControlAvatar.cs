/*
 * Third-person follow camera for the player's avatar. On enable it takes the avatar as its target
 * and snaps straight into place. Each LateUpdate after that eases its yaw toward the avatar's yaw
 * and sits followDistance behind along that yaw. Its height accounts for the avatar's pitch and is
 * kept above the terrain, and it looks at the target plus targetVerticalOffset.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
	public class CameraControlAvatar : ACameraControl
	{
		private Transform marker;
		public float height;
		public Vector3 targetVerticalOffset;
		public float followDistance;
		public float dampingHorizontal = 6;

		void OnEnable()
		{
			if(GM.Instance.Player.Avatar != null)
			{
				Target = GM.Instance.Player.Avatar.transform;
				SmoothFollow(true);
			}
        }

		void LateUpdate()
		{
			if(target)
			{
				SmoothFollow();
			}
		}

        void SmoothFollow(bool init = false)
		{
			var wantedRotationY = target.eulerAngles.y;
			// Raises the camera as the avatar pitches; a 10° pitch with followDistance 5 adds
			// tan(10°)*5 ≈ 0.88. Euler angles near 360 give negative tangents, which lower it.
			var wantedHeight = target.position.y + height + Mathf.Tan(Mathf.Deg2Rad * target.transform.localEulerAngles.x) * followDistance;
			var currentRotationY = transform.eulerAngles.y;
			var rotationY = Quaternion.Euler(0, currentRotationY, 0);
			if(init)
			{
				rotationY = Quaternion.Euler(0, wantedRotationY, 0);
			}
			else
			{
				// Lerp factor is deltaTime*dampingHorizontal; at 60 fps with damping 6, yaw moves
				// about 10% of the remaining gap per frame.
				rotationY = Quaternion.Lerp(rotationY, Quaternion.Euler(0, wantedRotationY, 0), Time.deltaTime * dampingHorizontal);
			}

			Vector3 pos = target.position;
			// Rotating forward by the yaw and subtracting places the camera behind the target on
			// the horizontal plane.
			pos -= rotationY * Vector3.forward * followDistance;

			// If the ground under the camera comes within 0.4 of the wanted height, the camera is
			// lifted to 0.4 above the terrain.
			if(TerrainTools.GetGroundHeight(pos) > wantedHeight - 0.4f)
			{		
				wantedHeight = TerrainTools.GetGroundHeight(pos) + 0.4f;
			}

			pos.y = wantedHeight;

			transform.position = pos;

			transform.LookAt(target.position + targetVerticalOffset);
		}
    }
}
