/*
 * Runs the first-car mission. Start seeds the task semaphores and builds six states: intro, get
 * car, test drive, fix car, timed event and finish. The other overrides answer the game's
 * questions about what the player may buy, sell, cancel or race while the mission runs. Each state
 * gets its enum value as its id, and stateId is compared against those same values. Completion is
 * read from the profile's best results for the timed lap: a first place counts only once the
 * mission has reached the event state.
 */
using UnityEngine;
using System.Collections.Generic;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
	public class BuyFirstCar : Mission
	{
		public string startCar;

		/// <summary>
		/// Order matters here, because IsPractice, IsCancellable and IsMissionComplete compare
		/// stateId with these values using &lt; and &gt;, so reordering the members changes which
		/// states count as practice, cancellable or complete.
		/// </summary>
		private enum State { Intro, GetCar, TestCar, FixCar, Event, Finish }

		protected override void Start()
		{
			base.Start();
			// The garage buttons start disabled and are turned back on here only for an already
			// won mission; otherwise later states, such as the get-car state, enable them.
			SetGarageButtons( false );

			// A start of a mission that is already won finishes at once without building any
			// states.
			if( IsMissionComplete() )
			{
				Finish();
				SetGarageButtons( true );
				return;
			}

			// Clearing first means a repeated Start does not add the six states a second time.
			states.Clear();

			// Mandatory to finish the mission
			if( semaphores.Count == 0 )
			{
				// Seeding happens only when the dictionary is empty, so task progress already held
				// survives a restart of the mission.
				semaphores.Add( "testrun", TaskState.UNFINISHED );
				semaphores.Add( "enginefix", TaskState.UNFINISHED );
				semaphores.Add( "carbfix", TaskState.UNFINISHED );
				semaphores.Add( "tirechanged", TaskState.UNFINISHED );
				semaphores.Add( "tirepressurefix", TaskState.UNFINISHED );
				semaphores.Add( "antirollchanged", TaskState.UNFINISHED );
				semaphores.Add( "ignitionfix", TaskState.UNFINISHED );
			}

			states.Add( new BuyFirstCarIntro( this, (int)State.Intro ) );
			states.Add( new BuyFirstCarGetCar( this, (int)State.GetCar ) );
			states.Add( new BuyFirstCarTestCar( this, (int)State.TestCar ) );
			states.Add( new BuyFirstCarFixCar( this, (int)State.FixCar ) );
			states.Add( new BuyFirstCarCompleteEvent( this, (int)State.Event ) );
			states.Add( new BuyFirstCarFinish( this, (int)State.Finish ) );

			// The mission car is the startCar name, which AllowToSell also uses to refuse selling
			// that model.
			missionCar = startCar;
		}

		public override string GetRaceEvent()
		{
			if( IsMissionComplete() )
				return string.Empty;
			else
				return "Redland_Mission_TimeLap_FirstCar";
		}

		public override bool IsPractice()
		{
			// Intro, get car, test drive and fix car all come before the event and count as
			// practice.
			if( stateId < (int)State.Event )
				return true;

			return false;
		}

		public override Mission.Task[] GetTasklist()
		{
			List<Mission.Task> tasklist = new List<Mission.Task>();
			// Each task's state is read from its matching semaphore; the final beat-time task has
			// no semaphore and is worked out below.
			Task task1 = new Task( I18nExtension.i18n( "mission.task.testrun" ).Replace( "[track]", "Backyard" ), GetSemaphoreValue( "testrun" ) );
			tasklist.Add( task1 );
			Task task2 = new Task( I18nExtension.i18n( "mission.task.enginefinish" ), GetSemaphoreValue( "enginefix" ) );
			tasklist.Add( task2 );
			Task task7 = new Task( I18nExtension.i18n( "mission.task.carbfinish" ), GetSemaphoreValue( "carbfix" ) );
			tasklist.Add( task7 );
			Task task3 = new Task( I18nExtension.i18n( "mission.task.changetires" ), GetSemaphoreValue( "tirechanged" ) );
			tasklist.Add( task3 );
			Task task5 = new Task( I18nExtension.i18n( "mission.task.changeantiroll" ), GetSemaphoreValue( "antirollchanged" ) );
			tasklist.Add( task5 );
			Task task4 = new Task( I18nExtension.i18n( "mission.task.changepressure" ), GetSemaphoreValue( "tirepressurefix" ) );
			tasklist.Add( task4 );
			Task taskspark = new Task( I18nExtension.i18n( "mission.task.ignitionfix" ), GetSemaphoreValue( "ignitionfix" ) );
			tasklist.Add( taskspark );
			bool mission_complete = IsMissionComplete();
			TaskState ts = TaskState.UNFINISHED;
			// Beat-time is DONE only with a won lap and a finished test run; reaching Finish
			// without that shows it FAILED, and any other case shows UNFINISHED.
			if( mission_complete && GetSemaphoreValue( "testrun" ) == TaskState.DONE )
				ts = TaskState.DONE;
			else if( stateId == (int)State.Finish )
				ts = TaskState.FAILED;
			Task task6 = new Task( I18nExtension.i18n( "mission.task.beattime" ).Replace( "[track]", "Backyard" ), ts );
			tasklist.Add( task6 );
			return tasklist.ToArray();
		}

		public override bool Finish( bool cancel = false )
		{
			// After the base Finish, mission control runs Init and then InitMission, and the base
			// result is passed through unchanged.
			bool result = base.Finish( cancel );
			mc.Init();
			mc.InitMission();
			
			return result;
		}

		public override bool IsMissionComplete()
		{
			// A lap win counts only from the event state onward, so a first place recorded while
			// stateId is still below Event does not complete the mission.
			if( stateId >= (int)State.Event )
			{
				// Best results are keyed by player name plus the event, and position 1 means first
				// place.
				string event_name = player.Name + ".Redland.Mission_TimeLap_FirstCar";
				if( Profile.Instance.bestResults.ContainsKey( event_name ) )
				{
					RaceResult raceResult = Profile.Instance.bestResults[event_name];
					if( raceResult.position == 1 )
						return true;
				}
			}
			return false;
		}

		public override bool AllowToSell( CarLogic car, bool dialog = false )
		{
			// Selling is refused by model, so any car whose Model equals startCar is kept, not
			// only the one the mission handed out.
			if( car.Model == startCar )
				return false;

			return true;
		}

		public override bool AllowToBuy( Ad ad, bool dialog = false )
		{
			// Once the player owns at least one car, new-car and used-car ads are refused with a
			// dialog, while ads of other categories stay buyable, as the fix-car state's part ads
			// need.
			if( player.NumberOfCars > 0 )
			{
				if( ad.category == Ad.Category.Newcar ||
				    ad.category == Ad.Category.Usedcar )
				{
					Dialog( "buyfirstcar_buynotallowed" );
					return false;
				}
			}

			return true;
		}

		public override string GetMapPlace()
		{
			return "Redland";
		}

		public override bool BlocksRaceEvents()
		{
			return true;
		}

		public override bool IsCancellable()
		{
			// Cancelling is offered only after the test drive and only with a balance under 1500;
			// in the fix-car state, 1200 gives true and 1500 gives false.
			if( stateId > (int)State.TestCar && player.Balance < 1500 )
				return true;

			return false;
		}

	}
}
