/*
 * Turns Unity input into locomotion. For a player, each FixedUpdate reads the move, turn, strafe
 * and run inputs, converts them to a target speed and passes them to the current animator, whose
 * setters ease toward them. Every step it then copies the character's position, rotation and scale
 * onto this object, so the avatar follows the animated model. Axis availability is probed once in
 * OnEnable, and unavailable axes read as 0.
 */
using System;
using UnityEngine;
using JALVIVIK.Avatar.Animation;

namespace JALVIVIK.Avatar
{
	public class LocoAvatar : CPAvatar
	{
		public const string moveAxis = "Vertical";				// Name of Axis that showing move forward and backward
		public const string turnAxis = "Horizontal";			// Name of Axis that showing turn to left and right
		public const string strafeAxis = "Strafe";				// Name of Axis that showing move left and rigth
		public const string runButton = "Fire1";				// Name of Buttom that showing to run

		private bool moveAxisAvailable = false;					// Is axis for move ready?
		private bool turnAxisAvailable = false;					// Is axis for turning ready?
		private bool strafeAxisAvailable = false;				// Is axis for strafing ready?
		private bool runButtonAvailable = false;				// Is axis for running ready?

		private float walkSpeedLimit = 0.2f;					// Limit for switch from run to walk
		
		public bool isProcessInput = true;
		
		public float SpeedFactor
		{
			get
			{
				return currentAnimator != null ? currentAnimator.SpeedFactor : 1f;
			}
			set
			{
				if(currentAnimator != null)
				{
					currentAnimator.SpeedFactor = value;
				}
			}
		}

		/// <summary>
		/// These properties cast the current animator and throw InvalidCastException when it is not
		/// a LocoAnimator.
		/// </summary>
		public bool Idle
		{
			get
			{
				return ((LocoAnimator)currentAnimator).idle;
			}
		}

		public float Speed
		{
			get
			{
				return ((LocoAnimator)currentAnimator).Speed;
			}
			set
			{
				LocoAnimator anim = (LocoAnimator)currentAnimator;
				anim.Speed = value;
				// Any speed above 1, the walk speed, also raises Run.
				anim.Run = (value > 1 ? true : false);
			}
		}

		public float Direction
		{
			get
			{
				return ((LocoAnimator)currentAnimator).Direction;
			}
			set
			{
				((LocoAnimator)currentAnimator).Direction = value;
			}
		}

		protected override void OnEnable()
		{
			if(aiType == AIType.PLAYER)
			{
				if(
					moveAxis.Length == 0 ||
					turnAxis.Length == 0 ||
					strafeAxis.Length == 0
				)
				{
					throw new ArgumentNullException("Missing input axis! Please set up each axis!");
				}

				// Only a player validates input; an NPC's availability flags stay false, so its
				// GetAxis calls return 0.
				ValidateInput();
			}
			
			base.OnEnable();

			SetCharacterPosition();
		}

		protected override void FixedUpdate()
		{
			if(aiType == AIType.PLAYER && isProcessInput)
			{
				ProcessInput();
			}

			SetCharacterPosition();
		}
	
		private void SetCharacterPosition()
		{
			if(character)
			{
				gameObject.transform.position = character.transform.position;
				gameObject.transform.rotation = character.transform.rotation;
				gameObject.transform.localScale = character.transform.localScale; 
			}
		}

		protected override bool AllAxisAvailable(string name)
		{
			switch(name)
			{
				case moveAxis : return moveAxisAvailable;
				case turnAxis : return turnAxisAvailable;
				case strafeAxis : return strafeAxisAvailable;
				case runButton : return runButtonAvailable;
				default :
					return false;
			}
		}

		public virtual void ProcessInput()
		{
			if(currentAnimator != null)
			{
				// Reads the value last pushed to the Animator, not the eased property.
				float animSpeed = currentAnimator.GetFloat("Speed");
				float inputSpeed = GetAxis(moveAxis);

				if(GetAxis(runButton) > 0) // Player run:
				{
					currentAnimator.SetBool("Run", true);

					if(inputSpeed > 0)
					{
						// Any forward or backward input becomes full run speed, and the Speed
						// setter then ramps toward it.
						inputSpeed = currentAnimator.runSpeed; // Player run forward
					}

					if(inputSpeed < 0)
					{
						inputSpeed = -currentAnimator.runSpeed; // Player run backward
					}
				}
				else if(animSpeed > currentAnimator.walkSpeed + walkSpeedLimit) // Player walk:
				{
					// Slowing down from a run ignores the stick. Example: animSpeed 2, walkSpeed 1
					// and deltaTime 0.02 give 1.98, and this repeats until speed is 1.2 or below.
					inputSpeed = Mathf.Lerp(animSpeed, currentAnimator.walkSpeed, Time.deltaTime);
					currentAnimator.SetBool("Run", false);
				}
				else
				{
					// Only forward input is capped here; backward input is bounded by the Speed
					// setter's ±runSpeed range.
					if(inputSpeed > currentAnimator.walkSpeed)
					{
						inputSpeed = currentAnimator.walkSpeed;
					}
					
					currentAnimator.SetBool("Run", false);
				}

				currentAnimator.SetFloat("Direction", GetAxis(turnAxis)); // Turning
				currentAnimator.SetFloat("Speed", inputSpeed); // Forwards/Backwards
				currentAnimator.SetFloat(strafeAxis, GetAxis(strafeAxis)); // Strafe
			}
		}

		public bool ValidateInput()
		{
			moveAxisAvailable = CheckAxis(moveAxis);
			turnAxisAvailable = CheckAxis(turnAxis);
			strafeAxisAvailable = CheckAxis(strafeAxis);
			runButtonAvailable = CheckAxis(runButton);

			// True only when all four inputs exist.
			return moveAxisAvailable & turnAxisAvailable & strafeAxisAvailable & runButtonAvailable;
		}
	}
}
