/*
 * Base for components that drive a Unity Animator. A subclass loads its controller with
 * SetController, and BindAnimator attaches that controller to an Animator. From then on, every
 * FixedUpdate writes a random value and calls the subclass's UpdateAnimator to push its
 * parameters. Subclasses turn string-keyed SetFloat, SetBool and SetInt calls into their own
 * state, while the Get methods read straight from the Animator.
 */
using System;
using UnityEngine;

namespace JALVIVIK.Avatar.Animation
{
	public abstract class IAnimator : MonoBehaviour
	{
		public Animator animator;
		public RuntimeAnimatorController controller;

		public float runSpeed;
		public float walkSpeed;

		public bool smoothData = true;

		private float speedFactor = 1f;

		/// <summary>
		/// Without a bound animator the factor is neither stored nor applied, and it reads as 1;
		/// otherwise it also sets the Animator's playback speed.
		/// </summary>
		public float SpeedFactor
		{
			get
			{
				return animator != null ? speedFactor : 1f;
			}
			set
			{
				if(animator != null)
				{
					speedFactor = value;
					animator.speed = value;
				}
			}
		}
		
		protected bool hasRandom = false;

		public void BindAnimator(Animator anim)
		{
			if(anim == null)
			{
				throw new ArgumentNullException("You must assign a valid animator!");
			}

			animator = anim;
			animator.runtimeAnimatorController = controller;

			// Cached once per bind, so SetFloatRandom writes Random only when the controller
			// defines that parameter.
			hasRandom = HasParameter("Random");
		}

		protected void SetController(string name)
		{
			controller = (RuntimeAnimatorController)Instantiate(Resources.Load(name));

			if(controller == null)
			{
				throw new ArgumentNullException("Cant find RuntimeAnimatorController:" + name);
			}
		}

		protected abstract void UpdateAnimator();
		public abstract void SetFloat(string paramName, float paramValue);
		public abstract void SetBool(string paramName, bool paramValue);
		public abstract void SetInt(string paramName, int paramValue);
		public abstract void Reset();

		/// <summary>
		/// Does nothing until BindAnimator has run, or while the Animator is disabled.
		/// </summary>
		protected void FixedUpdate()
		{
			if(animator == null || !animator.enabled)
			{
				return;
			}

			SetFloatRandom();
			UpdateAnimator();
		}

		public void SetFloatRandom()
		{
			if(!hasRandom) return;

			animator.SetFloat("Random", UnityEngine.Random.Range(0.0f, 1.0f));
		}

		public virtual bool GetBool(string param)
		{
			return animator.GetBool(param);
		}

		public virtual float GetFloat(string param)
		{
			return animator.GetFloat(param);
		}

		public bool HasParameter(string param)
		{
			foreach(AnimatorControllerParameter parameter in animator.parameters)
			{
				if(parameter.name.Equals(param))
				{
					return true;
				}
			}

			return false;
		}

		public virtual int GetInt(string param)
		{
			return animator.GetInteger(param);
		}
	}
}
