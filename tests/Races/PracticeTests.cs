using System.Linq;
using JALVIVIK.DirtyRace;
using UnityEngine;
using Xunit;

namespace Tests.Races
{
	/// <summary>Laps of practice and of the free ride.</summary>
	public class PracticeTests : RaceTest
	{
		int Shown(string message)
		{
			// The message as the data gives it, up to the value it shows.
			return uiEvents.Count(e => e.StartsWith("Message " + message.i18n().Split('{')[0]));
		}

		/// <summary>The practice event, open (unlocked) to the player, accepted and started: the
		/// player has crossed the line.</summary>
		Practice Started(int laps)
		{
			RaceManager.Instance.UnlockRace(Race.Mode.PRACTICE, "Redland", "Practice");
			Practice race = Enter<Practice>("Practice", r => r.numberOfLaps = laps);
			GM.Instance.Event(GameEventType.UI, "accept_race_prize");
			Wait(2.9f);
			WaitFor("Start");
			Cross(race, Player, "Start");
			return race;
		}

		[Fact]
		public void PracticeLapsAreTimedFromTheLineAndTheirCheckpointsShown()
		{
			Practice race = Started(2);
			for (int lap = 1; lap <= 2; lap++)
			{
				Wait(30f);
				Lap(race, Player);
			}
			Assert.Equal(new[] { 30f, 30f }, Player.result.laps.Select(t => Mathf.Round(t)));
			Assert.Equal(6, Shown("message.checkpoint_time"));
			Assert.Equal(0, Shown("message.checkpoint_missed"));
			Assert.Contains("Stop", raceEvents);
		}

		[Fact]
		public void APracticeLapFasterThanTheBestIsKeptAndPaid()
		{
			Practice race = Started(0);
			foreach (float time in new[] { 41f, 39.5f, 44f })
			{
				Wait(time);
				Lap(race, Player);
			}
			// 500 for the first lap, 200 for the faster second, nothing for the slower third.
			Assert.Equal(39.5f, Player.GetRaceResult(Player.result.Key).time, 1);
			Assert.Equal(700f, Player.result.money);
			Assert.Equal(1, Shown("message.first_lap_well_done"));
		}

		[Fact]
		public void FreerideRecordsALapAtEachCrossingOfTheLineAfterTheFirst()
		{
			Freeride race = Enter<Freeride>("Freeride", r =>
			{
				r.startPos = new GameObject("StartPos");
				r.startPos.transform.SetParent(r.transform, false);
			});
			GM.Instance.Event(GameEventType.UI, "accept_race");
			Cross(race, Player, "Start");
			Wait(40f);
			Lap(race, Player);
			Wait(35f);
			Lap(race, Player);
			// Free ride times laps on the engine's clock, which restarts for each test while GM's
			// does not: their number is checked, not their length.
			Assert.Equal(2, Player.result.laps.Count);
		}
	}
}
