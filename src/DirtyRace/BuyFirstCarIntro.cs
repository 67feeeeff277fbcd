/*
 * Runs the opening state of the first-car mission. It shows the intro dialog only when entered in
 * garage mode, and it completes and accepts the mission on any of three UI events.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
	public class BuyFirstCarIntro : MissionState
	{
		public BuyFirstCarIntro( Mission mission, int id )
			: base( mission, id )
		{ }

		public override bool OnEnter( GameController.Mode mode )
		{
			// Select advertising page
			GM.Instance.Newspaper.activePage = 0;

			// Outside the garage no dialog is shown and false is returned, but the newspaper page
			// is reset either way.
			if( mode == GameController.Mode.GARAGE )
			{
				mission.client = "charlie";
				mission.Dialog( "buyfirstcar_intro",true,1 );
				return true;
			}

			return false;
		}

		public override void OnEvent( GameEventType type, string eventName, string data )
		{
			switch( type )
			{
				case GameEventType.UI:
				{
					switch( eventName )
					{
						case "DialogClear":
						case "getfirstcar_start":
							isComplete = true;
							mission.Accept();
							break;
						// Declining does not abort: the player is told the mission must be done,
						// and it is accepted just as with the other two events.
						case "buyfirstcar_cancel":
							mission.Dialog( "buyfirstcar_mustdone" );
							isComplete = true;
							mission.Accept();
							break;

					}
					break;
				}
			}
		}
	}
}
