/*
 * Tests what a finished or aborted race pays and records. The RACE "Next" event, the results
 * window's continue, applies the result to the player, unlocks the races the win opens, and saves
 * the profile. LoadProfile is used to show what was saved. The challenge tests set race points
 * before the start so the cost of disqualifying and the effect of a stop can be read from them.
 */
using System;
using JALVIVIK.DirtyRace;
using Xunit;

namespace Tests.Races
{
	/// <summary>Results and rewards.</summary>
	public class ResultTests : RaceTest
	{
		[Fact]
		public void NextAppliesTheWonTimeTrialUnlocksTheRacesItOpensAndSaves()
		{
			// A 60 s gold limit, so the 50 s lap below takes first place.
			TimeLap race = Enter<TimeLap>("TimeLap", r =>
			{
				r.numberOfLaps = 1;
				r.timeLimit1st = 60f;
			});
			// Picks the gold medal, then accepts its stake, as Charlie's two dialogs would.
			GM.Instance.Event(GameEventType.UI, "accept_gold");
			GM.Instance.Event(GameEventType.UI, "accept_bet");
			Wait(2.9f);
			WaitFor("Start");
			Cross(race, Player, "Start");
			Wait(50f);
			Lap(race, Player);
			WaitFor("Stop");

			// The results window's continue button.
			GM.Instance.Event(GameEventType.RACE, "Next");
			Assert.Equal(6000f, Player.Balance);
			// One point for the lap record, three for first place.
			Assert.Equal(4, Player.RacePoints);
			Assert.Equal(4, Player.SkillPoints);
			// One gold medal is counted in the profile.
			Assert.Equal(1, Profile.gold);
			Assert.Equal(1, Player.GetRaceResult("Ace.Redland.TimeLap").position);
			// Winning the time trial opens the Redland lap race.
			Assert.Contains(RaceManager.Instance.GetAvailableRaces(), r => r.race == "Race");
			Wait(0.1f);
			// The race object is destroyed a frame after Next.
			Assert.True(race == null);

			// Reloading slot 0 shows that Next saved the new balance and race points.
			Profile.Instance.LoadProfile(0);
			Assert.Equal(6000f, Profile.balance);
			Assert.Equal(4, Profile.Instance.racepoints);
		}

		[Fact]
		public void UnlockOpensTheListedRacesOnlyForAPlaceAtLeastAsGoodAsRequired()
		{
			RaceManager rm = RaceManager.Instance;
			// Unlocking for second place leaves Gutta locked. First place opens Gutta and the
			// Redland challenge.
			rm.Unlock("Redland", "Race", 2);
			Assert.True(rm.IsLocked("Gutta"));

			rm.Unlock("Redland", "Race", 1);
			Assert.False(rm.IsLocked("Gutta"));
			RaceResult challenge = Array.Find(rm.GetAvailableRaces(false), r => r.race == "Challenge");
			Assert.Equal(Race.Mode.CHALLENGE, challenge.mode);
			Assert.Equal("Redland", challenge.trackID);
		}

		/// <summary>A challenge for the boss's car (no bet), started, the player on his way.</summary>
		Challenge CarChallenge()
		{
			Challenge race = Enter<Challenge>("Challenge", r => r.bossList = new[] { "shazza" });
			// Set after entering, so the 3-point loss on disqualification reads as 10 to 7.
			Player.RacePoints = 10;
			GM.Instance.Event(GameEventType.UI, "accept_race_prize");
			Wait(2.9f);
			WaitFor("Start");
			Cross(race, Player, "Start", "CP1");
			return race;
		}

		[Fact]
		public void ADisqualifiedChallengeCostsItsPointsOnceNextDoesNotApplyItAgain()
		{
			CarChallenge();
			GM.Instance.Event(GameEventType.RACE, "Disqualify");
			Assert.Equal(7, Player.RacePoints);
			Assert.DoesNotContain("Ace.TestCar", Player.CarList);

			// Next after a disqualification must not deduct the points a second time.
			GM.Instance.Event(GameEventType.RACE, "Next");
			Assert.Equal(7, Player.RacePoints);
		}

		[Fact]
		public void AStoppedChallengeKeepsThePlayersCarAfterNext()
		{
			CarChallenge();
			// Stopping the race costs neither points nor the player's car, even after Next.
			GM.Instance.Event(GameEventType.UI, "stop_race");
			GM.Instance.Event(GameEventType.RACE, "Next");
			Assert.Equal(10, Player.RacePoints);
			Assert.Contains("Ace.TestCar", Player.CarList);
		}
	}
}
