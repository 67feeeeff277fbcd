/*
 * Copies the player car's rotation onto this object every late frame, taking the car as target
 * when none has been set.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{

	public class VRCamera : MonoBehaviour
	{
		private Transform target;

		void Start()
		{
		
		}

		public void SetTarget(Transform target)
		{
			this.target = target;
		}

		void LateUpdate()
		{
			if (target == null)
			{
				target = GM.Instance.Player.car.gameObject.transform;
			}

			transform.rotation = target.rotation;
		}
	}
}
