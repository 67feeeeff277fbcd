/*
 * A free-flying camera steered by player 0's Rewired axes for forward, sideways and vertical
 * movement, with mouse-drag look while the left button is held. InitTarget places it 5 units ahead
 * of and 2 above the target, facing it, and seeds the look angles from that pose so the first drag
 * starts without a jump.
 */
using Rewired;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{

	public class FreeCam : ACameraControl
	{
		private float xDeg = 0.0f;
		private float yDeg = 0.0f;

		[SerializeField]
		private float step = 0.5f;
		private float acceleration;
		private float sidemove;
		private float height;

		public float xSpeed = 200.0f;
		public float ySpeed = 200.0f;

		protected override void InitTarget()
		{
			playerInput = ReInput.players.GetPlayer(0);

			if (target != null)
			{
				transform.position = target.position + target.forward * 5.0f + Vector3.up * 2.0f;
				transform.LookAt(target);
				xDeg = transform.localRotation.eulerAngles.y;
				yDeg = transform.localRotation.eulerAngles.x;
			}
		}
		void LateUpdate()
		{
			acceleration = playerInput.GetAxis("FreecamAcceleration");
			sidemove = playerInput.GetAxis("FreecamSidemove");
			height = playerInput.GetAxis("FreecamHeight");

			if (Input.GetMouseButton(0))
			{
				// With the default speed of 200, each unit of mouse axis turns the view by 1
				// degree (200 × 0.005).
				xDeg += Input.GetAxis("Mouse X") * xSpeed * 0.005f;
				yDeg -= Input.GetAxis("Mouse Y") * ySpeed * 0.005f;

				transform.localRotation = Quaternion.Euler(yDeg, xDeg, 0);
			}

			// Moves in local space per frame, not scaled by deltaTime. With step 0.5, a full axis
			// moves 0.5 units each frame.
			transform.Translate(Vector3.forward * acceleration * step);
			transform.Translate(Vector3.up * height * step);
			// The right vector is negated, so a positive sidemove axis moves the camera left.
			transform.Translate(-Vector3.right * sidemove * step);
		}

		/// <summary>
		/// Wraps the angle by at most one turn before clamping, so -400 becomes -40 and is then
		/// clamped to min and max.
		/// </summary>
		private static float ClampAngle(float angle, float min, float max)
		{
			if (angle < -360f)
			{
				angle += 360f;
			}
			if (angle > 360f)
			{
				angle -= 360f;
			}
			return Mathf.Clamp(angle, min, max);
		}
	}

}
