/*
 * Forms the base of one mission step. It holds the owning mission, a numeric id and the player
 * read at construction, plus completion and exit flags that subclasses set. Equality and hashing
 * use only the id, so two state objects with the same id compare equal.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
	public abstract class MissionState
	{
		protected int id;
		protected bool isComplete;
		protected bool isFinished;
		protected Mission mission;

		protected Driver player;

		//
		// Methods
		//
		public abstract bool OnEnter( GameController.Mode mode );

		public MissionState( Mission mission, int id )
		{
			this.mission = mission;
			this.id = id;
			isComplete = false;
			isFinished = false;
			// The player is read only once here, so a state keeps this reference even if GM's
			// player changes later.
			player = GM.Instance.Player;
		}

		public int Id
		{
			get { return id; }
		}

		public bool IsComplete
		{
			get { return isComplete; }
		}

		public bool IsFinished
		{
			get { return isFinished; }
		}

		public virtual void OnUpdate( GameController.Mode mode )
		{ }

		public virtual void OnExit( GameController.Mode mode )
		{
			// A subclass that overrides OnExit must call this base to set isFinished.
			isFinished = true;
		}

		public virtual void OnEvent( GameEventType type, string eventName, string data )
		{ }

		/// <summary>
		/// By default a state shows a no-help dialog and HasHelp returns false; the states that
		/// give hints override both.
		/// </summary>
		public virtual void Help()
		{
			GM.Instance.Dialog( "Charlie", "mission_nohelp" );
		}

		public virtual bool HasHelp()
		{
			return false;
		}

		public override bool Equals( object obj )
		{
			if( obj == null )
			{
				return false;
			}
			MissionState p = obj as MissionState;
			if( (System.Object)p == null )
			{
				return false;
			}

			return ( id == p.id );
		}

		public bool Equals( MissionState p )
		{
			if( (object)p == null )
			{
				return false;
			}

			return id == p.id;
		}

		public override int GetHashCode()
		{
			return id;
		}
	}
}
