/*
 * Base avatar that pairs this GameObject with a separate character model. It creates a male and a
 * female locomotion animator on itself. SetCharacter and SetType pick one by animType, and
 * ResetAnimator disables both, then enables the current one, binds it to the Animator on the
 * character and resets it. Input helpers read Unity axes only after a subclass has marked them
 * available, and the character is shown or hidden along with this component.
 */
using System;
using UnityEngine;
using JALVIVIK.Avatar.Animation;

namespace JALVIVIK.Avatar
{
	public abstract class CPAvatar : MonoBehaviour
	{
		public enum AIType
		{
			PLAYER = 0,
			NPC = 1
		}

		public enum AnimType
		{
			MALE = 0,
			FEMALE = 1
		}

		public string avatarName = string.Empty;
		public bool useRawInput = true;
		public GameObject character;
		public AIType aiType;
		public AnimType animType;

		[HideInInspector]
		public AvatarMaleAnimator avatarMale;
		[HideInInspector]
		public AvatarFemaleAnimator avatarFemale;

		protected IAnimator currentAnimator;

		protected virtual void OnEnable()
		{
			if(character)
			{
				character.SetActive(true);
			}

		}

		protected virtual void OnDisable()
		{
			if(character)
			{
				character.SetActive(false);
			}
		}

		protected virtual void Awake()
		{
			avatarMale = gameObject.GetComponent<AvatarMaleAnimator>();

			if(avatarMale == null)
			{
				avatarMale = gameObject.AddComponent<AvatarMaleAnimator>();
			}
			
			if(avatarMale == null)
			{
				throw new ArgumentNullException("Cannot create AvatarMaleAnimator!");
			}
			
			avatarFemale = gameObject.GetComponent<AvatarFemaleAnimator>();
			
			if(avatarFemale == null)
			{
				avatarFemale = gameObject.AddComponent<AvatarFemaleAnimator>();
			}
			
			if(avatarFemale == null)
			{
				throw new ArgumentNullException("Cannot create AvatarFemaleAnimator!");
			}

			// Both animators must exist before this point, since SetCharacter reaches
			// ResetAnimator.
			if(character != null)
			{
				SetCharacter(character);
			}
		}

		protected virtual bool GetButton(KeyCode key)
		{
			return Input.GetKey(key);
		}

		protected virtual float GetAxis(string axisName)
		{
			// Axes the subclass has not confirmed read as 0 without querying Input.
			if(AllAxisAvailable(axisName))
			{
				if(useRawInput)
				{
					return Input.GetAxisRaw(axisName);
				}

				return Input.GetAxis(axisName);
			}

			return 0f;
		}

		protected abstract bool AllAxisAvailable(string name);
		protected abstract void FixedUpdate();

		protected virtual bool CheckAxis(string axis)
		{
			try
			{
				// Input.GetAxis throws for an axis that is not defined in the input settings,
				// which is what this probe catches.
				Input.GetAxis(axis);
				return true;
			}
			catch
			{
				return false;
			}
		}

		public virtual void SetCharacter(GameObject character)
		{
			this.character = character;
			SetType(animType);
			// BindAnimator throws if the character has no Animator component.
			ResetAnimator();

			this.character.SetActive(true);
		}

		public virtual void SetType(AnimType type)
		{
			animType = type;
			currentAnimator = (animType == AnimType.FEMALE) ? (IAnimator)avatarFemale : (IAnimator)avatarMale;
			ResetAnimator();
		}

		public virtual void SetAI(AIType type)
		{
			aiType = type;
		}

		public virtual void SetTransform(Transform pos)
		{
			if(pos != null)
			{
				gameObject.transform.rotation = pos.rotation;
				gameObject.transform.position = pos.position;

				if(character != null)
				{
					character.transform.position = pos.position;
					character.transform.rotation = pos.rotation;
				}
			}
		}
		
		public virtual void ResetAnimator()
		{
			if(avatarMale == null || avatarFemale == null)
			{
				return;
			}

			// Disabled behaviours get no FixedUpdate, so only the animator enabled below drives
			// the character.
			avatarMale.enabled = false;
			avatarFemale.enabled = false;

			if(currentAnimator)
			{
				currentAnimator.enabled = true;
				currentAnimator.BindAnimator(character.GetComponent<Animator>());
				// Raw input jumps between values, so it is raw input that gets damped Direction.
				currentAnimator.smoothData = useRawInput;
				currentAnimator.Reset();
			}
		}
	}
}
