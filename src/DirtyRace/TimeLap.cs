/*
 * Runs a solo time trial. The player picks a medal or practice trial through a dialog answered by
 * SetMode, and NewLap compares each lap time with that mode's limit. CheckpointTime records split
 * times within the current lap and sends lap and split differences to the UI. When a lap turns out
 * to be the fastest, NewLap stores its splits in the result, so later laps are compared against
 * them.
 */
using UnityEngine;
using System.Globalization;
using System;
using JALVIVIK.Vehicle;
using System.Collections.Generic;

namespace JALVIVIK.DirtyRace {
public class TimeLap : Race {
	public float timeLimit1st;
	public float timeLimit2nd;
	public float timeLimit3rd;
	public TimetrialMode trialMode;
	/// <summary>
	/// Best lap time known at the previous lap start, used to show how much a new best lap improved
	/// on it.
	/// </summary>
	private float lastBestLaptime;

	/// <summary>
	/// Split times of the current lap, measured from driver.laptimeStart.
	/// </summary>
	private List<float> checkpointTimes = new List<float>();

	public enum TimetrialMode {
		NONE,
		PRACTICE,
		BRONZE,
		SILVER,
		GOLD
	}

	protected override void OnEnable() {
		base.OnEnable();
		this.mode = Mode.TIME;
		player.result.mode = this.mode;
	}

	protected override void InitRace() {
		if (raceHUD == null) {
			raceHUD = GM.Instance.AddHud("TimeLapInfo");
		}

		player.nextCheckpoint = GetStartLine();
		player.Midline = Midline.ToArray();
		player.trackType = trackType;

		raceHUD.SetActive(true);

		player.result.money = 0;
		updateResults = (trialMode == TimetrialMode.PRACTICE ? false : true);

		InitDriver(1, player);
		checkpointTimes.Clear();
		lastBestLaptime = 0;
		GM.Instance.Message("message.try_to_beat_the_timelimit");
	}

	protected override void RestartRace() {
		base.RestartRace();
		checkpointTimes.Clear();
		lastBestLaptime = 0;
	}

	protected override void NewLap(Driver driver) {
		// Until a lap is counted, each crossing restarts startTime and marks the race running.
		if (driver.result.laps.Count == 0) {
			running = true;
			startTime = GM.Instance.Time;
		}

		if (driver.laptimeStart == 0) {
			driver.laptimeStart = GM.Instance.Time;
			return;
		}

		float laptime = driver.Laptime;
		driver.result.time += laptime;
		driver.result.AddLap(laptime);

		// A position is set only when a lap beats the limit and is never reset here, so one fast
		// lap keeps it, e.g. GOLD with timeLimit1st 60 and laps of 62 then 58 ends at position 1.
		switch (trialMode) {
			case TimetrialMode.GOLD:
				if (laptime < timeLimit1st) {
					driver.result.position = 1;
				}
				break;
			case TimetrialMode.SILVER:
				if (laptime < timeLimit2nd) {
					driver.result.position = 2;
				}
				break;
			case TimetrialMode.BRONZE:
				if (laptime < timeLimit3rd) {
					driver.result.position = 3;
				}
				break;
			case TimetrialMode.PRACTICE:
				driver.result.money = 0;
				driver.result.position = 0;
				startTime = GM.Instance.Time;
				break;
		}

		// NEW (TimeTrial) LAP RECORD
		if (driver.IsNewRecord() && laptime < (timeLimit1st / numberOfLaps)) {
			GM.Instance.Message("message.newlaprecord");

			if ((updateResults)) {
				driver.RacePoints += 1;
			}
		}

		// Stage tracks finish after one lap, and other non-practice trials after numberOfLaps; the
		// bet pays double only when no prize is set.
		if (trackType == TrackType.STAGE || (trialMode != TimetrialMode.PRACTICE && driver.result.laps.Count == numberOfLaps)) {
			if (driver.result.position > 3 || driver.result.position == 0) {
				driver.result.position = 0;
			} else if (System.String.IsNullOrEmpty(prize)) {
				driver.result.money += bet * 2f;
			}

			driver.result.finished = true;
			driver.AI = AIMode.Finish;

			GM.Instance.Event(GameEventType.RACE, "Stop", null, 1f);
			GM.Instance.Message("message.race_finished");
		}

		// maxIdx ends on the fastest lap, the earliest one on ties; only when the lap just
		// finished is the fastest do its splits replace the stored ones.
		int maxIdx = 0;

		for (int i=0; i < player.result.laps.Count; i++) {
			if (player.result.laps[maxIdx] > player.result.laps[i]) {
				maxIdx = i;
			}
		}

		if (maxIdx == player.result.laps.Count - 1) {
			driver.result.checkpoints.Clear();
			driver.result.checkpoints.AddRange(checkpointTimes);
		}

		driver.laptimeStart = GM.Instance.Time;
		checkpointTimes.Clear();
	}

	// stores the CheckpointTime and calculate difference between two last Checkpoints to be used in Laptimedifference
	protected override void CheckpointTime(Driver driver) {
		checkpointTimes.Add(GM.Instance.Time - driver.laptimeStart);
		string diff = string.Empty;
		float time = float.MaxValue;

		// (new) lap started earlier (RestartRace)
		if (checkpointTimes.Count == 1) {
			float count = driver.result.laps.Count;

			if (count == 0) {
				lastBestLaptime = 0;
				return;
			} else if (count == 1f) {
				time = driver.result.LastLaptime;
				lastBestLaptime = time;
			} else if (count > 1) {
				time = driver.result.LastLaptime;
				float lastLapTime;

				// If the latest lap is the best, it is compared with the previous best, e.g. 58
				// against 60 gives -2; otherwise it is compared with BestLaptime, e.g. 62 against
				// 60 gives +2.
				if (driver.result.BestLap == (count-1)) {
					lastLapTime = time - lastBestLaptime;
				} else {
					lastLapTime = time - driver.result.BestLaptime;
				}

				if (lastBestLaptime > time) {
					lastBestLaptime = time;
				}

				diff = TimeDiff2String(lastLapTime);
			}
		} else {
			// Later splits compare with the stored split at the same index, e.g. 41.2 against 40.0
			// gives 1.2, and show no difference when the stored lap had fewer splits.
			int checkpoint = checkpointTimes.Count - 1;
			time = checkpointTimes[checkpointTimes.Count - 1];

			if (driver.result.checkpoints.Count > checkpoint) {
				float d = time - driver.result.checkpoints[checkpoint];
				diff = TimeDiff2String(d);
			}
		}

		// float.MaxValue marks that no time was found to display.
		if (time != float.MaxValue) {
			GM.Instance.Event(GameEventType.UI, "checkpoint_time", stringBuilder.GetTimeString(time, true));
		}

		if (!String.IsNullOrEmpty(diff)) {
			GM.Instance.Event(GameEventType.UI, "checkpoint_time_diff", diff);
		}
	}

	protected override void StartDialog() {
		if (trialMode == TimetrialMode.NONE) {
			GM.Instance.Player.AI = Vehicle.AIMode.Stop;
			GM.Instance.Dialog("Charlie", RaceManager.Instance.TrackID + ".timetrial_select", true);
		}
	}

	protected override bool SetMode(string mode) {
		string trackTag = string.Format("events.{0}_{1}", RaceManager.Instance.TrackID, this.gameObject.name);

		switch (mode) {
			case "gold":
				trialMode = TimetrialMode.GOLD;

				string earning = I18nExtension.i18n(trackTag + ".bet_high");
				bet = float.Parse(earning, CultureInfo.InvariantCulture.NumberFormat);

				GM.Instance.DialogWithParam<float>("Charlie", RaceManager.Instance.TrackID + ".timetrial_accept", bet);
				break;
			case "silver":
				trialMode = TimetrialMode.SILVER;

				earning = I18nExtension.i18n(trackTag + ".bet_med");
				bet = float.Parse(earning, CultureInfo.InvariantCulture.NumberFormat);

				GM.Instance.DialogWithParam<float>("Charlie", RaceManager.Instance.TrackID + ".timetrial_accept", bet);
				break;
			case "bronze":
				trialMode = TimetrialMode.BRONZE;

				earning = I18nExtension.i18n(trackTag + ".bet_low");
				bet = float.Parse(earning, CultureInfo.InvariantCulture.NumberFormat);

				GM.Instance.DialogWithParam<float>("Charlie", RaceManager.Instance.TrackID + ".timetrial_accept", bet);
				break;
			case "practice":
				trialMode = TimetrialMode.PRACTICE;
				// With numberOfLaps at 0, NewLap's lap-count finish never triggers for practice.
				numberOfLaps = 0;
				bet = 0;
				break;
			default:
				return false;
		}

		return true;
	}
}
}
