/*
 * Drives a lap race through the engine with RaceTest's helpers. Time advances only through Wait,
 * in 0.1 s steps, and cars reach checkpoints only through Cross and Lap, so every time and
 * standing here comes from those calls. A typical flow is Enter, accept a bet, wait out the
 * 3-second countdown, then cross checkpoints. The tests cover checkpoint order, Restart,
 * cancel_race, and adding rivals while a mission is loaded.
 */
using System.Linq;
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using UnityEngine;
using Xunit;

namespace Tests.Races
{
	/// <summary>The race engine (Race) as a lap race drives it.</summary>
	public class RaceEngineTests : RaceTest
	{
		[Fact]
		public void AcceptedRaceCountsDownStartsOnceAndTimesCheckpointsLapsAndStandings()
		{
			// numberOfRacers 2 gives the player plus one rival. The rival waits parked until the
			// race is accepted.
			RaceLap race = Enter<RaceLap>("Race", r => r.numberOfRacers = 2);
			Assert.Equal(2, race.drivers.Count);
			Driver rival = race.drivers.First(d => d != Player);
			Assert.Equal(AIMode.Parking, rival.AI);

			GM.Instance.Event(GameEventType.UI, "accept_bet_low");
			Assert.Equal(4750f, Player.Balance);
			Assert.Equal(new[] { 2, 1 }, new[] { Player.StartPosition, rival.StartPosition });
			// 2.9 s is 29 steps of 0.1 s, just short of the countdown of 3, so Start must not have
			// been raised yet. WaitFor then steps at most 20 more tenths.
			Wait(2.9f);
			Assert.DoesNotContain("Start", raceEvents);
			WaitFor("Start");
			Assert.Equal(new[] { "Countdown 3", "Countdown 2", "Countdown 1", "Countdown 0" }, raceEvents.Where(e => e.StartsWith("Countdown")));
			Assert.Single(raceEvents, "Start");
			Assert.True(race.Running);
			Assert.Equal(AIMode.Player, Player.AI);
			Assert.Equal(AIMode.Race, rival.AI);

			// Times count from the player's first crossing of Start. CP1 comes at 10, CP2 and CP3
			// both at 20 (crossed in the same instant), and Start again at 30, which is the lap
			// time. The rival's single crossing leaves him behind in the standings.
			Cross(race, Player, "Start");
			Wait(10f);
			Cross(race, Player, "CP1");
			Cross(race, rival, "Start");
			Wait(10f);
			Cross(race, Player, "CP2", "CP3");
			Wait(10f);
			Cross(race, Player, "Start");
			Assert.Equal(new[] { 0f, 10f, 20f, 20f, 30f }, Player.result.checkpoints.Select(t => Mathf.Round(t)));
			Assert.Equal(30f, Mathf.Round(Player.result.LastLaptime));
			Assert.Equal(new[] { Player, rival }, race.GetRaceResult());
		}

		/// <summary>A two-car lap race, accepted with the low bet and started.</summary>
		RaceLap Started()
		{
			RaceLap race = Enter<RaceLap>("Race", r => r.numberOfRacers = 2);
			GM.Instance.Event(GameEventType.UI, "accept_bet_low");
			Wait(2.9f);
			WaitFor("Start");
			return race;
		}

		[Fact]
		public void OnlyTheNextCheckpointCountsAndAMissedOneIsShown()
		{
			RaceLap race = Started();
			string missed = "Message " + "message.checkpoint_missed".i18n();
			// Start is the expected first checkpoint, so it counts. CP2 skips CP1, so it is not
			// counted and raises the missed message.
			Cross(race, Player, "Start", "CP2");
			Assert.Equal(1, Player.checkpointCount);
			Assert.Contains(missed, uiEvents);

			// A car is reported once while it stays inside a trigger.
			Cross(race, Player, "CP1");
			GameObject cp2 = race.transform.Find("Checkpoints/CP2").gameObject;
			// Two enters with no exit between them: the second is ignored, so CP2 adds one count
			// and no second missed message.
			cp2.SendMessage("OnTriggerEnter", Player.car.transform.Find("body").GetComponent<Collider>());
			cp2.SendMessage("OnTriggerEnter", Player.car.transform.Find("body").GetComponent<Collider>());
			Assert.Equal(3, Player.checkpointCount);
			Assert.Single(uiEvents, missed);
		}

		[Fact]
		public void RestartPutsTheDriversBackAndCostsARacePointCancelRemovesTheRace()
		{
			RaceLap race = Started();
			Driver rival = race.drivers.First(d => d != Player);
			Player.RacePoints = 5;
			Cross(race, Player, "Start", "CP1");
			// Moves the car off the grid so the restart's placement can be observed.
			Player.car.SetPosition(new Vector3(100, 0, 50), Quaternion.identity);

			GM.Instance.Event(GameEventType.RACE, "Restart");
			Assert.Empty(Player.result.checkpoints);
			Assert.Equal(0, Player.checkpointCount);
			// nextCheckpoint 3 is the index of Start among the RaceData checkpoint children, so
			// the lap begins at the line again. The car returns to (10, 5), the second StartGrid
			// point, matching start position 2.
			Assert.Equal(3, Player.nextCheckpoint);
			Assert.Equal(new Vector2(10, 5), new Vector2(Player.car.transform.position.x, Player.car.transform.position.z));
			Assert.Equal(AIMode.Ready, Player.AI);
			Assert.Equal(4, Player.RacePoints);
			// Cleared so that Single checks only the restarted countdown's Start.
			raceEvents.Clear();
			Wait(2.9f);
			WaitFor("Start");
			Assert.Single(raceEvents, "Start");

			GM.Instance.Event(GameEventType.UI, "cancel_race");
			// The race and the rival's car are destroyed after a frame. The Unity null comparison
			// then reports them as null.
			Wait(0.1f);
			Assert.True(race == null);
			Assert.True(rival.car == null);
			Assert.Equal(AIMode.Stop, Player.AI);
			Assert.False(RaceManager.Instance.IsRacing);
		}

		[Fact]
		public void ALapRaceDuringAMissionOtherThanARaceMissionGetsItsRivals()
		{
			// Registers and loads a Tutorial mission prefab, which is not a race mission. The race
			// must still fill all three places.
			Track.Prefab("Prefabs/Missions/Tutorial", go => go.AddComponent<Tutorial>());
			Assert.True(MissionControl.Instance.Load("Tutorial"));
			RaceLap race = Enter<RaceLap>("Race", r => r.numberOfRacers = 3);
			Assert.Equal(3, race.drivers.Count);
		}
	}
}
