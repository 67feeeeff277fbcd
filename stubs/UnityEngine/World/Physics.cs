// Stand-in for the Unity engine's physics: rigid bodies, colliders, wheel colliders and what collisions
// and raycasts report. There is no physics solver: bodies and wheels hold the values set on them,
// forces move nothing, a raycast finds nothing and a wheel touches no ground. A Collision can be
// built (and sent with SendMessage) to stand for a contact the solver would report.
namespace UnityEngine
{
	public enum RigidbodyInterpolation
	{
		None = 0,
		Interpolate = 1
	}

	public enum CollisionDetectionMode
	{
		Discrete = 0
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity;
		public Vector3 angularVelocity;
		public float mass = 1f;
		public float drag;
		public float angularDrag = 0.05f;
		public bool useGravity = true;
		public bool isKinematic;
		public Vector3 centerOfMass;
		public RigidbodyInterpolation interpolation = RigidbodyInterpolation.None;
		public CollisionDetectionMode collisionDetectionMode = CollisionDetectionMode.Discrete;

		public void AddForceAtPosition(Vector3 force, Vector3 position)
		{
		}
	}

	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;
	}

	public class BoxCollider : Collider
	{
	}

	public class CapsuleCollider : Collider
	{
	}

	public class MeshCollider : Collider
	{
	}

	public struct JointSpring
	{
		public float spring;
		public float damper;
		public float targetPosition;
	}

	public struct WheelFrictionCurve
	{
		public float extremumSlip;
		public float extremumValue;
		public float asymptoteSlip;
		public float asymptoteValue;
		public float stiffness;
	}

	public struct WheelHit
	{
		public Vector3 point;
		public float force;
		public float forwardSlip;
		public float sidewaysSlip;
	}

	/// <summary>A wheel holds its settings and torques; with no solver it never touches ground and
	/// hangs at the full extension of its suspension, and rpm keeps the last value given to it.</summary>
	public class WheelCollider : Collider
	{
		public float radius = 0.5f;
		public float mass = 20f;
		public float wheelDampingRate = 0.25f;
		public float suspensionDistance = 0.3f;
		public float forceAppPointDistance;
		public Vector3 center;
		public JointSpring suspensionSpring = new JointSpring { spring = 35000f, damper = 4500f, targetPosition = 0.5f };
		public WheelFrictionCurve forwardFriction = new WheelFrictionCurve { extremumSlip = 0.4f, extremumValue = 1f, asymptoteSlip = 0.8f, asymptoteValue = 0.5f, stiffness = 1f };
		public WheelFrictionCurve sidewaysFriction = new WheelFrictionCurve { extremumSlip = 0.2f, extremumValue = 1f, asymptoteSlip = 0.5f, asymptoteValue = 0.75f, stiffness = 1f };
		public float motorTorque;
		public float brakeTorque;
		public float steerAngle;

		public float rpm { get; set; }

		public void ConfigureVehicleSubsteps(float speedThreshold, int stepsBelowThreshold, int stepsAboveThreshold)
		{
		}

		public bool GetGroundHit(out WheelHit hit)
		{
			hit = default(WheelHit);
			return false;
		}

		public void GetWorldPose(out Vector3 pos, out Quaternion quat)
		{
			pos = transform.TransformPoint(center) - transform.up * suspensionDistance;
			quat = transform.rotation * Quaternion.Euler(0f, steerAngle, 0f);
		}
	}

	public struct ContactPoint
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public Collider thisCollider { get; set; }
		public Collider otherCollider { get; set; }
	}

	public class Collision
	{
		public Collider collider { get; set; }
		public ContactPoint[] contacts { get; set; } = new ContactPoint[0];
		public Vector3 impulse { get; set; }
		public Vector3 relativeVelocity { get; set; }

		public GameObject gameObject
		{
			get { return collider == null ? null : collider.gameObject; }
		}
	}

	public struct RaycastHit
	{
		public Vector3 point;
		public Collider collider;
	}

	public static class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = default(RaycastHit);
			return false;
		}
	}
}
