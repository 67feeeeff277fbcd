using System;
using System.Linq;
using System.Threading.Tasks;
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using Xunit;

namespace Tests.Races
{
	/// <summary>The street race met while driving (StreetRace).</summary>
	public class StreetRaceTests : RaceTest
	{
		static void Set(StreetRace r)
		{
			r.numberOfLaps = 1;
			r.bossList = new string[0];
			r.money1st = 1000f;
			r.money2nd = 500f;
			r.money3rd = 250f;
		}

		[Fact]
		public void TheOpponentIsFoundTheBetMadeAndTheWinnerPaid()
		{
			// Drive mode adds the street race of its spot on InitStreetRace; the rival waits parked.
			OnTrack<StreetRace>("StreetRace", Set);
			StreetRace race = (StreetRace)RaceManager.Instance.AddRace("StreetRace", false);
			Assert.Equal(AIMode.Parking, race.drivers.Single(d => d != Player).AI);

			GM.Instance.Event(GameEventType.UI, "accept_bet_high");
			Assert.Equal(4000f, Player.Balance);
			Driver npc = race.drivers.Single(d => d != Player);
			Wait(2.9f);
			WaitFor("Start");
			Cross(race, Player, "Start");
			Cross(race, npc, "Start");
			Lap(race, Player);

			Assert.Equal(new[] { 1, 2 }, new[] { Player.result.position, npc.result.position });
			Assert.Equal(npc.Id, Player.result.otherDriver);
			Assert.Equal(6000f, Player.Balance);
			Assert.Equal(1, Player.RacePoints);
			Assert.Contains(npc.Id, Profile.Instance.beatenUpRacers);
		}

		[Fact]
		public void ARevheadTheWinnerBeatOnceTakesHimOn()
		{
			// Dingo, the revhead and a boss of this spot, lost to the player before.
			Player.AddBeatenUpRacer("dingo");
			OnTrack<StreetRace>("StreetRace", r =>
			{
				Set(r);
				r.bossList = new[] { "dingo" };
				r.driverSkill = Race.Skill.REVHEAD;
			});
			Task<Race> added = Task.Run(() => RaceManager.Instance.AddRace("StreetRace", false));
			Assert.True(added.Wait(TimeSpan.FromSeconds(10)), "the search for a rival never ends");
			Assert.Equal("dingo", added.Result.drivers.Single(d => d != Player).Id);
		}

		[Fact]
		public void WithNoRivalForTheSpotCharlieCallsTheRaceOff()
		{
			// A revhead spot, and the player has beaten no revhead yet: no rival takes him on.
			OnTrack<StreetRace>("StreetRace", r =>
			{
				Set(r);
				r.driverSkill = Race.Skill.REVHEAD;
			});
			Task added = Task.Run(() => RaceManager.Instance.AddRace("StreetRace", false));
			Assert.True(added.Wait(TimeSpan.FromSeconds(10)), "the search for a rival never ends");
			Assert.Contains(uiEvents, e => e.StartsWith("Dialog ") && e.EndsWith(",car_is_not_suitable"));
			Assert.Contains("Cancel", raceEvents);
		}
	}
}
