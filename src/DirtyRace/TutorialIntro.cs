/*
 * First tutorial state. In the garage it sets the mission client, disables the buttons and offers
 * the tutorial. Starting completes the state and accepts the mission; cancelling finishes the
 * mission and re-enables saving.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
	/// <summary>
	/// Pelaaja hyväksyy tutoriaalin.
	/// </summary>
	public class TutorialIntro : MissionState
	{
		public TutorialIntro(Mission mission, int id) : base(mission, id)
		{
		}

		public override bool OnEnter(GameController.Mode mode)
		{
			if (mode == GameController.Mode.GARAGE)
			{
				mission.client = "charlie";
				mission.DisableGarageButtons();
				mission.Dialog("tutorial", true);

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
					case "tutorial_start":
						isComplete = true;
						mission.Accept();
						break;

					case "tutorial_cancel":
						mission.Finish(true);
						GM.Instance.Event(GameEventType.UI, "enable_save", "true");
						break;
				}
			}
		}
	}
}
