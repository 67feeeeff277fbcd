/*
 * Runs practice as a single-player time attack, comparing each lap with the best stored result for
 * the same result key in Profile. InitRace builds the lap HUD, puts the player in grid slot 1 with
 * this race's waypoints and midline, and opens a TIME result. Checkpoint moves the player through
 * the checkpoints in order. Reaching the last index calls NewLap, which starts the lap clock the
 * first time. Later calls grade the lap against the stored best, update that best, hand out money
 * and can end the run once numberOfLaps laps are done.
 */
using System;
using System.Linq;
using UnityEngine;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
		public class Practice :Race
		{
		public Practice()
		{
		}
		
		void Start()
		{
		}
		
		protected override void OnEnable()
		{
			base.OnEnable();
		}
		
		protected override void OnDisable()
		{
			base.OnDisable();
			if (raceHUD != null) { Destroy(raceHUD); raceHUD = null; }
		}
		
		protected override void InitRace()
		{
			if (raceHUD == null) {
				// The HUD is built only once and reused when the race is set up again. OnDisable
				// destroys it.
				raceHUD = GM.Instance.AddHud("TimeLapInfo");
			}
			player = GM.Instance.Player;				
			player.nextCheckpoint = GetStartLine();
			player.SetWaypoints(waypoints);
			player.Midline = Midline.ToArray();
			player.trackType = trackType;
			// Slot 1 is startGrid[0]. Out-of-range slots are ignored by SetRacePosition.
			SetRacePosition(1, player);
			raceHUD.SetActive(true);
			AddDriver(player);
			// TIME mode keeps the base StartRace from setting running and startTime, so laps are
			// timed only through NewLap.
			InitResult(player, name, Race.Mode.TIME);
		}
		
		protected override void Checkpoint(string eventData)
		{
			string[] e =  eventData.Split(',');
			Driver driver = null;
			// Only the player's car is matched to a driver here.
			if (e[0] == player.car.name) {driver = player;}
			if (e[1] == checkpoints[driver.nextCheckpoint].Event)
			{
				// On CIRCUIT tracks nextCheckpoint starts at the last index, so the very first
				// crossing goes to NewLap, which only starts the clock.
				if (driver.nextCheckpoint != checkpoints.Count -1)
				{
					if(driver.AI == Vehicle.AIMode.Player) {
						stringBuilder.Clear();
						stringBuilder.AppendTime(GM.Instance.Time - driver.laptimeStart);
						GM.Instance.MessageWithParam("message.checkpoint_time", stringBuilder.ToString());
					}
					driver.nextCheckpoint++;
				}
				else	
				{
					NewLap(driver);
					driver.nextCheckpoint = GetFirstCheckpoint();
				}
			}
			else {
				GM.Instance.Message("message.checkpoint_missed");
			}
		}
		
		//Time Attack
		protected override void NewLap(Driver driver)
		{
			// InitResult and StartRace set laptimeStart to 0, and here that means the lap clock
			// has not started yet.
			if (driver.laptimeStart == 0) {
				driver.laptimeStart = GM.Instance.Time;
				return;
			}
			float laptime = GM.Instance.Time - driver.laptimeStart;
			float diff = 0f;
			string key = driver.result.Key;			
			RaceResult bester = driver.GetRaceResult(key);
			if (bester != null) {
				// A negative diff means the lap beat the stored best. Example: best 62.0 and lap
				// 61.4 give diff -0.6.
				diff = (bester.time > 0) ? laptime - bester.time : 0f;
			}
			// The mode is set before the result is copied into Profile, so stored bests are tagged
			// PRACTICE.
			driver.result.mode = Race.Mode.PRACTICE;
			// With no stored best, or a best with zero time, this lap becomes the best. The player
			// earns 500.
			if (bester == null || bester.time == 0) {
				//Start
				driver.result.time = laptime;
				driver.result.numberOfLaps = 1;
				driver.result.carName = driver.car.name;
				Profile.Instance.bestResults[key] = new RaceResult(driver.result);
				if (driver == player) {
					//firstplace
					GM.Instance.Message("message.first_lap_well_done");
					driver.result.money += 500f;
				}
			}
			else if (diff <= 0f) {
				driver.result.time = laptime;
				// The lap count is read before AddLap below, so it does not yet include this lap.
				driver.result.numberOfLaps = driver.result.laps.Count;
				Profile.Instance.bestResults[key] = new RaceResult(driver.result);
				if (driver == player) {
					//faster
					driver.result.money += 200f; 
				}
			}
			else if (diff <= 0.5f && driver == player) {
					driver.result.money += 100f;
				}	
			else if (diff <= 1f && driver == player) {
				GM.Instance.Message("message.close");			
			}
			else if (diff <= 2f && driver == player) {
			}
								
			// This lookup comes after the best-result update above.
			RaceResult playerresult = player.GetRaceResult(player.result.Key);

			// The copy stored in Profile already holds the lap time, so the running time is reset
			// for the next lap.
			driver.result.time = 0f;
			driver.laptimeStart = GM.Instance.Time;
			driver.result.AddLap(laptime);				
			// This bonus needs the stored result to show a position worse than first while the
			// current result shows first.
			if (player == driver && playerresult.position > 1 && player.result.position == 1) {
				GM.Instance.Message("message.mate_you_are_fast");
				driver.result.money += 300f;
			}
			// A numberOfLaps of 0 never ends the run here. Otherwise it stops once the player's
			// lap count reaches the limit.
			if (numberOfLaps > 0 && player.result.laps.Count == numberOfLaps) {
				GM.Instance.Message("message.race_finished");
				GM.Instance.Event(GameEventType.RACE, "Stop", string.Empty);
			}

		}		
		}
}
