/*
 * Slowly orbits the camera around a target at a fixed offset while aiming at a point jittered
 * around that target. Init runs on every enable. It picks the race manager's active car or,
 * failing that, a new empty object ahead of the camera, and places the camera height above and
 * distance to the side of it. LateUpdate reapplies the offset, rotates it about the vertical axis
 * and stores it for the next frame.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{

	public class OrbitCam : ACameraControl
	{

		public float distance = 5.0f;
		public float autorotation = 1.0f;
		public float height = 10.0f;
		Vector3 position;


		Vector3 shake;
		int timer = 0;

		public float shakeTimer = 30.0f;
		public float shakeScale = 1.0f;
		public float lerpScale = 1.0f;

		private Vector3 relativeDistance = Vector3.zero;

		private void OnEnable()
		{
			Init();
		}

		private void OnDisable()
		{
			// Clearing the target makes the next enable search for the active car again.
			target = null;
		}

		public void Init()
		{

			if (!target)
			{
				if (RaceManager.Instance.ActiveCar != null)
				{
					target = RaceManager.Instance.ActiveCar.transform;
				}
			}

			if (!target)
			{
				GameObject camTarget = new GameObject("Cam Target");
				camTarget.transform.position = transform.position + transform.forward * distance;
				target = camTarget.transform;
			}

			Vector3 position = target.position;
			position.y += height;
			position.x += distance;
			transform.position = position;

			transform.LookAt(target);

			// A random point inside the unit sphere, redrawn every shakeTimer frames in
			// LateUpdate.
			shake = Random.insideUnitSphere;
			timer = 0;

			relativeDistance = transform.position - target.position;
		}

		void LateUpdate()
		{

			// The timer counts frames, not seconds, so with shakeTimer 30 the shake point changes
			// every 30 frames.
			if (timer >= shakeTimer)
			{
				timer = 0;
				shake = Random.insideUnitSphere;
			}

			timer++;

			transform.position = target.position + relativeDistance;

			// The autorotation value is in degrees per second.
			transform.RotateAround(target.position, Vector3.up, autorotation * Time.deltaTime);

			// Only a deltaTime-sized fraction of the way to the shaken point is used. With
			// lerpScale 1 at 60 fps, the look point moves about 1/60 of the shake offset.
			Vector3 sh = Vector3.Slerp(target.position, target.position + shake * shakeScale, lerpScale * Time.deltaTime);

			transform.LookAt(sh);

			relativeDistance = transform.position - target.position;

		}
	}
}
