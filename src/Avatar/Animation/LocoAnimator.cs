/*
 * Locomotion animators for the male and female avatar, which differ only in the controller they
 * load; both run at 2 and walk at 1. Callers set Speed, Strafe and Direction, and each setter
 * moves the stored value by at most a sensitivity step toward the request and clamps it to a
 * range, so the animation eases in rather than jumping. On each FixedUpdate the base class calls
 * UpdateAnimator, which derives the Idle and Switch flags and pushes every parameter to the
 * Animator.
 */
using System;
using Random = UnityEngine.Random;

namespace JALVIVIK.Avatar.Animation
{
	public class AvatarFemaleAnimator : LocoAnimator
	{
		public override void Awake()
		{
			SetController("Avatar/Animation/AvatarFemale");
			runSpeed = 2.0f;
			walkSpeed = 1.0f;
		}
	}

	public class AvatarMaleAnimator : LocoAnimator
	{
		public override void Awake()
		{
			SetController("Avatar/Animation/AvatarMale");
			runSpeed = 2.0f;
			walkSpeed = 1.0f;
		}
	}

	public abstract class LocoAnimator : IAnimator
	{
		public bool idle = false;												
		protected bool switchDirection = false;
		
		protected float speed;
		protected float prevSpeed;
		protected float strafe;
		protected float direction;
		protected float prevDir;
		protected float lookAround;
		protected bool run;
		protected bool sitDown;
		protected bool alert;
		protected bool switchDir;
		protected bool stop;

		public abstract void Awake();

		public float speedSensitivity = 0.04f;
		public float directionSensitivity = 0.1f;
		public float strafeSensitivity = 0.04f;
		public float directionLimit = 1.0f;
		public float strafeLimit = 1.0f;
		public float directionDump = 0.3f;
		public float directionSwitchLimit = 0.2f; // limits the direction switch

		public float Speed
		{
			get
			{
				return speed;
			}
			set
			{
				// The range is ±runSpeed; at the default sensitivity of 0.04, going from 0 to 2
				// takes 50 sets.
				speed = CalculateValue(speed, value, speedSensitivity, -runSpeed, runSpeed);
			}
		}
		
		public float Strafe
		{
			get
			{
				return strafe;
			}
			set
			{
				strafe = CalculateValue(strafe, value, strafeSensitivity, -strafeLimit, strafeLimit);
			}
		}
		
		public float Direction
		{
			get
			{
				return direction;
			}
			set
			{
				direction = CalculateValue(direction, value, directionSensitivity, -directionLimit, directionLimit);
			}
		}

		public float LookAround
		{
			get
			{
				return lookAround;
			}
			set
			{
				lookAround = value;
			}
		}

		public bool Run
		{
			get
			{
				return run;
			}
			set
			{
				run = value;
			}
		}

		public bool SitDown
		{
			get
			{
				return sitDown;
			}
			set
			{
				if(sitDown == true)
				{
					Speed = 0;
					Direction = 0;
				}

				sitDown = value;
			}
		}

		public bool Alert
		{
			get
			{
				return alert;
			}
			set
			{
				alert = value;
			}
		}

		public bool SwitchDir
		{
			get
			{
				return switchDir;
			}
			set
			{
				switchDir = value;
			}
		}

		public bool Stop
		{
			get
			{
				return stop;
			}
			set
			{
				// Stopping writes the fields directly instead of going through the setters, so
				// speed and direction drop to 0 at once without easing.
				stop = value;

				if(stop)
				{
					speed = 0;
					direction = 0;
				}
			}
		}

		public override void Reset()
		{
			idle = false;
			run = false;
			stop = false;
			switchDir = false;
			direction = 0;
			speed = 0;
			strafe = 0;
		}

		protected override void UpdateAnimator()
		{
			// Integer Range excludes its maximum, so Rand is 0 to 9.
			int rand = Random.Range(0, 10);

			// Example: prevDir 0.5 and direction 0.2 differ by 0.3, which exceeds the 0.2 limit,
			// and the value moved back toward zero, so Switch is raised for this step.
			if(Math.Abs(prevDir - direction) > directionSwitchLimit && isDirectionSwitch(prevDir, direction))
			{
				switchDir = true;
			}
			else
			{
				switchDir = false;
			}

			prevSpeed = speed;

			// Idle only when nothing moves and no flag is raised.
			if(speed != 0 || strafe != 0 || direction != 0 || switchDir || stop || run)
			{
				idle = false;
			}
			else
			{
				idle = true;
			}
			
			animator.SetInteger("Rand", rand);
			animator.SetBool("Idle", idle);
			animator.SetBool("Run", run);
			animator.SetBool("Stop", stop);
			animator.SetBool("Switch", switchDir);
			animator.SetFloat("Speed", speed);
			animator.SetFloat("Strafe", strafe);

			// With smoothing, the Animator damps Direction toward the new value over directionDump
			// seconds instead of taking it at once.
			if(smoothData)
			{
				animator.SetFloat("Direction", direction, directionDump, UnityEngine.Time.deltaTime); // Update direction with dumping:
			}
			else
			{
				animator.SetFloat("Direction", direction);
			}

			// Stored after use so the next step compares against this step's direction.
			prevDir = direction;
		}

		/// <summary>
		/// True when the new value lies on the zero side of a nonzero previous value, including
		/// crossing past zero; a previous value of 0 never counts.
		/// </summary>
		protected virtual bool isDirectionSwitch(float prev, float value)
		{
			return (prev < 0 && prev < value) || (prev > 0 && prev > value);
		}

		/// <summary>
		/// Moves oldValue toward newValue by at most sensitivity. Example: old 0, new 1,
		/// sensitivity 0.04 gives 0.04; old 0.98, new 1 gives 1, since the step of 0.02 is under
		/// the limit.
		/// </summary>
		private float CalculateValue(float oldValue, float newValue, float sensitivity, float minValue, float maxValue)
		{
			float output = newValue;
			float delta = newValue - oldValue;

			if(oldValue == newValue) return output;

			if(oldValue < newValue)
			{
				if(delta > sensitivity) // if fast increasing
				{
					output = oldValue + sensitivity; // smooth forward
				}

				// The clamp test is on the stepped output, so a rise never passes the range.
				if(output > maxValue) // it's max value
				{
					output = maxValue;
				}
			}
			else
			{
				if(delta < -sensitivity) // if fast decreasing
				{
					output = oldValue - sensitivity; // smooth backward
				}

				if(output < minValue) // it's min value
				{
					output = minValue;
				}
			}

			return output;
		}

		/// <summary>
		/// Unknown names are ignored; the float properties go through their easing setters.
		/// </summary>
		public override void SetFloat(string paramName, float paramValue)
		{
			switch(paramName)
			{
				case "Direction" : Direction = paramValue; break;
				case "Speed" : Speed = paramValue; break;
				case "Strafe" : Strafe = paramValue; break;
				case "LookAround" : LookAround = paramValue; break;
				default : break;
			};
		}

		public override void SetBool(string paramName, bool paramValue)
		{
			switch(paramName)
			{
				case "Idle" : idle = paramValue; break;
				case "Run" : Run = paramValue; break;
				case "Switch" : SwitchDir = paramValue; break;
				case "Stop" : Stop = paramValue; break;
				default : break;
			};
		}
		
		public override void SetInt(string paramName, int paramValue)
		{

		}
	}
}
