/*
 * Holds the mechanic's animation state, which is the selected AnimType, an idle flag and direction
 * and look-around values, and writes AnimType, a random "Rand" value and Idle into the bound
 * animator on each UpdateAnimator call. Callers set values either through the properties or by
 * parameter name through SetFloat and SetInt. Idle and animType are kept in step from both sides:
 * setting Idle true forces animType back to Idle, and UpdateAnimator recomputes idle from
 * animType, so any non-Idle type clears it.
 */
using UnityEngine;

namespace JALVIVIK.Avatar.Animation
{
	public class MechanicAnimator : IAnimator
	{
		
		public float axisLimit = 0.1f;

		private float direction;
		private float lookAround = 0f;
		private bool sitDown = false;

		public AnimType animType;
	
		private bool idle;

		public enum AnimType
		{
			Idle,
			Motor,
			LFWheel,
			RFWheel,
			LRWheel,
			RRWheel,
			Trunk,
			MotorLow,
			Exhaust, 
			Door,
			Test,
			Hull,
			Tools, 
			Lift,
			None = -1
		};
			

		public float Direction { 
			get { return direction; }
			set {
				direction = value;
			}
		}

		public float LookAround {
			get { return lookAround; }
			set {
				lookAround = value;
			}
		}

		public bool SitDown {
			get { return sitDown; }
			set {
				// The old value is tested before assignment, so Direction is zeroed only when
				// sitDown was already true, whether the new value is false or true again.
				if(sitDown)
					Direction = 0;

				sitDown = value;
			}
		}
		public AnimType Anim {
			get { return animType; }
			set {
				animType = value;
			}
		}

		public bool Idle {
			get {
				return idle;
			}
			set {
				idle = value;

				// Setting Idle false leaves animType unchanged; only true resets it.
				if (value == true) {
					animType = AnimType.Idle;
				}
			}
		}


		public override void Reset()
		{
			animType = AnimType.Idle;
			idle = true;
 
		}

		public override void SetFloat(string paramName, float paramValue)
		{
			switch (paramName)
			{
			case "Direction":
				Direction = paramValue;
				break;
			case "LookAround":
				LookAround = paramValue;
				break;
			default:
				break;
			}
		}
		public override void SetBool(string paramName, bool paramValue)
		{
			// No names are matched, so every SetBool call is ignored.
			switch (paramName)
			{

			default:
				break;
			}
		}

		public override void SetInt(string paramName, int paramValue)
		{
			switch (paramName)
			{
			case "AnimType":
				// The integer is cast without a range check, so values outside AnimType are stored
				// and passed on as they are.
				animType = (AnimType)paramValue;
				break;
			default:
				break;
			}
		}

		protected override void UpdateAnimator()
		{
			if (animator == null || !animator.enabled) return;

			// The integer overload excludes the upper bound, so Rand takes values 0 to 9.
			var randomAnim = Random.Range (0, 10);

			if (animType == AnimType.Idle) {
				idle = true;
			} else {
				idle = false;
			}


			animator.SetInteger ("AnimType", (int)animType);
			animator.SetInteger ("Rand", randomAnim);
			animator.SetBool ("Idle", idle);

			
		}

		/// <summary>
		/// Names are matched exactly and case-sensitively; any other string, null included, yields
		/// None.
		/// </summary>
		public AnimType GetAnimType(string mode)
		{
		

			switch (mode) {
			case "Idle":
				return AnimType.Idle;

			case "Motor":
				return AnimType.Motor;

			case "LFWheel":
				return AnimType.LFWheel;

			case "RFWheel":
				return AnimType.RFWheel;

			case "LRWheel":
				return AnimType.LRWheel;

			case "RRWheel":
				return AnimType.RRWheel;

			case "Trunk":
				return AnimType.Trunk;

			case "MotorLow":
				return AnimType.MotorLow;

			case "Exhaust":
				return AnimType.Exhaust;

			case "Door":
				return AnimType.Door;

			case "Test":
				return AnimType.Test;

			case "Hull":
				return AnimType.Hull;

			case "Tools":
				return AnimType.Tools;

			case "Lift":
				return AnimType.Lift;

			default:
				return AnimType.None;
			}




		}

	
	}
}
