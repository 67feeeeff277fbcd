/*
 * Runs the state after the car is obtained. On entry it stores the active car's number plate on
 * the mission, turns the garage buttons on and shows the test-car dialog. The state completes as
 * soon as the player chooses to go to the track.
 */
using UnityEngine;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
	public class BuyFirstCarGetCar : MissionState
	{
		public BuyFirstCarGetCar( Mission mission, int id )
			: base( mission, id )
		{ }

		public override bool OnEnter( GameController.Mode newMode )
		{
			// Without an active car or a Stats component, activeCarLicense keeps whatever value it
			// had before.
			if( player != null && player.car != null )
			{
				// Get the car's number plate 
				Stats stats = (Stats)player.car.Get( "Stats", "Root" );
				if( stats != null )
					mission.activeCarLicense = stats.NumberPlate;
			}

			mission.SetGarageButtons( true );
			mission.Dialog( "buyfirstcar_testcar" );
			return true;
		}

		public override void OnEvent( GameEventType type, string eventName, string data )
		{
			switch( type )
			{
				case GameEventType.UI:
				{
					switch( eventName )
					{
						case "go_to_track":
							isComplete = true;
							break;
					}

					break;
				}
			}
		}
	}
}
