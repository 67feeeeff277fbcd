/*
 * Runs the timed-lap state. On entry it re-enables the garage and shows the service-done dialog.
 * It then watches mode changes: leaving the garage saves the car state, and returning restores it
 * and checks the profile for a first-place lap. The state completes only on the buyfirstcar_done
 * UI event, not on the race result itself.
 */
using UnityEngine;


namespace JALVIVIK.DirtyRace
{
	// The timed lap the player has to win with the first car
	public class BuyFirstCarCompleteEvent : MissionState
	{
		public BuyFirstCarCompleteEvent( Mission mission, int id )
			: base( mission, id )
		{ }

		public override bool OnEnter( GameController.Mode newMode )
		{
			mission.SetGarageButtons( true );
			mission.Dialog( "buyfirstcar_servicedone" );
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
							// A return to the garage checks the result, and leaving the garage for
							// anywhere except parking saves the car so it can be restored later.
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
				case GameEventType.UI:
				{
					switch( eventName )
					{
						case "go_to_track":
							// The car is taken out of parking and its state saved before the race
							// is requested, so CheckResult can reload that state afterwards.
							ParkingManager.Instance.RemoveCar( GM.Instance.Player.car.name );
							mission.SaveCarState( player.car );
							GM.Instance.Event( GameEventType.UI, "Race", string.Empty, 0 );
							break;


						case "buyfirstcar_done":
							isComplete = true;
							break;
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

			string event_name = player.Name + ".Redland.Mission_TimeLap_FirstCar";
			if( Profile.Instance.bestResults.ContainsKey( event_name ) )
			{
				RaceResult raceResult = Profile.Instance.bestResults[event_name];
				// Only a first place shows the completed dialog; any other result stays silent and
				// the player can race again.
				if( raceResult.position == 1 )
					mission.Dialog( "buyfirstcar_completed" );
			}
		}

		public override void Help()
		{
			mission.Dialog( "buyfirstcar_hint_complete" );
		}

		public override bool HasHelp()
		{
			return true;
		}
	}
}
