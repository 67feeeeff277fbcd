/*
 * Runs a free drive for the player alone on a track, timing each checkpoint split and each lap.
 * InitRace places the player's car on startPos, registers the player and sets the countdown to
 * zero so the race starts at once. Checkpoint events move the player's expected checkpoint forward
 * and post split messages, and reaching the last index posts a lap message. NewLap starts the lap
 * clock on its first call and adds lap times on later calls.
 */
using UnityEngine;
using System;

namespace JALVIVIK.DirtyRace
{
	public class Freeride :Race
	{
		public GameObject startPos;
		public float timeLimit;
		private Vehicle.CarLogic playerCar;


		public Freeride()
		{
		}
		
		void Start()
		{
		}
		
		protected override void OnEnable()
		{
			base.OnEnable();
			GM.Instance.Message("message.drive_and_have_fun");		
		}
		
		protected override void OnDisable()
		{
			base.OnDisable();
			if (raceHUD != null) { Destroy(raceHUD); raceHUD = null; }
		}
		
		protected override void InitRace()
		{
			if (raceHUD == null) {
			}
			player = GM.Instance.Player;				
			// GetStartLine is the last index on CIRCUIT tracks and 0 otherwise, so the first
			// crossing is the start line.
			player.nextCheckpoint = GetStartLine();
			playerCar = player.car;
			playerCar.transform.position = startPos.transform.position;
			playerCar.transform.rotation = startPos.transform.rotation;
			// With countdown at 0, StartCountDown raises "Start" straight away and shows no
			// countdown HUD.
			countdown = 0;
			AddDriver(player);
			// TIME mode makes the base StartRace skip setting running and startTime, so NewLap
			// sets running itself.
			InitResult(player, name, Race.Mode.TIME);
			player.AI = Vehicle.AIMode.Player;
		}
		
		protected override void Checkpoint(string eventData)
		{
			// Event data is "carName,eventName". Only the event part is checked here, against the
			// player's expected checkpoint.
			string[] e =  eventData.Split(',');
			if (checkpoints.Count > player.nextCheckpoint && checkpoints[player.nextCheckpoint] != null)   
			{
				if (e[1] == checkpoints[player.nextCheckpoint].Event)
				{
					// Any index below the last gives a split message. The last index ends the lap
					// and wraps to GetFirstCheckpoint.
					if (player.nextCheckpoint != checkpoints.Count -1)
					{

					stringBuilder.Clear();
					stringBuilder.AppendTime(GM.Instance.Time - player.laptimeStart);
					GM.Instance.MessageWithParam("message.checkpoint_time", stringBuilder.ToString());
						player.nextCheckpoint++;
					}
					else	
					{
					stringBuilder.Clear();
					stringBuilder.AppendTime(GM.Instance.Time - player.laptimeStart);
					GM.Instance.MessageWithParam("message.laptime", stringBuilder.ToString());
						NewLap(player);
						player.nextCheckpoint = GetFirstCheckpoint();
					}
				}
				else {
					GM.Instance.Message("message.checkpoint_missed");
				}
			}
		}
		
		protected override void NewLap(Driver driver)
		{
			// The first call only marks the race as running and starts the lap clock, so no lap is
			// recorded for the run up to the line.
			if (!running) {
				GM.Instance.Event(GameEventType.RACE, "Start", string.Empty);
				running = true;
				driver.laptimeStart = Time.time;
				return;
			}
			float laptime = driver.Laptime;
			// The lap time is added to the running total and also kept as a separate lap entry.
			// After that the clock restarts for the next lap.
			driver.result.time += laptime;
			driver.result.AddLap(laptime);
			driver.laptimeStart = Time.time;
		}




	}
}
