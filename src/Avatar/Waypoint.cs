/*
 * Speed and arrival distance that Patrol uses for this waypoint instead of its own defaults.
 */
using UnityEngine;

namespace JALVIVIK.Avatar
{
	public class Waypoint : MonoBehaviour
	{
		public float speed;
		public float distance;

		private void OnDrawGizmos() 
		{
			Gizmos.DrawIcon(transform.position, "JALVIVIK/cp-logo.png", true);
		}
	}
}
