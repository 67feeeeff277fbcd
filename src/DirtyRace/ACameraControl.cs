/*
 * Base for camera controllers: holds a static input player, a body, and a target whose setter runs
 * the overridable InitTarget hook.
 */
using UnityEngine;
using JALVIVIK.Vehicle;
using Rewired;

namespace JALVIVIK.DirtyRace
{
	public class ACameraControl : MonoBehaviour {
		
		public static Player playerInput;
		public Body body;

		protected Transform target;
		public bool iteratable = false;
		
		public Transform Target { 
			get {
				return target;
			}
			set{
				target = value;
				InitTarget();
			}
		}
		
		protected virtual void InitTarget()
		{
		}
	}
}
