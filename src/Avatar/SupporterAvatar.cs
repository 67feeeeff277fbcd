/*
 * Avatar that switches between locomotion and a supporter animation. Mode picks which animator
 * ResetAnimator makes current. In SUPPORTER mode, FixedUpdate skips input processing and position
 * following.
 */
using System;
using UnityEngine;
using JALVIVIK.Avatar.Animation;

namespace JALVIVIK.Avatar
{
	public sealed class SupporterAvatar : LocoAvatar 
	{
		public enum Modes
		{
			LOCO,
			SUPPORTER
		}

		[SerializeField]
		private Modes mode;

		public Modes Mode
		{
			get
			{
				return mode;
			}
			set
			{
				mode = value;
				ResetAnimator();
			}
		}

		[HideInInspector]
		public Animation.SupporterAnimator supporter;

		protected override void Awake()
		{
			// The supporter must exist before base.Awake, which can reach the overridden
			// ResetAnimator through SetCharacter.
			supporter = gameObject.GetComponent<Animation.SupporterAnimator>();

			if(supporter == null)
			{
				supporter = gameObject.AddComponent<Animation.SupporterAnimator>();
			}
			
			if(supporter == null)
			{
				throw new ArgumentNullException("Cannot create SupporterAnimator!");
			}

			base.Awake();
		}

		public override void ResetAnimator()
		{
			// The base disables only the two loco animators, so the supporter is turned off here
			// and re-enabled by the base if it becomes current.
			supporter.enabled = false;

			switch(mode)
			{
				case Modes.LOCO :
					currentAnimator = (animType == AnimType.FEMALE) ? (IAnimator)avatarFemale : (IAnimator)avatarMale;
					break;

				case Modes.SUPPORTER :
					currentAnimator = supporter;
					break;
			}

			base.ResetAnimator();
		}

		protected override void FixedUpdate()
		{
			if(currentAnimator != null)
			{
				switch(mode)
				{
					case Modes.LOCO :

						base.FixedUpdate();
						
					break;
					
					case Modes.SUPPORTER :
					break;
				}
			}
		}
	}
}
