/*
 * Trails the player's car from behind. It eases only the camera's yaw toward the car's heading,
 * places the camera height above the car, and aims it at a point lookAhead units ahead along that
 * yaw. The target comes from the game manager's player car and is cleared when none exists.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{

	public class SmoothFollowCam : MonoBehaviour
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
			float currentHeight = transform.position.y + height;

			// With rotationDamping 3 at 60 fps, the yaw moves 5% of the remaining angle per frame.
			// LerpAngle takes the shorter way round, so going from 350 to 10 degrees passes
			// through 0.
			currentRotationAngle = Mathf.LerpAngle(
				currentRotationAngle, wantedRotationAngle, rotationDamping * Time.deltaTime);

			currentHeight = Mathf.Lerp(currentHeight, wantedHeight, heightDamping * Time.deltaTime);

			Quaternion currentRotation = Quaternion.Euler(0, currentRotationAngle, 0);

			Vector3 pos = target.position;
			pos -= currentRotation * Vector3.forward * distance;
			pos.y += height;
			transform.position = pos;
			// Aiming at a point far ahead along the eased yaw keeps the view close to level
			// instead of pointing down at the car.
			Vector3 direction = target.position + currentRotation * Vector3.forward * lookAhead;
			transform.LookAt(direction);
		}
	}
}
