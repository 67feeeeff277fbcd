/*
 * Runs a one-on-one challenge race between the player and a single opponent driver. OnEnable
 * resets the player's result for this event and picks the opponent, either from the active race
 * mission or from RaceManager. If no opponent is found, it cancels the race with a message.
 * InitRace then removes every other driver and seats the opponent and the player in slots 1 and 2.
 * StartDialog offers either a car-for-car challenge or a cash bet whose three amounts come from
 * localized event keys, and SetMode turns the chosen dialog action into the bet. NewLap records
 * lap times and, when the first of the two finishes, sets positions and the player's prize money.
 */
using UnityEngine;
using JALVIVIK.Vehicle;
using System.Collections.Generic;
using System;
using System.Globalization;

namespace JALVIVIK.DirtyRace
{
	public class Challenge : Race
	{
		public enum ChallengeMode { CASH, CAR };

		/// <summary>
		/// CAR when the race is for the opponent's car, CASH when it is for money; GetOpponent and
		/// StartDialog can change it before the race starts.
		/// </summary>
		protected ChallengeMode challengeMode;
		public string[] bossList;

		protected Driver npc;
		protected CarLogic playerCar;

		/// <summary>
		/// Bet amounts parsed in StartDialog from the event's bet_high, bet_med and bet_low
		/// strings; SetMode copies one of them into bet.
		/// </summary>
		private float money1st;
		private float money2nd;
		private float money3rd;

		public ChallengeMode ActiveChallengeMode { get { return challengeMode; } set { challengeMode = value; } }

		protected override void OnEnable()
		{
			base.OnEnable();

			mode = Mode.CHALLENGE;

			// Instantiated objects carry a "(Clone)" suffix, so stripping it gives the event id: a
			// clone named X(Clone) yields X.
			string id = gameObject.name.Replace("(Clone)", string.Empty);
			player.result.Reset(id, mode);
			player.result.mode = mode;
			player.result.position = 0;
			player.result.driver = player.Name;
			player.result.trackID = RaceManager.Instance.TrackID;

			// Get NPC to match
			if (IsRaceMission()) {
				// Inside a race mission, the mission fixes both the opponent and the car type, and
				// only its first opponent is used.
				RaceMission rm = (RaceMission)MissionControl.Instance.Mission;
				npc = rm.opponents[0];
				carType = rm.carTypeForEvent;
			} else {
				// Otherwise the first driver returned by RaceManager is the opponent.
				npc = RaceManager.Instance.GetOpponent(this,null)[0];
			}
			// With no opponent, the race is cancelled through a RACE Cancel event, which Drive
			// answers by switching back to drive mode, and the boss parking setup below is
			// skipped.
			if (npc == null) {
				GM.Instance.Message("message.car_is_not_suitable", 0f);
				GM.Instance.Event(GameEventType.RACE, "Cancel", string.Empty, 0f);
				return;
			}
			
			// An opponent without a car is given one through SetActiveCar before InitRace compares
			// cars against npc.car.
			if (npc.car == null) {
				npc.SetActiveCar(null, false, new Vector3(), new Quaternion(), true);				
			}

			// Bosses in bossList are set up in parking mode here; InitRace removes those drivers
			// again when the race begins.
			if (bossList.Length > 0) {
				InitParkingMode(bossList);
			}
		}

		protected override void OnDisable()
		{
			base.OnDisable();

			// The opponent is removed from the game manager along with the race object, so it does
			// not stay in the world after the race.
			if (npc != null) {
				GM.Instance.RemoveDriver(npc);
			}
		}

		protected override void InitRace()
		{
			// Every driver other than the player and the opponent is removed and the list emptied,
			// so only these two are initialised below.
			if (drivers != null) {
				foreach (Driver drv in drivers) {
					if (drv != player && drv != npc) {
						// The parked boss shares the racing boss's car: it stays for the race.
						if (drv.car == npc.car) {
							drv.car = null;
						}
						GM.Instance.RemoveDriver(drv);
					}
				}
				drivers.Clear();
			}

			if (raceHUD == null) {
				raceHUD = GM.Instance.AddHud("RaceInfo");
			}

			// The player's car is captured here; the next checkpoint is reset to the start line
			// and the checkpoint counter to zero.
			playerCar = player.car;
			player.nextCheckpoint = GetStartLine();
			player.checkpointCount = 0;
			player.SetWaypoints(waypoints);
			player.Midline = Midline.ToArray();
			player.trackType = trackType;

			mode = Mode.CHALLENGE;

			// The opponent takes slot 1 and the player slot 2.
			InitDriver(1, npc);
			InitDriver(2, player);

			// The result records which car and driver the player raced against; StartRace and
			// RestartRace set these again.
			player.result.otherCar = npc.DefaultCar;
			player.result.otherDriver = npc.Id;

			raceHUD.SetActive(true);
		}

		protected override void StartRace()
		{
			if (npc != null) {
				player.result.otherCar = npc.DefaultCar;
			}

			base.StartRace();
		}

		protected override void RestartRace()
		{
			base.RestartRace();

			player.result.otherCar = npc.DefaultCar;
			player.result.otherDriver = npc.Id;
		}

		protected override void NewLap(Driver driver)
		{
			// The first crossing only starts the lap clock: a laptimeStart of 0 means timing has
			// not begun, so no lap is counted yet.
			if (driver.laptimeStart == 0) {
				driver.laptimeStart = GM.Instance.Time;
				return;
			}

			// The first recorded lap is measured from the race startTime and later ones by
			// driver.Laptime; for example, with startTime 10 and the crossing at 72.5, the first
			// lap is 62.5.
			float lapTime = (driver.result.laps.Count == 0) ? GM.Instance.Time - startTime : driver.Laptime;

			driver.result.mode =  Mode.CHALLENGE;


			driver.result.time += lapTime;
			driver.result.AddLap(lapTime);
			// On completing numberOfLaps laps, the driver switches to the Finish AI; positions are
			// set only for whoever finishes while the other has not.
			if (driver.result.laps.Count == numberOfLaps) {

				driver.AI = AIMode.Finish;
				driver.result.finished = true;

				if (driver == player && npc.AI != AIMode.Finish) {

					player.result.position = 1;
					npc.result.position = 2;

					// Prize rules in order: a car race or the prize "car" pays no money; an empty
					// prize pays twice the bet; a prize containing % pays that share of the first
					// driver's car sell price (for example, "25%" of 8000 gives 2000); otherwise
					// the prize text itself is the amount.
					if (challengeMode == ChallengeMode.CAR || prize == "car") {
						GM.Instance.MessageWithParam<string>("message.you_win_a_car_from", npc.Name, 0f);
						player.result.money = 0;

					} else if (string.IsNullOrEmpty(prize)) {
						player.result.money = bet * 2;

					} else if (prize.Contains("%")) {
						player.result.money = (float.Parse(prize.Replace("%", string.Empty)) / 100f) * drivers[0].car.SellPrice;
					} else {
						player.result.money = float.Parse(prize, CultureInfo.InvariantCulture);
					}

				} else if (driver == npc && player.AI != AIMode.Finish) {

					npc.result.position = 1;
					player.result.position = 2;

					if (challengeMode == ChallengeMode.CAR) {
						GM.Instance.MessageWithParam<string>("message.2nd_place_losecar", npc.Name, 0f);
					}
				}

				// Only the player's finish stops the race and shows the finish message; if the
				// opponent finishes first, this only sets the positions.
				if (driver == player) {
					driver.result.finished = true;
					GM.Instance.Event(GameEventType.RACE, "Stop", null, 1f);
					GM.Instance.Message("message.race_finished", 0f);
				}
			}

			// Restarts the lap clock for the next lap.
			driver.laptimeStart = GM.Instance.Time;
		}

		protected Driver GetOpponent()
		{
			Driver drv = null;

			// The player's stored result for this event decides whether the first boss is forced.
			RaceResult lastResult = player.GetRaceResult(player.result.Key);

			// With no previous win on this track and a non-empty boss list, the first boss is always
			// picked and the race is for the car.
			if (bossList.Length > 0 && (lastResult == null || (lastResult != null && lastResult.position != 1))) {

				drv = GM.Instance.GetDriver(carType, bossList[0], true); // boss first

				challengeMode = ChallengeMode.CAR; // has to.
			} else {
				// Otherwise a boss is tried half the time, since Random.Range(0, 2) returns 0 or
				// 1. The bosses are shuffled, and the first one that is not a track boss, or is a
				// track boss the player has already beaten, and whose car validates is returned.
				// The race is for cash if that boss's default car is already among the player's
				// prize cars.
				if (UnityEngine.Random.Range(0, 2) == 0 && bossList.Length > 0) { // boss 50% of the times

					List<string> list = new List<string>(bossList);
					GM.Randomize(list);

					foreach (string boss in list) {

						if (GM.Instance.trackBosses.Contains(boss) == false || (GM.Instance.trackBosses.Contains(boss) && Profile.Instance.beatenUpRacers.Contains(string.Format("drivers.{0}.name", boss)))) {

							drv = GM.Instance.GetDriver(carType, boss, true); // boss first

							if (drv != null && ValidateCar(drv)) {
								challengeMode = Profile.Instance.prizeCars.Contains(drv.DefaultCar) ? ChallengeMode.CASH : ChallengeMode.CAR;
								return drv;
							}
						}

					}

				}

				// Fallback: random names at driverSkill are drawn until one yields a driver whose
				// car validates; REVHEAD drivers are also rejected unless the beatenUpRacers check
				// passes. The loop keeps drawing until a driver passes.
				challengeMode = ChallengeMode.CASH;
				drv = null;

				while (drv == null) {
					string[] d = GM.Instance.GetDriverNames(1, driverSkill);
					drv = GM.Instance.GetDriver(carType, d[0], false);
					if (!ValidateCar(drv) || (drv.Skill == Driver.Skills.REVHEAD && !Profile.Instance.beatenUpRacers.Contains(string.Format("drivers.{0}.name", d)))) {
						drv = null;
					}
				}
			}

			return drv;
		}

		bool IsLocalBoss(string name)
		{
			foreach (string s in bossList) {
				if (s == name) {
					return true;
				}
			}

			return false;
		}

		protected override void StartDialog()
		{
			Debug.Log("STARTING DIALOG*********************************************");
			// Dialogs are shown only while the player has not finished.
			if (player.AI != AIMode.Finish) {

				if (this.challengeMode == Challenge.ChallengeMode.CAR) {

					// A full garage blocks a car race. On a first run (no stored result, or
					// position 0), a Revhead dialog is shown and the mode stays CAR. Otherwise,
					// the player's own dialog is shown and the race turns into a cash race.
					if (player.CarList.Count >= player.maxNumberOfCars) {

						RaceResult lastResult = player.GetRaceResult(player.result.Key);

						if (lastResult == null || (lastResult != null && lastResult.position == 0)) {
							GM.Instance.Dialog("Revhead", "no_place_to_win_car_firstrun", true, 0f);
						} else {
							GM.Instance.Dialog(player.Name, "no_place_to_win_car", true, 0f);
							this.challengeMode = ChallengeMode.CASH;
						}
					} else {

						if (npc != null && npc.car != null) {
							GM.Instance.Dialog(npc.Name, "challenge_car", true, 0f);
							// A car challenge carries no money bet.
							this.bet = 0f;
						}
					}
				}

				if (challengeMode == ChallengeMode.CASH && npc != null) {
					// Bet amounts come from localized strings under events.<track>_<event> and are
					// parsed with the invariant culture. They are then written into three dialog
					// actions, whose event names SetMode recognises.
					string key = string.Format("events.{0}_{1}", RaceManager.Instance.TrackID, gameObject.name.Replace("(Clone)", string.Empty));

					string h = I18nExtension.i18n(key + ".bet_high");
					money1st = float.Parse(h, CultureInfo.InvariantCulture);

					string m = I18nExtension.i18n(key + ".bet_med");
					money2nd = float.Parse(m, CultureInfo.InvariantCulture);

					string l = I18nExtension.i18n(key + ".bet_low");
					money3rd = float.Parse(l, CultureInfo.InvariantCulture);

					string prefix = "dialog." + RaceManager.Instance.TrackID + ".challenge_bet";

					I18n.Instance.Set(prefix + ".action_event1", "accept_bet_high");
					I18n.Instance.Set(prefix + ".action_event2", "accept_bet_med");
					I18n.Instance.Set(prefix + ".action_event3", "accept_bet_low");

					I18n.Instance.Set(prefix + ".action_text1", I18n.Currency(money1st));
					I18n.Instance.Set(prefix + ".action_text2", I18n.Currency(money2nd));
					I18n.Instance.Set(prefix + ".action_text3", I18n.Currency(money3rd));

					GM.Instance.Dialog(npc.Name, RaceManager.Instance.TrackID + ".challenge_bet", true, 0f);

				}
			}
		}

		protected override bool SetMode(string mode)
		{
			// Maps a bet dialog action to the matching amount; any other action name returns false
			// and leaves bet unchanged.
			switch (mode) {
				case "accept_bet_high":
					this.bet = this.money1st;
					return true;

				case "accept_bet_med":
					this.bet = this.money2nd;
					return true;

				case "accept_bet_low":
					this.bet = this.money3rd;
					return true;
				default:
					return false;
			}
		}

		public ChallengeMode GetChallengeMode()
		{
			return challengeMode;
		}
	}
}
