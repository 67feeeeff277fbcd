/*
 * Places the camera behind the player's car every late frame, easing its yaw and height toward the
 * car's, then copies the car's full rotation. The target is taken from the game manager's player
 * car whenever it is unset, and it is cleared when there is no car.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{

	public class CockpitCam : MonoBehaviour
	{
		private Transform target;
		public float distance = 10.0f;
		public float height = 5.0f;
		public float heightDamping = 2.0f;
		public float rotationDamping = 3.0f;
		public float lookAhead = 100.0f;

		void Start()
		{

		}

		public void SetTarget(Transform target)
		{
			this.target = target;
		}

		void LateUpdate()
		{
			if (GM.Instance.Player.car == null)
			{
				// Clearing the target lets the camera pick up a new car once one exists.
				target = null;
				return;
			}


			if (target == null)
			{
				target = GM.Instance.Player.car.gameObject.transform;
			}


			if (target == null)
			{
				return;
			}

			float wantedRotationAngle = target.eulerAngles.y;
			float wantedHeight = target.position.y + height;

			float currentRotationAngle = transform.eulerAngles.y;
			float currentHeight = transform.position.y;

			// Damping times deltaTime is the fraction moved per frame. At 3 and 60 fps, the yaw
			// closes about 5% of the gap each frame.
			currentRotationAngle = Mathf.LerpAngle(currentRotationAngle, wantedRotationAngle, rotationDamping * Time.deltaTime);

			currentHeight = Mathf.Lerp(currentHeight, wantedHeight, heightDamping * Time.deltaTime);

			Quaternion currentRotation = Quaternion.Euler(0, currentRotationAngle, 0);
			Vector3 pos = target.position;
			// Pushes the camera distance units backward along the eased yaw.
			pos -= currentRotation * Vector3.forward * distance;
			pos.y = currentHeight;

			transform.position = pos;
			Vector3 direction = target.position + currentRotation * Vector3.forward * lookAhead;
			direction.y = currentHeight;

			transform.rotation = target.rotation;
		}
	}
}
