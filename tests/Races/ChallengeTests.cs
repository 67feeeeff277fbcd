using System;
using System.Globalization;
using System.Threading.Tasks;
using JALVIVIK.DirtyRace;
using Xunit;

namespace Tests.Races
{
	/// <summary>The challenge for cash or for the car (Challenge).</summary>
	public class ChallengeTests : RaceTest
	{
		static Action<Challenge> Bosses(params string[] bosses)
		{
			return r =>
			{
				r.numberOfLaps = 1;
				r.bossList = bosses;
			};
		}

		/// <summary>Accepted (with the bet answer given; null: already answered in the dialog), started and won by the player.</summary>
		void Won(Challenge race, string accept)
		{
			if (accept != null) GM.Instance.Event(GameEventType.UI, accept);
			Wait(2.9f);
			WaitFor("Start");
			Cross(race, Player, "Start");
			Lap(race, Player);
			WaitFor("Stop");
		}

		[Fact]
		public void ForCashTheWinnerTakesTwiceTheBet()
		{
			Challenge race = Enter<Challenge>("Challenge", Bosses());
			Assert.Equal(Challenge.ChallengeMode.CASH, race.ActiveChallengeMode);
			Won(race, "accept_bet_low");
			Assert.Equal(1000f, Player.result.money);

			GM.Instance.Event(GameEventType.RACE, "Next");
			Assert.Equal(5500f, Player.Balance);
			Assert.Equal(5, Player.RacePoints);
			Assert.Contains(Player.result.otherDriver, Profile.Instance.beatenUpRacers);
		}

		[Fact]
		public void ForTheCarTheWinnerTakesTheBossesCar()
		{
			// Until the player has won it, the challenge is against the first boss for his car.
			OnTrack("Challenge", Bosses("shazza"));
			DialogUi dialogs = new DialogUi();   // of the track scene's HUD
			Challenge race = (Challenge)RaceManager.Instance.AddRace("Challenge");
			Assert.Equal(Challenge.ChallengeMode.CAR, race.ActiveChallengeMode);
			Assert.Equal(new[] { "Shazza: One race, and the winner takes the other's car.", "Not today", "You're on" }, dialogs.Shown());
			dialogs.Press("You're on");
			Won(race, null);
			Assert.Equal("Magura_GT", Player.result.otherCar);
			// The boss raced in his car, the one parked by the track.
			Assert.True(race.drivers.Find(d => d.Id == "shazza").car != null);

			GM.Instance.Event(GameEventType.RACE, "Next");
			Assert.Contains("Magura_GT", Player.CarList);
			Assert.Contains("Magura_GT", Profile.Instance.prizeCars);
			Assert.Equal(5000f, Player.Balance);
		}

		[Fact]
		public void ABeatenRevheadTakesTheChallengeUpOnceItIsWon()
		{
			RaceResult won = new RaceResult();
			won.Reset("Challenge", Race.Mode.CHALLENGE);
			won.trackID = "Redland";
			won.driver = Player.Name;
			won.position = 1;
			won.finished = true;
			Player.AddRaceResult(won);
			Player.AddBeatenUpRacer("dingo");
			OnTrack<Challenge>("Challenge", r =>
			{
				Bosses("dingo")(r);
				r.driverSkill = Race.Skill.REVHEAD;
			});

			Task<Race> added = Task.Run(() => RaceManager.Instance.AddRace("Challenge"));
			Assert.True(added.Wait(TimeSpan.FromSeconds(10)), "the search for a rival never ends");
			GM.Instance.Event(GameEventType.UI, "accept_race_prize");
			Assert.Equal("dingo", Player.result.otherDriver);
		}

		[Fact]
		public void AMissionCardsPrizeIsPaidWhateverTheLanguageOfTheMachine()
		{
			CultureInfo culture = CultureInfo.CurrentCulture;
			try
			{
				CultureInfo.CurrentCulture = new CultureInfo("de-DE");
				OnTrack("Challenge", Bosses());
				// The lobby passes the card's prize as the mission shows it.
				Challenge race = (Challenge)RaceManager.Instance.AddRace("Challenge", true, null, I18n.Number(1500f));
				Won(race, "accept_race_prize");
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
			}
			Assert.Equal(1500f, Player.result.money);
		}
	}
}
