using JALVIVIK.DirtyRace;
using Xunit;

namespace Tests.Missions
{
	/// <summary>Job 36: a race mission is offered, accepted, and ended by the stored race result.</summary>
	public class RaceMissionTests : MissionTest
	{
		[Fact]
		public void AcceptingPaysStartMoneyAndWinningTheRaceCompletesAndPays()
		{
			RaceMission mission = OfferRace();
			Assert.Contains(events, e => e.StartsWith("Mission ") && e.EndsWith("mission_start,mission.intro.skip,mission_cancel"));
			float balance = player.Balance;

			gm.Event(GameEventType.UI, "mission_start");
			Assert.Equal(balance + 100f, player.Balance);
			Tick();

			Finished(1);
			BackToGarage();
			Assert.Equal(Mission.Result.COMPLETED, mc.completedMissions[raceMission].lastResult);
			Assert.Equal(balance + 600f, player.Balance);
			Assert.Equal(1, mc.raceMissionPoints);
		}

		[Fact]
		public void AWorsePlaceThanTheEventAsksNeitherCompletesNorPays()
		{
			OfferRace();
			gm.Event(GameEventType.UI, "mission_start");
			Tick();
			float balance = player.Balance;

			Finished(4);
			BackToGarage();
			Assert.False(mc.completedMissions.ContainsKey(raceMission));
			Assert.Equal(balance, player.Balance);

			Finished(2);
			BackToGarage();
			Assert.Equal(Mission.Result.COMPLETED, mc.completedMissions[raceMission].lastResult);
			Assert.Equal(balance + 500f, player.Balance);
		}

		[Fact]
		public void SkippingTheOfferEndsItSkippedUnpaidAndCostsAPoint()
		{
			OfferRace();
			float balance = player.Balance;

			gm.Event(GameEventType.UI, "mission_cancel");
			Assert.Equal(Mission.Result.SKIPPED, mc.completedMissions[raceMission].lastResult);
			Assert.Equal(balance, player.Balance);
			Assert.Equal(-1, mc.raceMissionPoints);
		}

		[Fact]
		public void AnEventsMissionWithoutPickedOpponentsIsOfferedAndPaysTooWhenAccepted()
		{
			OfferRace(RaceMission.Kind.Events);
			float balance = player.Balance;
			gm.Event(GameEventType.UI, "mission_start");
			Assert.Equal(balance + 100f, player.Balance);
		}
	}
}
