/*
 * Drives a supporter's Animator. After a random start delay it sends the Type integer, once if
 * Stop is set, or re-rolled on every step when Stop is false. The Delay and Stand flags are pushed
 * on every step.
 */
using System;
using UnityEngine;

namespace JALVIVIK.Avatar.Animation
{
	public class SupporterAnimator : IAnimator
	{
		private int type;
		private bool stop;
		private int counter;
		private float time;

		private float randomDelay;
		private bool delayOn = true;
		private bool standOn = true;

		public int Type
		{
			get
			{
				return type;
			}
			set
			{
				type = value;
			}
		}

		public int Counter
		{
			get
			{
				return counter;
			}
			set
			{
				counter = value;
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
				stop = value;
			}
		}

		public bool StandOn
		{
			get
			{
				return standOn;
			}
			set
			{
				standOn = value;
			}
		}

		void Awake()
		{
			SetController("Supporters/Supporter");
			// Float Range includes both ends, so the first Type is sent after 1 to 8 seconds of
			// running updates.
			randomDelay = UnityEngine.Random.Range(1f, 8f);
			stop = true;
		}

		protected override void UpdateAnimator()
		{
			animator.SetBool("Delay", delayOn);
			animator.SetBool("Stand", standOn);

			time += Time.deltaTime;
			// Time.deltaTime read inside FixedUpdate is the fixed step, so time counts
			// physics-step seconds.
			if(delayOn && time < randomDelay) return;

			if(!stop)
			{
				// Picks 0 to 4; when Stop is true, the value set through Type or SetInt is kept.
				type = UnityEngine.Random.Range(0, 5);
			}

			animator.SetInteger("Type", type);
			delayOn = false; return;
		}

		/// <summary>
		/// No float or bool parameters are handled; every call only logs the name.
		/// </summary>
		public override void SetFloat(string paramName, float paramValue)
		{
			switch(paramName)
			{
				default : break;
			}

			Debug.Log("Invalid parameter:" + paramName + " in " + gameObject.name);
		}

		public override void SetBool(string paramName, bool paramValue)
		{
			switch(paramName)
			{
				default : break;
			}

			Debug.Log("Invalid parameter:" + paramName + " in " + gameObject.name);
		}

		public override void SetInt(string paramName, int paramValue)
		{
			switch(paramName)
			{
				case "Type" : Type = paramValue; break;
				default : Debug.Log("Invalid parameter:" + paramName + " in " + gameObject.name); break;
			}
		}

		public override void Reset()
		{

		}
	}
}
