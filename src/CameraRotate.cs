/*
 * Orbits this object around a target while the left mouse button is dragged, with inertia. Mouse
 * movement adds to two angular velocities, and LateUpdate adds them to yaw and pitch, clamps the
 * pitch, and places the object `distance` units behind the target along that rotation. The
 * velocities then decay toward zero each frame, so the orbit coasts to a stop. Start seeds yaw and
 * pitch from the current rotation, so the first frame does not snap.
 */
using UnityEngine;

public class CameraRotate : MonoBehaviour {
	public Transform target;
	public float distance = 4.5f;

	private float rotationYAxis = 0.0f;
	private float rotationXAxis = 0.0f;
	private float velocityX = 0.0f;
	private float velocityY = 0.0f;
	
	public float xSpeed = 20.0f;
	public float ySpeed = 20.0f;
	
	public float yMinLimit = -20f;
	public float yMaxLimit = 80f;

	public float smoothTime = 2f;

	void OnEnable()
	{
		velocityX = 0f;
		velocityY = 0f;
	}

	void Start ()
	{
		var angles = transform.eulerAngles;
		rotationYAxis = angles.y;
		rotationXAxis = angles.x;
	}
	
	void LateUpdate ()
	{
		var dt = Time.deltaTime;

		// Avoid jerking
		if(dt == 0f)
		{dt = 0.02f;}

		// Input is read only when the game manager reports a valid click; velocity gathered
		// earlier still applies below.
		if(JALVIVIK.DirtyRace.GM.Instance.IsValidClick)
		{
			if (Input.GetMouseButton(0))
			{
				velocityX += xSpeed * Input.GetAxis("Mouse X") * dt;
				velocityY += ySpeed * Input.GetAxis("Mouse Y") * dt;
			}

			// Only the horizontal velocity is capped, at ±10 degrees per frame; pitch is limited
			// by the angle clamp instead.
			velocityX = Mathf.Clamp(velocityX, -10f, 10f);
		}

		if (target)
		{
			rotationYAxis += velocityX;
			rotationXAxis -= velocityY;
			rotationXAxis = ClampAngle(rotationXAxis, yMinLimit, yMaxLimit);
			
			Quaternion fromRotation = Quaternion.Euler(rotationXAxis, rotationYAxis, 0);			
			Vector3 negDistance = new Vector3(0.0f, 0.0f, -distance);
			// With an identity rotation and distance 4.5, the position is target + (0, 0, -4.5),
			// directly behind along world Z.
			Vector3 position = fromRotation * negDistance + target.position;
			
			transform.rotation = fromRotation;
			transform.position = position;

			// slow down camera rotation
			velocityX = Mathf.Lerp(velocityX, 0, dt * smoothTime);
			// Each frame keeps (1 - dt*smoothTime) of the velocity; with dt 0.02 and smoothTime 2,
			// 96% remains.
			velocityY = Mathf.Lerp(velocityY, 0, dt * smoothTime);
		}
	}
	
	/// <summary>
	/// Wraps only once, and only when beyond ±360, before clamping; for example 400 becomes 40,
	/// which then lies inside the default -20..80 range.
	/// </summary>
	static float ClampAngle(float angle, float min, float max)
	{
		if (angle < -360F)
			angle += 360F;
		if (angle > 360F)
			angle -= 360F;
		return Mathf.Clamp(angle, min, max);
	}
}
