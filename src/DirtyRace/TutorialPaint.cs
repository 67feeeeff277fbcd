/*
 * Tutorial step for painting the car. In the garage it queues the paint dialogs and flashes the
 * paint service, and a Check of Paint highlights the color and pay buttons. The paint_car event
 * sets painted and completes the state. The localized negative answer of the lose-paint popup is
 * cached on entry, so a UI event carrying it re-flashes the paint service.
 */
using UnityEngine;

using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
	/// <summary>
	/// Uusi ulkonäkö autolle - maalataan.
	/// </summary>
	public class TutorialPaint : MissionState
	{
		public TutorialPaint(Mission mission, int id) : base(mission, id)
		{
		}

		private string paintPopup_answer_negative;

		public override bool OnEnter(GameController.Mode mode)
		{
			isComplete = false;

			if (mode == GameController.Mode.GARAGE)
			{
				mission.DisableGarageButtons();
				mission.Dialog("tutorial_paint", true);
				mission.Dialog("tutorial_paint2", true);
				mission.Dialog("tutorial_paint3", true);
				mission.Dialog("tutorial_paint4", true);
				mission.EnableButton("MainIcon_Repair", 0f);

				mission.FlashButton("ServiceIconPaint", 0f);

				paintPopup_answer_negative = I18nExtension.i18n("garage.losepaint.lose");

				return true;
			}

			return false;
		}

		public override void OnEvent(GameEventType type, string eventName, string data)
		{
			if (type == GameEventType.UI)
			{
				// Any UI event whose data equals that answer is handled here, before its event
				// name is looked at.
				if (data == paintPopup_answer_negative)
				{
					mission.FlashButton("ServiceIconPaint", 0f);
					return;
				}

				switch (eventName)
				{
					case "Check":
						if (data == "Paint")
						{
							mission.DisableGarageButtons();
							mission.Dialog("tutorial_paint_choose", true);
							mission.FlashButton("ButtonBodyColor", 1f);
							mission.FlashButton("ButtonPay", 1f);
						}
						break;

					// Returning to mechanic mode restores the repair button and the paint hint.
					case "SetMechanicMode":
						mission.EnableButton("MainIcon_Repair", 0f);
						mission.FlashButton("ServiceIconPaint", 0f);
						break;

				}
			}
			else if (type == GameEventType.CAR)
			{
				switch (eventName)
				{
					case "paint_car":
						mission.SetSemaphoreValue("painted", Mission.TaskState.DONE);
						mission.DisableGarageButtons();
						mission.Dialog("tutorial_paint_done", true);
						isComplete = true;
						break;
				}
			}
		}

		public override void Help()
		{
			mission.Dialog("tutorial_paint", true);
			mission.FlashButton("ServiceIconPaint", 0f);
		}

		public override bool HasHelp()
		{
			return true;
		}
	}
}
