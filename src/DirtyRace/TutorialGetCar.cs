/*
 * Tutorial step where the player buys the required car from the newspaper, checks its info and
 * then opens the mission info. OnEnter and OnUpdate track the current mode and call RefreshUI on
 * entering the garage or parking, and dialog-done events re-run it. RefreshUI prompts the purchase
 * while there is no car, then the car check, then the mission info. The state completes when the
 * mission info is closed after it has been prompted.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
	/// <summary>
	/// Ostetaan herran auto newspaperista tarjouksia katsomalla, auton perustiedoista varmistutaan ja kehotetaan lukemaan messiamiinfot.
	/// </summary>
	public class TutorialGetCar : MissionState
	{
		public TutorialGetCar(Mission mission, int id) : base(mission, id)
		{
		}

		/// <summary>
		/// tirePressuresWasSet makes SetTires run once. carinfoShown is set by the car_info event
		/// and switches RefreshUI to the mission-info prompt, which in turn sets missiInfoShown.
		/// </summary>
		bool tirePressuresWasSet;
		bool carinfoShown;
		bool missiInfoShown;

		GameController.Mode mode;
		GameController.Mode prevMode;

		/// <summary>
		/// Returns an empty string when the mission lists no cars. buy_car compares this value with
		/// the bought car's id.
		/// </summary>
		public string TutorialCar
		{
			get
			{
				if (mission != null && mission.requiredCars != null && mission.requiredCars.Length > 0)
				{
					//Ad car ids can be e.g. "226.SomeCar_Coupe" or just "188"; use the part after the first dot when there is one.
					string[] split = mission.requiredCars[0].Split(new[] { '.' });
					string car = split.Length > 1 ? split[1] : split[0];
					return car;
				}

				return string.Empty;
			}
		}

		public override bool OnEnter(GameController.Mode newMode)
		{
			bool success = false;

			prevMode = GameController.Mode.NONE;
			mode = newMode;

			switch (mode)
			{
				case GameController.Mode.GARAGE:
				case GameController.Mode.PARKING:
					success = true;
					RefreshUI();
					break;
			}

			return success;
		}

		/// <summary>
		/// RefreshUI runs only when the mode changes. OnEnter resets prevMode to NONE, so the first
		/// update after entering refreshes once more.
		/// </summary>
		public override void OnUpdate(GameController.Mode mode)
		{
			if (mode != prevMode)
			{
				this.mode = mode;

				switch (mode)
				{
					case GameController.Mode.GARAGE:
					case GameController.Mode.PARKING:
						{
							RefreshUI();
							break;
						}
				}

				prevMode = mode;
			}
		}

		public override void OnEvent(GameEventType type, string eventName, string data)
		{
			if (type == GameEventType.CAR)
			{
				switch (eventName)
				{
					case "buy_car":
						// Only the tutorial car counts. Its plate is read from the player's car
						// Stats, and its ad is unmarked.
						if (TutorialCar == data)
						{
							mission.missionCar = data;

							JALVIVIK.Vehicle.Stats stats = (JALVIVIK.Vehicle.Stats)player.car.Get("Stats", "Root");
							if(stats != null)
							{
								mission.activeCarLicense = stats.NumberPlate;
							}

							mission.SetSemaphoreValue("purchased", Mission.TaskState.DONE);

							GM.Instance.Event(GameEventType.GAME, "tutorialcar_purchased", string.Empty);
							mission.MarkNewspaperAd(mission.requiredCars[0], false);
							mission.Dialog("tutorial_buycar_info", true);

						}
						break;
				}
			}
			else if (type == GameEventType.UI)
			{
				switch (eventName)
				{
					case "answer_buy_ad":
						mission.DisableGarageButtons();
						break;
					case "car_info":
						mission.DisableGarageButtons();
						mission.Dialog("tutorial_carinfo", true);
						carinfoShown = true;
						break;
					case "Show":
						// The mission-info dialog plays only once RefreshUI has prompted for it.
						if (data == "MissionInfo" && missiInfoShown)
						{
							mission.DisableGarageButtons();
							mission.Dialog("tutorial_missioninfo", true);
						}
						else if (data == "Newspaper") {
							mission.Dialog("tutorial_newspaper", true);
						}
						break;

					case "missioninfo_close":
						if (missiInfoShown)
						{
							isComplete = true;
						}
						break;

					case "newspaper_selected_item":
						break;

					//Nämä ovat läpipääsyjä. Palataan alkutilaan!
					case "tutorial_carinfo_done":
					case "tutorial_buycar_info_done":
					case "tutorial_intro_done":
					case "tutorial_already_has_car":
					case "mission_help":
						RefreshUI();
						break;

				}
			}
		}

		private void RefreshUI()
		{
			GameController.Mode mode = this.mode;
			switch (mode)
			{
				// Only the garage shows prompts here; parking accepts the mode but shows nothing.
				case GameController.Mode.GARAGE:
						if (player.car != null)
						{
							mission.DisableGarageButtons();
						if (!tirePressuresWasSet)
						{
							SetTires();
						}
						if (!carinfoShown) {
							mission.Dialog ("tutorial_checkcar", true);
							mission.FlashButton ("Button_Car", 0f);
						} else {
							mission.Dialog ("tutorial_checkmissioninfo", true);
							mission.FlashButton ("Button_Mission", 0f);
							missiInfoShown = true;
						}
					}
						else
						{
							mission.DisableGarageButtons();
							mission.MarkNewspaperAd(mission.requiredCars[0], true);
							mission.Dialog("tutorial_buycar", true);
							mission.FlashButton("MainIcon_Newspaper", 0f);
						}
					break;
			}
		}

		/// <summary>
		/// Sets pressure 0.3 on the tire in each of the four suspension mount slots that holds one;
		/// empty slots are skipped. It then records that this has been done, so RefreshUI runs it
		/// once.
		/// </summary>
		private void SetTires()
		{
			string[] removedSuspensionMountSlots = new string[] { "SuspensionMountFL", "SuspensionMountFR", "SuspensionMountRL", "SuspensionMountRR" };

			foreach (string s in removedSuspensionMountSlots)
			{
                JALVIVIK.Vehicle.Tire tire = (JALVIVIK.Vehicle.Tire)player.car.Get("Tire", s);

				if (tire != null)
				{
					tire.Pressure = 0.3f;
				}
			}

			tirePressuresWasSet = true;
		}

		public override void Help()
		{
			if (isComplete)
			{
				mission.Dialog("mission_nohelp", true);
			}
			else
			{
				if (player.car != null)
				{
					mission.Dialog("tutorial_checkcar", true);
					mission.FlashButton("Button_Car", 0f);
				}
				else
				{
					mission.Dialog("tutorial_buycar", true);
					mission.FlashButton("MainIcon_Newspaper", 0f);
				}
			}
		}


		public override bool HasHelp()
		{
			return true;
		}
	}
}
