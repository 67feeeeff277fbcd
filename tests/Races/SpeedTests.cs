/*
 * Tests speed races, where the result comes from the highest speed set on the car at a checkpoint
 * rather than from time. Pass sets the car's speed and crosses one checkpoint. Trial sets up the
 * single-car trial on BulletRun and drives one lap at 50, 160, 120, 90 and 80, so its top speed is
 * 160. The duel shows that a rival with the higher top speed beats a player who finishes first.
 */
using System.Linq;
using JALVIVIK.DirtyRace;
using Xunit;

namespace Tests.Races
{
	/// <summary>The speed trial and the duel (SpeedLap).</summary>
	public class SpeedTests : RaceTest
	{
		/// <summary>The car passes each checkpoint at the speed given (no solver: its speed is set).</summary>
		static void Pass(Race race, Driver driver, string checkpoint, float speed)
		{
			// No physics runs, so the speed is written onto the car before the crossing reads it.
			driver.car.speed = speed;
			Cross(race, driver, checkpoint);
		}

		/// <summary>The trial entered, the medal picked and the stake accepted in Charlie's dialogs, and driven.</summary>
		SpeedLap Trial(string medal, string stake)
		{
			OnTrack<SpeedLap>("HitTheSpeed", r =>
			{
				r.numberOfLaps = 1;
				// With limits of 200, 150 and 100, a top speed of 160 beats silver and bronze but
				// not gold.
				r.speedLimit1st = 200f;
				r.speedLimit2nd = 150f;
				r.speedLimit3rd = 100f;
			}, "BulletRun");
			DialogUi dialogs = new DialogUi();   // of the track scene's HUD
			SpeedLap race = (SpeedLap)RaceManager.Instance.AddRace("HitTheSpeed");
			Assert.Equal(new[] { "Charlie: Pick the medal speed you go for: the better the medal, the higher the stake.", "Back", "Bronze", "Silver", "Gold" },
				dialogs.Shown());
			dialogs.Press(medal);
			Assert.Equal(new[] { "Charlie: The stake is $" + stake + ". Beat the speed and you get twice that. Ready?", "Back", "Go" }, dialogs.Shown());
			dialogs.Press("Go");
			Wait(2.9f);
			WaitFor("Start");
			Pass(race, Player, "Start", 50f);
			Pass(race, Player, "CP1", 160f);
			Pass(race, Player, "CP2", 120f);
			Pass(race, Player, "CP3", 90f);
			Pass(race, Player, "Start", 80f);
			return race;
		}

		[Fact]
		public void TopSpeedOverTheSilverLimitWinsSilverAndTwiceTheBet()
		{
			// Silver's stake is 600, and a win pays twice that, 1200. Silver's medal is second
			// place.
			Trial("Silver", "600");
			Assert.Equal(4400f, Player.Balance);
			Assert.Equal(160f, Player.result.topSpeed);
			Assert.Equal(2, Player.result.position);
			Assert.True(Player.result.finished);
			Assert.Equal(1200f, Player.result.money);
		}

		[Fact]
		public void InADuelTheHigherTopSpeedWinsWhoeverFinishesFirst()
		{
			SpeedLap race = Enter<SpeedLap>("Duel", r =>
			{
				r.numberOfLaps = 1;
				r.numberOfRacers = 2;
				r.limitedRaceNpcList = new[] { "mick" };
			}, "BulletRun");
			// The duel's only rival is mick, from limitedRaceNpcList.
			Driver mick = race.drivers.Single(d => d != Player);
			GM.Instance.Event(GameEventType.UI, "accept_bet_low");
			Assert.Equal(4700f, Player.Balance);
			Wait(2.9f);
			WaitFor("Start");

			// Mick tops out at 170 and the player at 160. The player finishes first but ranks
			// second.
			Pass(race, mick, "Start", 50f);
			Pass(race, mick, "CP1", 170f);
			Pass(race, Player, "Start", 50f);
			Pass(race, Player, "CP1", 160f);
			Cross(race, Player, "CP2", "CP3", "Start");
			Cross(race, mick, "CP2", "CP3", "Start");
			Assert.Equal(new[] { 2, 1 }, new[] { Player.result.position, mick.result.position });
			Assert.Equal(new[] { mick, Player }, race.GetRaceResult());
		}

		[Fact]
		public void ASpeedTrialMedalScoresItsPlacesRacePoints()
		{
			// Bronze has a stake of 300. The 160 top speed beats bronze's 100, so the bronze
			// counter and race points rise after Next.
			Trial("Bronze", "300");
			GM.Instance.Event(GameEventType.RACE, "Next");
			Assert.Equal(1, Profile.bronze);
			Assert.Equal(1, Player.RacePoints);
		}
	}
}
