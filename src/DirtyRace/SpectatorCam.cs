/*
 * Drifts the camera at a constant velocity per second and, when followCar is set, keeps it pointed
 * at the target.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{

	public class SpectatorCam : ACameraControl
	{
		public bool followCar;
		public Vector3 movement;

		private void LateUpdate()
		{
			if (followCar)
			{
				transform.LookAt(target);
			}

			transform.position += movement * Time.deltaTime;
		}
	}

}
