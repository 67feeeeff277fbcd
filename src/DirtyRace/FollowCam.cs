/*
 * Keeps the camera aimed at the player's car, defaulting the target to that car when none is set.
 * With useTargetPosition it also sits at the target's position plus a fixed offset.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{

	public class FollowCam : MonoBehaviour
	{
		private Transform target;
		public bool useTargetPosition;

		public Vector3 distance = new Vector3(0, 0, 0);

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
				return;
			}

			if (target == null)
			{
				target = GM.Instance.Player.car.gameObject.transform;
			}


			if (useTargetPosition)
			{

				if (target == null)
				{
					return;
				}

				// This uses localPosition, which equals world position only when the target has no
				// parent.
				Vector3 vector3 = new Vector3(target.localPosition.x + distance.x, target.localPosition.y + distance.y,
					target.localPosition.z + distance.z);

				transform.position = vector3;
			}


			transform.LookAt(target);
		}
	}
}
