/*
 * Sets up the SupporterAnimator on the same object at Start: sitting or standing, and either
 * randomly re-rolled animations or one fixed type.
 */
using System;
using UnityEngine;

namespace JALVIVIK.Avatar
{
	public class SupporterAI : MonoBehaviour 
	{
		public enum AnimType 
		{
			random,
			phone,
			wawing,
			dancing,
			drinking,
			waiting,
			startRace,
			repair
		}

		public enum State
		{
			sit,
			stand
		}
		
		public AnimType animType;
		public State state = State.stand;
		
		private void Start ()
		{
			Animation.SupporterAnimator sa = gameObject.GetComponent<Animation.SupporterAnimator>();

			if(state == State.stand)
			{
				sa.StandOn = true;
			}
			else
			{
				sa.StandOn = false;
			}
			
			if(animType == AnimType.random)
			{
				sa.Stop = false;
			}
			else
			{
				// The enum position is sent as Type, for example phone 1 and repair 7; Stop stays
				// true from the animator's Awake, so this type is kept.
				sa.Type = (int)animType;
			}
		}
	}
}
