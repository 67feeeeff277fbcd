using JALVIVIK.DirtyRace;
using Xunit;

namespace Tests.Missions
{
	/// <summary>Job 36: a race mission is offered, accepted, and ended by the stored race result.</summary>
	public class RaceMissionTests : MissionTest
	{
		Driver player { get { return gm.Player; } }

		/// <summary>The intro missions done, four days on: the garage offers the race mission.</summary>
		RaceMission Offer(string name, RaceMission.Kind kind = RaceMission.Kind.Quicky)
		{
			RaceMission prefab = Prefab<RaceMission>(name);
			prefab.race = "Redland_Sprint";
			prefab.kind = kind;
			prefab.startMoney = 100f;
			prefab.finishMoney = 500f;
			Key("common.mission.missions", "Tutorial,BuyFirstCar," + name);
			Key("mission." + name + ".frequency", "1");
			Key("mission." + name + ".timelimit", "2");
			Key("mission." + name + ".cooldown", "5");
			mc.completedMissions["Tutorial"] = new Mission.SaveData(1, 0, 0, 0, 0f, 0f, Mission.Result.COMPLETED);
			mc.completedMissions["BuyFirstCar"] = new Mission.SaveData(1, 0, 0, 0, 0f, 0f, Mission.Result.COMPLETED);
			Profile.time = 4 * GM.OneDay;
			mc.Init();
			mc.InitMission();
			Tick();
			return (RaceMission)mc.Mission;
		}

		void Finished(int position)
		{
			player.AddRaceResult(new RaceResult { driver = player.Name, trackID = "Redland", race = "Sprint", mode = Race.Mode.RACE, position = position, finished = true });
		}

		void BackToGarage()
		{
			gc.SwitchMode(GameController.Mode.RACE);
			gc.SwitchMode(GameController.Mode.GARAGE);
		}

		[Fact]
		public void AcceptingPaysStartMoneyAndWinningTheRaceCompletesAndPays()
		{
			RaceMission mission = Offer("RaceMissionWin");
			Assert.Contains(events, e => e.StartsWith("Mission ") && e.EndsWith("mission_start,mission.intro.skip,mission_cancel"));
			float balance = player.Balance;

			gm.Event(GameEventType.UI, "mission_start");
			Assert.Equal(balance + 100f, player.Balance);
			Tick();

			Finished(1);
			BackToGarage();
			Assert.Equal(Mission.Result.COMPLETED, mc.completedMissions["RaceMissionWin"].lastResult);
			Assert.Equal(balance + 600f, player.Balance);
			Assert.Equal(1, mc.raceMissionPoints);
		}

		[Fact]
		public void AWorsePlaceThanTheEventAsksNeitherCompletesNorPays()
		{
			Offer("RaceMissionPlace");
			Key("events.Redland_Sprint.position", "3");
			gm.Event(GameEventType.UI, "mission_start");
			Tick();
			float balance = player.Balance;

			Finished(4);
			BackToGarage();
			Assert.False(mc.completedMissions.ContainsKey("RaceMissionPlace"));
			Assert.Equal(balance, player.Balance);

			Finished(2);
			BackToGarage();
			Assert.Equal(Mission.Result.COMPLETED, mc.completedMissions["RaceMissionPlace"].lastResult);
			Assert.Equal(balance + 500f, player.Balance);
		}

		[Fact]
		public void SkippingTheOfferEndsItSkippedUnpaidAndCostsAPoint()
		{
			Offer("RaceMissionSkip");
			float balance = player.Balance;

			gm.Event(GameEventType.UI, "mission_cancel");
			Assert.Equal(Mission.Result.SKIPPED, mc.completedMissions["RaceMissionSkip"].lastResult);
			Assert.Equal(balance, player.Balance);
			Assert.Equal(-1, mc.raceMissionPoints);
		}
	}
}
