/*
 * Plays the race mission that OfferRace sets up, which pays 100 on accepting and 500 on
 * completing. The tests accept through the dialog or the mission_start event, finish placed, skip
 * the offer and try the Events kind, then check the stored result, the balance and the race
 * mission points.
 */
using JALVIVIK.DirtyRace;
using Xunit;

namespace Tests.Missions
{
	/// <summary>A race mission is offered, accepted, and ended by the stored race result.</summary>
	public class RaceMissionTests : MissionTest
	{
		[Fact]
		public void AcceptingPaysStartMoneyAndWinningTheRaceCompletesAndPays()
		{
			DialogUi dialogs = new DialogUi();
			RaceMission mission = OfferRace();
			float balance = player.Balance;

			Assert.Equal(new[] { "Charlie: A quick race at Redland: win it and $500.00 is yours.", "Skip", "Race" }, dialogs.Shown());
			dialogs.Press("Race");
			// Accepting pays the prefab's startMoney at once, before any race is run.
			Assert.Equal(balance + 100f, player.Balance);
			Tick();

			Finished(1);
			BackToGarage();
			Assert.Equal(Mission.Result.COMPLETED, mc.completedMissions[raceMission].lastResult);
			// 100 on accepting plus 500 on completing gives 600 over the balance read before the
			// offer.
			Assert.Equal(balance + 600f, player.Balance);
			Assert.Equal(1, mc.raceMissionPoints);
		}

		[Fact]
		public void AWorsePlaceThanTheEventAsksNeitherCompletesNorPays()
		{
			OfferRace();
			gm.Event(GameEventType.UI, "mission_start");
			Tick();
			// Read after accepting, so only the finish money shows in the checks below.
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
			// The constructor set the points to 0, so one skip leaves -1.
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
