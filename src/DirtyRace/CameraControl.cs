/*
 * Optional automatic camera behaviour: it spins the transform at fixed degrees per second on each
 * axis. If auto-advance is on, it asks CameraManager for the next camera once autoAdvanceInterval
 * seconds have passed since its timer started.
 */
using UnityEngine;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
	public class CameraControl : ACameraControl
	{
		[SerializeField]
		private bool autoRotation;
		[SerializeField]
		private float autoRotateX;
		[SerializeField]
		private float autoRotateY;
		[SerializeField]
		private float autoRotateZ;

		[SerializeField]
		private bool autoAdvance;
		[SerializeField]
		private float autoAdvanceInterval;
		/// <summary>
		/// -1 means the timer is not running; LateUpdate restarts it on the frame after each
		/// advance.
		/// </summary>
		private float timerStart = -1;

		void LateUpdate()
		{
			if(timerStart == -1) {timerStart = Time.time;}

			if(autoRotation)
			{
				transform.rotation = Quaternion.Euler(
					transform.eulerAngles.x + autoRotateX * Time.deltaTime,
					transform.eulerAngles.y + autoRotateY * Time.deltaTime,
					transform.eulerAngles.z + autoRotateZ * Time.deltaTime);
			}

			if(autoAdvance && Time.time - autoAdvanceInterval > timerStart)
			{
				timerStart = -1;
				// With force false, NextCamera's forward scan returns without switching while in
				// Drive mode.
				CameraManager.Instance.NextCamera(false);
			}
		}
	}
}
