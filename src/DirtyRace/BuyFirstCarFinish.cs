using UnityEngine;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
	// The final step when the first car purchase mission is done
	public class BuyFirstCarFinish : MissionState
	{
		public BuyFirstCarFinish( Mission mission, int id )
			: base( mission, id )
		{
			// enable next mission
			MissionControl mc = MissionControl.Instance;
			mc.Init();
			mc.InitMission();
		}

		public override bool OnEnter( GameController.Mode mode )
		{
			mission.Dialog( "buyfirstcar_yourfirstcar" );
			isComplete = true;
			return true;
		}
	}
}
