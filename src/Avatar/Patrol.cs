/*
 * Steers an NPC avatar along waypoints by driving its enabled LocoAnimator directly in each
 * Update. Distance to the current target is measured on the ground plane, and reaching the target
 * advances it according to the patrol mode. The signed yaw to the target picks a turn value and a
 * speed. Waypoint components on individual waypoints override the default speed and arrival
 * distance.
 */
using UnityEngine;
using System;

namespace JALVIVIK.Avatar
{
	public class Patrol : MonoBehaviour
	{
		public Transform[] waypoints;
		public float speed = 0.5f;
		public float distance = 1f;
		public PatrolMode mode = PatrolMode.LOOP;

		public enum PatrolMode
		{
			ONE_WAY = 0,
			TWO_WAY = 1,
			LOOP = 2,
		};

		/// <summary>
		/// Step of +1 or -1, used only by TWO_WAY to walk the list back and forth.
		/// </summary>
		private int dir = 1;
		private LocoAvatar npc;
		private int target;
		private Animation.LocoAnimator locoAnimator;

		public void ResetAnimator()
		{
			Component[] tmpAnim;
			tmpAnim = gameObject.GetComponents<Animation.LocoAnimator>();

			foreach(Animation.LocoAnimator anim in tmpAnim)
			{
				// If several are enabled, the last one wins; its sensitivities are overwritten for
				// NPC use.
				if(anim.enabled)
				{
					locoAnimator = anim;
					locoAnimator.BindAnimator(anim.animator);
					locoAnimator.smoothData = true;
					locoAnimator.speedSensitivity = 0.05f;
					locoAnimator.directionSensitivity = 0.1f;
					locoAnimator.strafeSensitivity = 0.05f;
					locoAnimator.directionDump = 0.01f;
				}
			}
		}

		void Start()
		{
			npc = GetComponent<LocoAvatar>();

			if(npc == null)
			{
				throw new ArgumentNullException("Missing NPC in " + this.name + ", the AI gameObject needs to have NPC component!");
			}

			ResetAnimator();
		}

		void OnEnable(){
			ResetAnimator();
		}

		void Update()
		{
			if(locoAnimator == null)
			{
				ResetAnimator();
			}

			if(npc.aiType != CPAvatar.AIType.NPC || locoAnimator == null)
			{
				return;
			}

			// Heights are dropped, so arrival depends only on horizontal distance.
			Vector3 targetPos = new Vector3(waypoints[target].transform.position.x, 0, waypoints[target].transform.position.z);
			Vector3 avatarPos = new Vector3(npc.character.transform.position.x, 0, npc.character.transform.position.z);
			float _distance = Vector3.Distance(targetPos, avatarPos);
			Waypoint waypoints2 = waypoints[target].GetComponent<Waypoint>();
			float tmpDistance = waypoints2 != null ? waypoints2.distance : this.distance;
			float tmpSpeed = waypoints2 != null ? waypoints2.speed : this.speed;

			if(_distance < tmpDistance)
			{
				if(mode == PatrolMode.ONE_WAY && target == waypoints.Length - 1)
				{
					locoAnimator.Speed = 0f;
					locoAnimator.Stop = true;

					return;
				}

				NextTarget();
			}

			Vector3 _direction = waypoints[target].transform.position - npc.character.transform.position;
			Quaternion _forward = Quaternion.LookRotation(_direction);
			float _angle = GetSignedAngle(npc.character.transform.rotation, _forward);
			// This local turn value is separate from the dir field used by NextTarget.
			float dir = 0f;

			if(_angle > 7f && _angle < 30f)
			{
				dir = 0.1f;
			}
			else if(_angle >= 30f && _angle <= 180f)
			{
				dir = 0.7f;
			}
			else if(_angle < -7f && _angle >= -30f)
			{
				dir = -0.1f;
			}
			else if(_angle < -30f && _angle >= -180f)
			{
				dir = -0.7f;
			}
			else
			{
				dir = 0f;
			}

			// Example: at 150 degrees the NPC stops and Stop zeroes direction, so the lerp below
			// asks for 0.2 and the Direction setter's 0.1 step gives 0.1 on every frame.
			if(_angle > 120f || _angle < -120f)
			{
				locoAnimator.Speed = 0f;
				locoAnimator.Stop = true;

				if(_angle < -120f)
				{
					dir = -1;
				}
				else
				{
					dir = 1;
				}
			}
			else if(_angle > 80f || _angle < -80f)
			{
				// Between 80 and 120 degrees it walks at half speed while turning.
				locoAnimator.Speed = tmpSpeed / 2;
				locoAnimator.Stop = false;
			}
			else
			{
				locoAnimator.Stop = false;
				locoAnimator.Speed = tmpSpeed;
			}

			locoAnimator.Direction = Mathf.Lerp(locoAnimator.Direction, dir, 0.2f);
		}

		void NextTarget()
		{
			// With fewer than two waypoints the target stays put.
			if(waypoints.Length < 2)
			{
				return;
			}

			if(mode == PatrolMode.LOOP)
			{
				target++;

				if(target == waypoints.Length)
				{
					target = 0;
				}
			}
			else if(mode == PatrolMode.TWO_WAY)
			{
				// Example with three waypoints: 0, 1, 2, then 3 bounces to 1 going back, then 0,
				// then -1 bounces to 1 going forward.
				target += dir;

				if(target == waypoints.Length)
				{
					target = waypoints.Length - 2;
					dir = -1;
				}

				if(target == -1)
				{
					target = 1;
					dir = 1;
				}
			}

			if(mode == PatrolMode.ONE_WAY)
			{
				if(target < waypoints.Length - 1)
				{
					target++;
				}
			}
		}

		float GetSignedAngle(Quaternion q1, Quaternion q2)
		{
			Vector3 v1 = q1 * Vector3.forward;
			Vector3 v2 = q2 * Vector3.forward;

			// Yaw of each forward vector about the vertical axis; DeltaAngle gives the shortest
			// signed difference, from -180 to 180, positive for a turn to the right.
			float angle1 = Mathf.Atan2(v1.x, v1.z) * Mathf.Rad2Deg;
			float angle2 = Mathf.Atan2(v2.x, v2.z) * Mathf.Rad2Deg;
			float finalAngle = Mathf.DeltaAngle(angle1, angle2);

			return finalAngle;
		}
	}
}
