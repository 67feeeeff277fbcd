/*
 * Final tutorial state. In the garage it flashes the back button and asks the player to finish the
 * work. Leaving the garage without service sets passcar and queues the closing dialogs, and a
 * separate tutorial_should_be_finished event completes the state.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
	/// <summary>
	/// Voittoikkunaa odoteetaan ja kun siitä lähdetään UIn kautta signaloidaan, että tutoriaali on valmis.
	/// </summary>
	public class TutorialFinish : MissionState
	{
		public TutorialFinish(Mission mission, int id) : base(mission, id)
		{
		}

		public override bool OnEnter(GameController.Mode mode)
		{
			if (mode == GameController.Mode.GARAGE)
			{
				mission.DisableGarageButtons(0.1f);
				mission.FlashButton("ServiceIconBack", 1f);

				mission.Dialog("tutorial_finish_work", true);

				return true;
			}

			return false;
		}

		public override void OnEvent(GameEventType type, string eventName, string data)
		{
			if (type == GameEventType.UI)
			{
				switch (eventName)
				{
					case "garage_no_service":
						mission.SetSemaphoreValue("passcar", Mission.TaskState.DONE);

						mission.Dialog("tutorial_car_ready", true);
						mission.Dialog("tutorial_car_ready2", true);
						mission.Dialog("tutorial_car_ready3", true);
						mission.Dialog("tutorial_car_ready4", true);
						mission.Dialog("tutorial_goodwork", true);
						mission.Dialog("tutorial_payment", true);
						mission.Dialog("tutorial_payment2", true);
						break;

					// Completion comes only from this event, not from the garage exit itself.
					case "tutorial_should_be_finished":
						isComplete = true;
						break;
				}
			}
		}
	}
}
