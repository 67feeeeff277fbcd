/*
 * Runs a speed trial in which each driver's top speed, sampled at checkpoints, decides the result.
 * With numberOfRacers at 1 the player races alone and picks a medal or practice trial through a
 * dialog answered by SetMode. With more racers the mode becomes DUEL, OnEnable picks the opponents
 * and a bet is chosen the same way. Checkpoint records each valid checkpoint's speed through
 * CheckpointSpeed and hands lap ends to NewLap, which sets positions and money. GetRaceResult
 * finally ranks all drivers with SpeedComparer.
 */
using UnityEngine;
using System.Globalization;
using System;
using JALVIVIK.Vehicle;
using System.Collections.Generic;

namespace JALVIVIK.DirtyRace {
public class SpeedLap : Race {
	public float speedLimit1st;
	public float speedLimit2nd;
	public float speedLimit3rd;
	public SpeedMode speedTrialMode;
	private float money1st;
	private float money2nd;
	private float money3rd;
	/// <summary>
	/// A value of 1 means a solo trial; any other value starts a duel with numberOfRacers - 1
	/// opponents.
	/// </summary>
	public int numberOfRacers = 1;

	public enum SpeedMode {
		NONE,
		PRACTICE,
		BRONZE,
		SILVER,
		GOLD,
		DUEL
	}

	protected override void OnEnable() {
		base.OnEnable();
		this.mode = Mode.SPEED;
		player.result.mode = this.mode;

		if (numberOfRacers == 1) {
			InitDriver(1, player);
		} else {
			speedTrialMode = SpeedMode.DUEL;
			List<string> racerIds = new List<string>();
			List<string> driversList = new List<string>();

			if (limitedRaceNpcList.Length > 0) {
				List<string> limitedNpcs = new List<string>(limitedRaceNpcList);
				GM.Randomize(limitedNpcs);

				foreach (string str in limitedNpcs) {
					// Only the text before the first comma is kept as the driver ID.
					driversList.Add(str.Split(',')[0]);
				}
			} else {
				string[] raceDrivers = GM.Instance.GetDriverNames(-1, this.driverSkill);

				foreach (string driverId in raceDrivers) {
					driversList.Add(driverId);
				}
			}

			foreach (string str in driversList) {
				Driver driver = null;
				Driver.CarType playerCarType = carType;

				if (limitedRaceNpcList.Length > 0) {
					playerCarType = GetLimitedCarType(str);
				}

				driver = GM.Instance.GetDriver(playerCarType, str, false);

				if (ValidateCar(driver)) {
					racerIds.Add(str);
				}

				// Each candidate is built only to test its car, then removed whether or not it
				// passed; InitParkingMode receives the IDs alone.
				GM.Instance.RemoveDriver(driver);

				// Stops at numberOfRacers - 1 accepted IDs, e.g. 2 for three racers; if the list
				// runs out first, fewer opponents are used.
				if (racerIds.Count == numberOfRacers - 1) {
					break;
				}
			}

			InitParkingMode(racerIds.ToArray());
		}

		updateResults = (speedTrialMode == SpeedMode.PRACTICE ? false : true);

		// This runs before the dialog picks a mode, so a solo trial still at its default NONE
		// shows the hint.
		if (speedTrialMode != SpeedMode.DUEL && speedTrialMode != SpeedMode.PRACTICE) {
			GM.Instance.Message("message.try_to_beat_the_speedlimit");
		}
	}

	private Skill GetDriverSkill() {
		return driverSkill;
	}

	protected override void InitRace() {
		if (raceHUD == null) {
			raceHUD = GM.Instance.AddHud("SpeedRaceInfo");
		}

		raceHUD.SetActive(true);
		// The player takes the last slot, pos = drivers.Count, and the others fill 1, 2, ... in
		// list order while skipping pos; if drivers holds the player and two opponents, they get 1
		// and 2 and the player gets 3.
		int pos = drivers.Count;

		if (numberOfRacers > 1) {
			int np = 1;

			foreach (Driver driver in this.drivers) {
				if (np == pos) np++;

				if (!driver.isPlayer) {
					InitDriver(np++, driver);
				}
			}
		}

		InitDriver(pos, player);
	}

	protected override void NewLap(Driver driver) {
		// The first crossing only starts the lap timer and counts no lap.
		if (driver.laptimeStart == 0) {
			driver.laptimeStart = GM.Instance.Time;
			return;
		}

		// The first counted lap is timed from the race's startTime, later laps through
		// driver.Laptime.
		float laptime = driver.result.laps.Count == 0 ? GM.Instance.Time - startTime : driver.Laptime;
		driver.result.time += laptime;
		driver.result.AddLap(laptime);
		driver.result.mode = Mode.SPEED;

		// In the medal modes the position is 0 unless the top speed so far beats that mode's
		// limit, e.g. SILVER with speedLimit2nd 120 and topSpeed 125.4 gives position 2; DUEL and
		// NONE leave it unchanged until the last lap.
		switch (speedTrialMode) {
			case SpeedMode.GOLD:
				driver.result.position = 0;

				if (driver.result.topSpeed > (speedLimit1st)) {
					driver.result.position = 1;
				}
				break;
			case SpeedMode.SILVER:
				driver.result.position = 0;

				if (driver.result.topSpeed > (speedLimit2nd)) {
					driver.result.position = 2;
				}
				break;
			case SpeedMode.BRONZE:
				driver.result.position = 0;

				if (driver.result.topSpeed > (speedLimit3rd)) {
					driver.result.position = 3;
				}
				break;
			case SpeedMode.PRACTICE:
				driver.result.money = 0;
				driver.result.position = 0;
				break;
		}

		if (driver.result.laps.Count == numberOfLaps) {
			driver.AI = AIMode.Finish;

			if (speedTrialMode == SpeedMode.GOLD || speedTrialMode == SpeedMode.SILVER || speedTrialMode == SpeedMode.BRONZE) {
				// A failed trial pays nothing; a met limit adds twice the bet, e.g. a bet of 500
				// pays 1000.
				if (driver.result.position > 3 || driver.result.position == 0) {
					driver.result.position = 0;
					driver.result.money = 0;
				} else {
					driver.result.money += bet * 2f;
				}

				driver.result.finished = true;
				GM.Instance.Message("message.race_finished");
			} else if (speedTrialMode == SpeedMode.PRACTICE) {
				driver.result.finished = true;
				GM.Instance.Message("message.race_finished");
			} else {
				// Duel rank is 1 plus the number of drivers with a strictly higher top speed, so
				// equal speeds share a position; with top speeds 150, 140 and 130 the 140 driver
				// gets 2.
				int position = 1;

				foreach (Driver opp in this.drivers) {
					if (opp.result.topSpeed > driver.result.topSpeed) position++;
				}

				driver.result.position = position;
			}

			driver.result.finished = true;

			// if the player has finished then stop the race for all AI drivers
			if (driver == player) {
				GM.Instance.Event(GameEventType.RACE, "Stop", null, 1f);
			}
		}

		driver.laptimeStart = GM.Instance.Time;
	}

	protected override void Checkpoint(string eventData) {
		if (checkpoints == null) {
			return;
		}

		// eventData is "car name,checkpoint event"; when several cars share a name, the last match
		// in drivers wins.
		string[] c = eventData.Split(',');
		Driver driver = null;

		for (int i = 0; i < drivers.Count; i++) {
			if (drivers[i].car != null && drivers[i].car.Name == c[0]) {
				driver = drivers[i];
			}
		}

		if (driver == null) {
			return;
		}

		// return if driver has finished
		if (driver.AI == AIMode.Finish) {
			return;
		}

		// A checkpoint counts only when it is the driver's next expected one; any other one just
		// warns the player while the race is running.
		if (checkpoints.Count > driver.nextCheckpoint && c[1] == checkpoints[driver.nextCheckpoint].Event) {
			CheckpointSpeed(driver);

			// play sound effect for player's correct checkpoint
			if (driver.AI == AIMode.Player) {
				AudioManager.Instance.PlaySound("sfx.race.checkPoint");
			}

			driver.checkpointCount++;

			// Reaching the start line or the last checkpoint ends a lap and sends the driver back
			// to the first checkpoint; every other checkpoint just advances the index.
			if (driver.nextCheckpoint != GetStartLine() && driver.nextCheckpoint != (checkpoints.Count - 1)) {
				driver.nextCheckpoint++;
			} else {
				NewLap(driver);
				driver.nextCheckpoint = GetFirstCheckpoint();

				GM.Instance.Event(GameEventType.RACE, "NewLap", driver.Name);
			}
		} else if (running && driver.AI == AIMode.Player) {
			GM.Instance.Message("message.checkpoint_missed");
		}
	}

		// stores the calculated speed to the checkpoint list
	private void CheckpointSpeed(Driver driver) {
		// Speed is rounded to two decimals, e.g. 123.456 becomes 123.46, and topSpeed only ever
		// sees these checkpoint samples.
		float speed = (Mathf.Round(driver.car.speed*100f)/100f);
		driver.result.checkpoints.Add(speed);
		driver.result.topSpeed = Mathf.Max(driver.result.topSpeed, speed);

		// return if driver has finished
		if (driver.AI == AIMode.Finish) {
			return;
		}

		// skip initial checkpoint speed report
		if (driver.result.laps.Count == 0 && driver.result.checkpoints.Count == 1) {
			return;
		}

		if (player == driver) {
			GM.Instance.Event(GameEventType.UI, "checkpoint_speed", speed.ToString());
		}
	}

	public override Driver[] GetRaceResult () {
		// Sorts a copy, then overwrites every driver's position with its rank, replacing the 0 or
		// medal positions that NewLap set.
		List<Driver> driverList = new List<Driver>(drivers);
		driverList.Sort(new SpeedComparer());

		for (int i=0; i < driverList.Count; i++) {
			driverList[i].result.position = i + 1;
		}

		return driverList.ToArray();
	}

	protected override void StartDialog() {
		if (numberOfRacers == 1) {
			if (speedTrialMode == SpeedMode.NONE) {
				GM.Instance.Player.AI = Vehicle.AIMode.Stop;
				GM.Instance.Dialog("Charlie", RaceManager.Instance.TrackID + ".speedtrial_select", true);
			}
		} else {
			GM.Instance.Player.AI = Vehicle.AIMode.Stop;

			string trackTag = string.Format("events.{0}_{1}", RaceManager.Instance.TrackID, this.gameObject.name);

			// initialize bet choices
			string earning = I18nExtension.i18n(trackTag + ".bet_high");
			// Bet amounts come from localized text parsed with invariant culture, so "1500.5"
			// reads as 1500.5 in any locale; text that is not a number makes float.Parse throw.
			money1st = float.Parse(earning, CultureInfo.InvariantCulture.NumberFormat);

			earning = I18nExtension.i18n(trackTag + ".bet_med");
			money2nd = float.Parse(earning, CultureInfo.InvariantCulture.NumberFormat);

			earning = I18nExtension.i18n(trackTag + ".bet_low");
			money3rd = float.Parse(earning, CultureInfo.InvariantCulture.NumberFormat);

			string prefix = "dialog." + RaceManager.Instance.TrackID + ".race_bet";
			// These action events carry the same names that SetMode's duel branch accepts.
			I18n.Instance.Set(prefix + ".action_event1", "accept_bet_high");
			I18n.Instance.Set(prefix + ".action_event2", "accept_bet_med");
			I18n.Instance.Set(prefix + ".action_event3", "accept_bet_low");
			I18n.Instance.Set(prefix + ".action_text1", I18n.Currency(money1st));
			I18n.Instance.Set(prefix + ".action_text2", I18n.Currency(money2nd));
			I18n.Instance.Set(prefix + ".action_text3", I18n.Currency(money3rd));
			GM.Instance.Dialog("Charlie", RaceManager.Instance.TrackID + ".race_bet", true, 1f);
		}
	}

	protected override bool SetMode(string mode) {
		if (numberOfRacers == 1) {
			string trackTag = string.Format("events.{0}_{1}", RaceManager.Instance.TrackID, this.gameObject.name);
			string earning = I18nExtension.i18n(trackTag + ".bet_high");
			money1st = float.Parse(earning, CultureInfo.InvariantCulture.NumberFormat);

			earning = I18nExtension.i18n(trackTag + ".bet_med");
			money2nd = float.Parse(earning, CultureInfo.InvariantCulture.NumberFormat);

			earning = I18nExtension.i18n(trackTag + ".bet_low");
			money3rd = float.Parse(earning, CultureInfo.InvariantCulture.NumberFormat);

			switch (mode) {
				case "gold":
					speedTrialMode = SpeedMode.GOLD;
					bet = money1st;
					GM.Instance.DialogWithParam<float>("Charlie", RaceManager.Instance.TrackID + ".speedtrial_accept", bet);
					break;
				case "silver":
					speedTrialMode = SpeedMode.SILVER;
					bet = money2nd;
					GM.Instance.DialogWithParam<float>("Charlie", RaceManager.Instance.TrackID + ".speedtrial_accept", bet);
					break;
				case "bronze":
					speedTrialMode = SpeedMode.BRONZE;
					bet = money3rd;
					GM.Instance.DialogWithParam<float>("Charlie", RaceManager.Instance.TrackID + ".speedtrial_accept", bet);
					break;
				case "practice":
					speedTrialMode = SpeedMode.PRACTICE;
					numberOfLaps = 1;
					bet = 0;
					break;
				default:
					return false;
			}

			return true;

		} else {

			// The duel branch reads money1st to money3rd, which in duel mode only StartDialog
			// fills, so StartDialog must run first or the bet is 0.
			switch (mode) {
				case "accept_bet_high":
					bet = money1st;
					return true;
				case "accept_bet_med":
					bet = money2nd;
					return true;
				case "accept_bet_low":
					bet = money3rd;
					return true;
				default:
					return false;
			}

		}
	}
}
}
