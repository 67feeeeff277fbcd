/*
 * A track waypoint that carries AI driving hints: speed, brake, look-ahead, curve side, an
 * overtaking ban and track position.
 */
using UnityEngine;

namespace JALVIVIK.Vehicle
{
	public class AIWaypoint : MonoBehaviour
	{
		public float speed = -1f;
		public float brake;
		public float lookAhead = -1f;
		public bool rightCurve;
		public bool leftCurve;
		public bool noOvertake;
		[HideInInspector]
		public int index;

		[HideInInspector]
		public AIWaypoint nextBrakepoint;
		public float positionOnTrack;
	}
}
