/*
 * Runs the test-drive state. Entering it sends the car straight to the race, and laps of
 * Mission_TimeLap_FirstCar are counted from race events. On each return to the garage the car
 * state is restored and the lap count is judged. The state completes only on the fix_first_car UI
 * event, so after a failed test the player can go back to the track.
 */
using UnityEngine;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
	// In this state the player test drives the first car on the practice
	// track; at least two laps are needed to pass
	public class BuyFirstCarTestCar : MissionState
	{
		/// <summary>
		/// The count is never reset while this state lives, so laps add up across visits: one lap,
		/// a return with the fail dialog, then one more lap passes on the next return.
		/// </summary>
		private int lapCounter;

		public BuyFirstCarTestCar( Mission mission, int id )
			: base( mission, id )
		{ }

		public override bool OnEnter( GameController.Mode newMode )
		{
			mission.SetGarageButtons( true );

			// As with go_to_track in the event state, the car leaves parking and its state is
			// saved before the race is requested.
			ParkingManager.Instance.RemoveCar( GM.Instance.Player.car.name );
			mission.SaveCarState( player.car );
			GM.Instance.Event( GameEventType.UI, "Race", string.Empty, 0 );
			return true;
		}

		public override void OnEvent( GameEventType type, string eventName, string data )
		{
			switch( type )
			{
				case GameEventType.GAME:
				{
					switch( eventName )
					{
						case "ChangeGameMode":
							if( data == "GARAGE" )
							{
								CheckResult();
							}
							else if( data != "PARKING" && GM.Instance.gameController.PreviousMode == GameController.Mode.GARAGE )
							{
								mission.SaveCarState( player.car );
							}
							break;
					}
					break;
				}
			}

			switch( type )
			{
				case GameEventType.UI:
				{
					switch( eventName )
					{
						case "fix_first_car":
							isComplete = true;
							break;
						case "go_to_track":
							ParkingManager.Instance.RemoveCar( player.car.name );
							GM.Instance.Event( GameEventType.UI, "Race", string.Empty, 0 );
							break;
					}

					break;
				}
				case GameEventType.RACE:
				{
					switch( eventName )
					{
						case "Ready":
							{
								// Race events are filtered by race name, so only the mission lap
								// shows dialogs and adds to the count.
								if( RaceManager.Instance.Race.name == "Mission_TimeLap_FirstCar" )
									mission.Dialog( "buyfirstcar_run_practice" );
							}
							break;
						case "Start":
							{
								if( RaceManager.Instance.Race.name == "Mission_TimeLap_FirstCar" )
									mission.Dialog( "buyfirstcar_exit_practice" );
							}
							break;
						case "NewLap":
							{
								if( RaceManager.Instance.Race.name == "Mission_TimeLap_FirstCar" )
									lapCounter++;
								break;
							}
					}
					break;
				}

			}
		}

		private void CheckResult()
		{
			// Move car back to garage
			if( player.car == null && mission.missionCar != null )
			{
				ParkingManager.Instance.MoveCarToGarage( mission.missionCar );
				player.SetActiveCar( mission.missionCar );
			}

			mission.LoadCarState( player.car );

			// The semaphore is set here, but the state does not complete until fix_first_car
			// arrives.
			if( lapCounter >= 2 )
			{
				mission.SetSemaphoreValue( "testrun", Mission.TaskState.DONE );
				mission.Dialog( "buyfirstcar_fixcarintro" );
			}
			else
				mission.Dialog( "buyfirstcar_testfail" );
		}
	}
}
