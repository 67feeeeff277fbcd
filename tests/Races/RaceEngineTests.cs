using System.Linq;
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using UnityEngine;
using Xunit;

namespace Tests.Races
{
	/// <summary>Job 25: the race engine (Race) as a lap race drives it.</summary>
	public class RaceEngineTests : RaceTest
	{
		[Fact]
		public void AcceptedRaceCountsDownStartsOnceAndTimesCheckpointsLapsAndStandings()
		{
			RaceLap race = Enter<RaceLap>("Race", r => r.numberOfRacers = 2);
			Assert.Equal(2, race.drivers.Count);
			Driver rival = race.drivers.First(d => d != Player);
			Assert.Equal(AIMode.Parking, rival.AI);

			GM.Instance.Event(GameEventType.UI, "accept_bet_low");
			Assert.Equal(4750f, Player.Balance);
			Assert.Equal(new[] { 2, 1 }, new[] { Player.StartPosition, rival.StartPosition });
			Wait(2.9f);
			Assert.DoesNotContain("Start", raceEvents);
			WaitFor("Start");
			Assert.Equal(new[] { "Countdown 3", "Countdown 2", "Countdown 1", "Countdown 0" }, raceEvents.Where(e => e.StartsWith("Countdown")));
			Assert.Single(raceEvents, "Start");
			Assert.True(race.Running);
			Assert.Equal(AIMode.Player, Player.AI);
			Assert.Equal(AIMode.Race, rival.AI);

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
	}
}
