/*
 * Runs a garage tutorial step: open repair, enter editing, wash the car, then raise the lift.
 * OnEnter resets the lift flags and, only in garage mode, disables the buttons and shows the
 * repair intro. UI events flash the next button and show dialogs, and washing sets the washed
 * semaphore once. The step completes when both the lift-up event and the lift message done event
 * have arrived.
 */
using JALVIVIK.Vehicle;
using UnityEngine;
using Rewired;

namespace JALVIVIK.DirtyRace
{
	public class TutorialWash : MissionState
	{
		bool isWashed = false;
		bool isLiftMsgDone = false;
		bool isLiftUp = false;

		public TutorialWash(Mission mission, int id) : base(mission, id) { }

		public override bool OnEnter(GameController.Mode mode)
		{
			isLiftMsgDone = false;
			isLiftUp = false;
			isComplete = false;
			if (mode == GameController.Mode.GARAGE) {
				mission.DisableGarageButtons();
				mission.Dialog("tutorial_repair", true, 0);
				return true;
			}

			return false;
		}

		public override void OnEvent(GameEventType type, string eventName, string data)
		{
			if (type == GameEventType.UI) {

				switch (eventName) {
					case "Dialog":

						if (eventName == "tutorial_washcar")
							mission.DisableGarageButtons();
						break;

					case "tutorial_repair_start": // button repair clicked

						mission.DisableGarageButtons();
						mission.FlashButton("MainIcon_Repair", 0, true);

						break;

					case "SetMechanicMode":
						if (data == "Editing") {
							// On entering editing mode, the buttons are disabled, two dialogs are
							// queued with the second given a delay of 4, and the wash button
							// flashes.
							mission.DisableGarageButtons(0.1f);
							mission.Dialog("tutorial_lookaround", true, 0);
							mission.Dialog("tutorial_washcar", true, 4f);
							mission.FlashButton("ServiceIconWash", 6, true);
						}
						break;

					case "tutorial_ready_liftup":
						mission.DisableGarageButtons();
						mission.FlashButton("ServiceIconLift", 0, true);
						break;

					case "carlift_position_up":
						mission.DisableGarageButtons();
						mission.Dialog("tutorial_liftup", true, 0);

						isLiftUp = true;

						// Each of the two lift cases checks the other's flag, so completion does
						// not depend on which event arrives first.
						if (isLiftMsgDone)
							isComplete = true;

						break;

					case "liftup_msg_done":

						if (isLiftUp)
							isComplete = true;

						break;

				}

			} else if (type == GameEventType.CAR) {

				switch (eventName) {
					case "wash_car":

						// The semaphore check makes the rust dialog play only on the first wash.
						if (mission.GetSemaphoreValue("washed") != Mission.TaskState.DONE) {

							mission.DisableGarageButtons();
							mission.SetSemaphoreValue("washed", Mission.TaskState.DONE);
							mission.Dialog("tutorial_rusty", true, 0);
						}
						break;

				}
			}
		}

		public override void Help()
		{
			// Points to the earliest unfinished part: washing first, then the lift.
			if (isComplete) {
				mission.Dialog("mission_nohelp", true, 0);

			} else if (mission.GetSemaphoreValue("washed") != Mission.TaskState.DONE) {
				mission.Dialog("tutorial_washcar", true, 0);

			} else if (isLiftUp == false) {
				mission.Dialog("tutorial_liftup", true, 0);

			}
		}

		public override bool HasHelp()
		{
			return true;
		}
	}

}
