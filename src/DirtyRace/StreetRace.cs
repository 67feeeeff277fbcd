/*
 * Runs a one-on-one street race against a single opponent picked by GetOpponent. OnEnable hides
 * the track, and it cancels the race when no suitable opponent is found. InitRace keeps only the
 * player and that opponent, RaceReady shows the track and starts the countdown, and StartRace
 * enables the start line. NewLap decides the winner; if the opponent finishes first, endTimer
 * gives the player ten seconds before Update calls FinishRace. The bet comes from the dialog built
 * in StartDialog and is set through SetMode.
 */
using UnityEngine;
using JALVIVIK.Vehicle;
using System.Collections.Generic;

namespace JALVIVIK.DirtyRace {
	public class StreetRace : Race {
		public string[] bossList;
		public GameObject objects;
		public float money1st;
		public float money2nd;
		public float money3rd;
		protected Driver npc;
		private bool raceInited = false;
		/// <summary>
		/// Deadline in Time.time seconds for the player to finish after the opponent has; -1 means
		/// no deadline is pending.
		/// </summary>
		private float endTimer = -1;

		protected override void OnEnable() {
			base.OnEnable();

			mode = Mode.STREETRACE;
			player.result.mode = mode;
			bet = 0;
			this.npc = GetOpponent();

			if (npc == null) {
				GM.Instance.Dialog("Charlie", "car_is_not_suitable");
				GM.Instance.Event(GameEventType.RACE, "Cancel");
				return;
			}

			SetVisibility(false);
			raceInited = false;

			if (npc != null) {
				InitParkingMode(new string[]{ npc.Id });

				if (player.IsFriend(npc.Id)) {
					// The clone suffix is stripped and the name lowercased, e.g. "Track(Clone)"
					// becomes "track", to build the dialog key.
					string trackId = this.name.Replace("(Clone)", string.Empty).ToLower();
					string key = string.Format("dialog.{0}.text", trackId);

					if (I18n.Instance.ContainsKey(key)) {
						// The friend event fires only when a dialog text exists for this track,
						// after a random delay of 2 to 15 seconds.
						float delay = UnityEngine.Random.Range(2f, 15f);
						GM.Instance.Event(GameEventType.UI, "StreetRaceFriend", npc.Id + "," + trackId, delay);
					}
				}
			}
		}

		public override void Update() {
			base.Update();

			// Also requires raceInited and a stopTime of 0, so the deadline only acts after
			// InitRace and while stopTime is 0.
			if (raceInited && endTimer != -1 && stopTime == 0 && (endTimer < Time.time)) {
				FinishRace(0);
			}
		}

		protected Driver GetOpponent() {
			Driver driver = null;

			// try to get a boss
			if (bossList.Length > 0 && UnityEngine.Random.Range(0, 2) == 0) {
				List<string> driverList = new List<string>(bossList);
				GM.Randomize(driverList);

				foreach (string driverId in driverList) {
					driver = GM.Instance.GetDriver(carType, driverId, true);

					if (driver != null) {
						// only use certain bosses if they havn't been beaten up yet...
						if (!GM.Instance.trackBosses.Contains(driverId) || GM.Instance.trackBosses.Contains(driverId) && Profile.Instance.beatenUpRacers.Contains(driverId)) {
							if (ValidateCar(driver)) {
								return driver;
							}
						}
					}
				}
			}

			driver = null;

			// Loops until a driver passes ValidateCar, at most 500 tries. REVHEAD drivers are
			// rejected until the player has beaten them up. If none passes, null is returned.
			int tries = 0;
			while (driver == null && tries++ < 500) {
				string[] drivers = GM.Instance.GetDriverNames(1, driverSkill);
				driver = GM.Instance.GetDriver(carType, drivers[0], false);

				if (!ValidateCar(driver) || driver.Skill == Driver.Skills.REVHEAD && !Profile.Instance.beatenUpRacers.Contains(drivers[0])) {
					driver = null;
				}
			}

			return driver;
		}

		private void SetVisibility(bool flag) {
			if (waypoints != null) {
				waypoints.SetActive(flag);
			}

			if (minimap != null) {
				minimap.gameObject.SetActive(flag);
			}

			if (waypoints != null) {
				waypoints.SetActive(flag);
			}

			if (centerLine != null) {
				centerLine.SetActive(flag);
			}

			if (objects != null) {
				objects.SetActive(flag);
			}

			EnableCheckpoints(flag);

			// Any visibility change also cancels a pending finish deadline.
			endTimer = -1;
		}

		private void EnableCheckpoints(bool flag) {
			if (checkpoints != null) {
				foreach(Checkpoint cp in checkpoints) {
					cp.gameObject.SetActive(flag);
				}
			}
		}

		protected override void InitRace() {
			if (npc == null) {
				GM.Instance.Dialog("charlie", "car_is_not_suitable");
				GM.Instance.Event(GameEventType.RACE, "Cancel");
			}

			if (drivers != null) {
				// Every driver but the player and the opponent is removed from the game, and the
				// list is emptied.
				foreach (Driver driver in drivers) {
					if (driver != player && driver != npc) {
						GM.Instance.RemoveDriver(driver);
					}
				}

				drivers.Clear();
			}

			if (raceHUD == null) {
				raceHUD = GM.Instance.AddHud("StreetRaceInfo");
			}

			player.nextCheckpoint = GetStartLine();
			player.checkpointCount = 0;
			player.SetWaypoints(waypoints);
			player.Midline = Midline.ToArray();
			player.trackType = trackType;
			player.result.mode = Mode.STREETRACE;

			// npc always +1
			InitDriver(1, npc);
			InitDriver(2, player);

			player.result.otherCar = npc.DefaultCar;
			player.result.otherDriver = npc.Id;

			// Every TriggerOnSpot child is deactivated once the race is set up.
			TriggerOnSpot[] triggers = GetComponentsInChildren<TriggerOnSpot>();

			if (triggers != null) {
				foreach (TriggerOnSpot trigger in triggers) {
					trigger.gameObject.SetActive(false);
				}
			}

			// raceInited lets Update start checking endTimer.
			raceInited = true;
			raceHUD.SetActive(true);
		}

		protected override void RaceReady () {
			this.SetVisibility(true);

			if (this.minimap != null) {
				this.minimap.gameObject.SetActive(true);
			}

			// The start line's collider stays off during the countdown and is enabled again in
			// StartRace.
			StartLineSetActive(false);
			StartCountDown();
		}

		protected override void StartRace () {
			base.StartRace();
			this.SetVisibility(true);
			StartLineSetActive(true);
		}

		protected override void RestartRace() {
			base.RestartRace();

			if (raceHUD != null) {
				StreetRaceInfoHUD info = raceHUD.GetComponent<StreetRaceInfoHUD>();

				if (info) {
					// Resets the HUD's result, which NewLap sets to the player's last lap time at
					// the finish.
					info.result = -1;
				}
			}

			player.result.otherCar = npc.DefaultCar;
			player.result.otherDriver = npc.Id;

			// Checkpoints and start line stay off until RaceReady and StartRace switch them on
			// again.
			EnableCheckpoints(false);
			StartLineSetActive(false);
		}

		protected override void RaceCleanup() {
			GM.Instance.RemoveDriver(npc);
		}

		protected override void NewLap(Driver driver) {
			if (driver.laptimeStart == 0) {
				driver.laptimeStart = GM.Instance.Time;
				return;
			}

			float laptime = driver.result.laps.Count == 0 ? GM.Instance.Time - startTime : driver.Laptime;
			driver.result.mode = Mode.STREETRACE;
			driver.result.time += laptime;
			driver.result.AddLap(laptime);

			if (driver.result.laps.Count == numberOfLaps) {
				driver.AI = AIMode.Finish;
				driver.result.finished = true;

				// laptimeText only for player
				if (driver == player) {
					StreetRaceInfoHUD info = raceHUD.GetComponent<StreetRaceInfoHUD>();
					if (info) {
						info.result = laptime;
					}
				}

				// Finishing first gives the player position 1 and twice the bet; finishing after
				// the opponent keeps the positions set when the opponent finished and adds no
				// money.
				if (driver == player) {
					if (!npc.result.finished) {
						player.result.position = 1;
						npc.result.position = 2;
						player.result.money = bet * 2f;
					}

					endTimer = -1;
					FinishRace(1f);
				} else if (driver == npc && !player.result.finished) {
					npc.result.position = 1;
					player.result.position = 2;
					GM.Instance.Message("message.race.ends_in_10sec");
					// For example, an opponent finishing at Time.time 100 sets the deadline to
					// 110; if the player finishes before then, the player branch clears it.
					endTimer = Time.time + 10f;
				}
			}

			driver.laptimeStart = GM.Instance.Time;
		}

		protected override void StartDialog() {
			if (npc != null && GM.Instance.gameController != null) {
				CameraManager.Instance.Init("Race", CameraManager.CMMode.Drive, GM.Instance.Player.car);
				CameraManager.Instance.SetCamera(Profile.driveCamera);
				GM.Instance.Player.AI = Vehicle.AIMode.Stop;

				// prepare choices for accepting race
				string prefix = "dialog." + RaceManager.Instance.TrackID + ".streetrace_bet";
				I18n.Instance.Set(prefix + ".action_event1", "accept_bet_high");
				I18n.Instance.Set(prefix + ".action_event2", "accept_bet_med");
				I18n.Instance.Set(prefix + ".action_event3", "accept_bet_low");
				I18n.Instance.Set(prefix + ".action_text1", I18n.Currency(money1st));
				I18n.Instance.Set(prefix + ".action_text2", I18n.Currency(money2nd));
				I18n.Instance.Set(prefix + ".action_text3", I18n.Currency(money3rd));
				GM.Instance.Dialog(npc.Name, RaceManager.Instance.TrackID + ".streetrace_bet", true);
			}
		}

		protected override bool SetMode(string mode) {
			// These cases match the action events set in StartDialog; until one is chosen the bet
			// stays at 0, as set in OnEnable.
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

		// enables or disables the collider of the start line checkpoint
		private void StartLineSetActive(bool value) {
			if (checkpoints.Count > 0) {
				BoxCollider collider = checkpoints[0].GetComponent<BoxCollider>();
					
				if (collider != null) {
					collider.enabled = value;
				}
			}
		}

		private void FinishRace (float delay) {
			player.AI = AIMode.Finish;
			GM.Instance.Event(GameEventType.RACE, "Stop", null, delay);
			GM.Instance.Message("message.race_finished");
			player.ApplyLastResult(false);
			// Clearing endTimer keeps Update from calling FinishRace a second time.
			endTimer = -1;
		}
	}
}
