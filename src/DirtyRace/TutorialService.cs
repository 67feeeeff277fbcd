/*
 * Runs one tutorial step in which the player services a car in the garage: oil, water, all four
 * tire pressures and the ignition timing. OnEnter resets the flags, reads the car's state through
 * CheckStatus and subscribes to car updates; it returns true and shows the intro dialog only in
 * garage mode. Car events mark each item fixed when its value reaches the target, and RefreshUI
 * flashes the buttons for whatever is still left. Once oil, tires and water are done, the engine
 * test is requested, and fixing the timing completes the step and sets the servicedone semaphore.
 */
using JALVIVIK.Vehicle;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
	public class TutorialService : MissionState
	{
		/// <summary>
		/// Each fixed flag becomes true once that item meets its target; isStarted stays false
		/// until the player begins, and until then RefreshUI flashes only the repair icon.
		/// </summary>
		bool fixedOil, fixedWater, fixedTire, fixedTiming, isStarted;

		public TutorialService(Mission mission, int id) : base(mission, id) { }

		public override bool OnEnter(GameController.Mode mode)
		{
			isStarted = false;
			fixedOil = false;
			fixedWater = false;
			fixedTire = false;
			fixedTiming = false;
			isComplete = false;

			CheckStatus();

			// Subscribed before the mode check, so this also happens when OnEnter returns false;
			// OnExit unsubscribes.
			CarLogic.OnUpdateEvent += UpdateCarEvent;

			if (mode == GameController.Mode.GARAGE) {

				mission.Dialog("tutorial_service", true, 0);

				RefreshUI();

				return true;
			}

			return false;
		}

		public override void OnExit(GameController.Mode mode)
		{
			CarLogic.OnUpdateEvent -= UpdateCarEvent;
		}

		void UpdateCarEvent(int carId, UpdateCommand command, float value, VComponent component, SubSystem subsystem)
		{

			// A Notify update with value 2 leads to a refresh; while the timing is still off, the
			// player is also told the engine is running.
			if (command == UpdateCommand.Notify && value == 2f) {

				if (!fixedTiming) {
					GM.Instance.Dialog("Charlie", "tutorial_engine_running", true, 0);
				}

				RefreshUI();
			}
		}


		void CheckStatus()
		{
			if (player.car == null)
				return;

			float oilModMin = 0.98f;
			Oil oil = (Oil)player.car.Get("Oil", "Root");
			// Oil counts as fixed only with exactly 5 units and a modifier above 0.98, so 0.99
			// passes and 0.98 does not.
			fixedOil = oil != null && oil.Modifier > oilModMin && oil.Amount == 5f;

			Water water = (Water)player.car.Get("Water", "Root");
			fixedWater = water != null && water.Amount == 5f;

			fixedTire = CheckTires();

			Ignition ignition = (Ignition)player.car.Get("Ignition", "Root");
			fixedTiming = ignition != null && ignition.Modifier == 1f;

			// it is started if no one is fixed
			isStarted = fixedOil == false && fixedWater == false && fixedTire == false && fixedTiming == false;

			CheckIfDone();
		}

		void CheckIfDone()
		{
			// All four items must be fixed; the step is then complete and the servicedone task is
			// set to DONE.
			if (fixedOil && fixedWater && fixedTire && fixedTiming) {

				isComplete = true;

				mission.SetSemaphoreValue("servicedone", Mission.TaskState.DONE);
			}

		}

		bool CheckTires()
		{
			string[] parts = new string[] {
				"SuspensionMountFL",
				"SuspensionMountFR",
				"SuspensionMountRL",
				"SuspensionMountRR"
			};

			// Fails on the first mount that has no tire or a pressure outside 2.0 to 3.0
			// inclusive, such as 1.9 or 3.1; it passes only when all four are in range.
			foreach (string part in parts) {
				Tire t = (Tire)player.car.Get("Tire", part);
				if (t == null) {
					return false;
				}
				if ((t != null && (t.AirPressure < 2.0f || t.AirPressure > 3.0f))) {
					// Bad tiring
					return false;
				}
			}
			return true;
		}

		public override void OnEvent(GameEventType type, string eventName, string data)
		{

			if (type == GameEventType.UI) {
				switch (eventName) {
					case "Check":
{
							if (data == "Oil") {
								mission.Dialog("tutorial_service_oil_dark", true, 0);
							}

							RefreshUI();
						}
						break;

					case "tutorial_service_start":
						isStarted = true;
						RefreshUI();
						break;

					case "tutorial_engine_test_ready":
						RefreshUI();
						break;
				}
			} else if (type == GameEventType.CAR) {

				switch (eventName) {
					case "full_oil_car":
					case "add_oil_car":

						// Data is the new amount, and only exactly 5 fixes the item; an item
						// already fixed is not checked again.
						if (!fixedOil && float.Parse(data) == 5f) {
							fixedOil = true;
							CheckIfDone();

							GM.Instance.Dialog("Charlie", "tutorial_service_oil_ok", true, 0f);
						}
						RefreshUI();
						break;

					case "add_air_car":

						// Tires are rechecked on the car itself rather than from data, so this
						// passes only once all four pressures are in range.
						if (!fixedTire && CheckTires()) {
							fixedTire = true;
							CheckIfDone();

							GM.Instance.Dialog("Charlie", "tutorial_service_tire_ok", true, 0f);
						}

						RefreshUI();
						break;

					case "add_water_car":

						if (!fixedWater && float.Parse(data) == 5f) {
							fixedWater = true;
							CheckIfDone();
						}

						RefreshUI();
						break;

					case "ignition_timing_car":

						// Timing is fixed when the reported value is exactly 1.
						if (!fixedTiming && float.Parse(data) == 1f) {
							fixedTiming = true;
							CheckIfDone();
							GM.Instance.Dialog("Charlie", "tutorial_engine_timing_ok", true, 0f);
						}

						RefreshUI();
						break;
				}
			}

			// True when everything except the timing is done, which makes every later car event
			// with the engine stopped ask for the engine test.
			bool readyToNextStep = fixedOil == true && fixedTire == true && fixedWater == true && fixedTiming == false;

			// All fixed. So let test the engine
			if (readyToNextStep && type == GameEventType.CAR && GM.Instance.Player.car.RPM == 0) {
				// Runs after every car event, not just the one that finished the last fix (not
				// after UI events: the buttons it disables raise them).
				mission.DisableGarageButtons();
				mission.Dialog("tutorial_engine_test", true, 0f);
			}

		}

		void RefreshUI()
		{	
			mission.DisableGarageButtons();
			if (isStarted == false) {
				mission.FlashButton("MainIcon_Repair", 0, true);

			} else {

				// With the timing fixed, the step is also completed here: the lift button flashes
				// and the car's ignition is switched off.
				if (fixedTiming) {
					mission.FlashButton("ServiceIconLift", 0, true);
					isComplete = true;
					mission.SetSemaphoreValue("servicedone", Mission.TaskState.DONE);

					if (player.car != null)
						player.car.Ignition = false;
				} else {

					// fix engine
					if (fixedTire && fixedOil && fixedWater) {

						// With the engine running, the spark button is offered; otherwise the
						// ignition button is offered so the player can start it.
						if (GM.Instance.Player.car.RPM > 0) {
							mission.FlashButton("ServiceIconSpark", 0, true);
						} else {
							mission.FlashButton("ServiceIconIgnition", 0, true);
						}
					}

					if (!fixedTire) {
						mission.FlashButton("ServiceIconAir", 0.1f, true);
					}

					if (!fixedOil) {
						mission.FlashButton("ServiceIconOil", 0.1f, true);
					}

					if (!fixedWater) {
						mission.FlashButton("ServiceIconWater", 0.1f, true);
					}

				}
			}
		}

		public override void Help()
		{
			// Refreshes the flags from the car first, then points to the first unfinished item in
			// the order tires, oil, water, timing.
			CheckStatus();

			if (!fixedTire) {
				mission.FlashButton("ServiceIconAir", 0.1f, true);
				mission.Dialog("tutorial_service2", true, 0);

			} else if (!fixedOil) {
				mission.FlashButton("ServiceIconOil", 0.1f, true);
				mission.Dialog("tutorial_service2", true, 0);

			} else if (!fixedWater) {
				mission.FlashButton("ServiceIconWater", 0.1f, true);
				mission.Dialog("tutorial_service2", true, 0);

			} else if (!fixedTiming) {

				if (GM.Instance.Player.car.RPM > 0) {

					mission.Dialog("tutorial_engine_running4", true, 0);
					mission.FlashButton("ServiceIconSpark", 0, true);

				} else if (fixedTiming == false) {

					mission.Dialog("tutorial_engine_test2", true, 0);
					mission.FlashButton("ServiceIconIgnition", 0f, true);
				}
			}
		}

		public override bool HasHelp()
		{
			return true;
		}
	}
}
