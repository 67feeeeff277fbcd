/*
 * Tests MissionControl on a fresh garage profile: the intro missions offered in order, a new
 * mission chosen by its frequency and cooldown keys, a timeout once the garage sees a mission past
 * its limit, and a mission restored from a save. Each test registers mission prefabs and keys,
 * then drives Init, RemoveMission or a return to the garage. It then checks Mission, MissionName
 * and completedMissions.
 */
using JALVIVIK.DirtyRace;
using Xunit;

namespace Tests.Missions
{
	/// <summary>MissionControl picks, expires and stores missions.</summary>
	public class MissionControlTests : MissionTest
	{
		/// <summary>Race missions the game does not ship, listed with their keys: the frequency and
		/// cooldown rules are tried with values of the test's own.</summary>
		void Offer(string missions)
		{
			// Tutorial and BuyFirstCar stay at the head of the replaced list, so the intro
			// missions can still be found among the offered ones.
			Key("common.mission.missions", "Tutorial,BuyFirstCar," + missions);
			foreach (string m in missions.Split(','))
			{
				Prefab<RaceMission>(m).race = "Redland_TimeLap";
				// Every offered mission gets the same time limit of 2 and cooldown of 5, which the
				// frequency test reads as days.
				Key("mission." + m + ".timelimit", "2");
				Key("mission." + m + ".cooldown", "5");
			}
		}

		[Fact]
		public void GarageOffersTutorialThenFirstCarThenAMissionAndResultsSurviveSaveAndLoad()
		{
			Prefab<Tutorial>("Tutorial");
			Prefab<BuyFirstCar>("BuyFirstCar");
			Prefab<RaceMission>(raceMission).race = "Redland_TimeLap";

			mc.Init();
			Assert.IsType<Tutorial>(mc.Mission);
			mc.CompleteMission("Tutorial", Mission.Result.COMPLETED);
			mc.RemoveMission();
			Assert.IsType<BuyFirstCar>(mc.Mission);
			mc.CompleteMission("BuyFirstCar", Mission.Result.COMPLETED);
			mc.RemoveMission();
			Assert.Null(mc.Mission);

			// After both intro missions are removed, Init at three days and one second on offers
			// the race mission.
			Profile.time = 3 * GM.OneDay + 1f;
			mc.Init();
			Assert.Equal(raceMission, mc.MissionName);

			// Saving and reloading profile 1 must keep both intro results and the mission now
			// offered.
			Profile.Instance.Save();
			Profile.Instance.LoadProfile(1);
			Assert.Equal(Mission.Result.COMPLETED, mc.completedMissions["Tutorial"].lastResult);
			Assert.Equal(Mission.Result.COMPLETED, mc.completedMissions["BuyFirstCar"].lastResult);
			Assert.Equal(raceMission, mc.MissionName);
		}

		[Fact]
		public void NewMissionsGoByFrequencyInTheGarageOnlyThenRepeatsByCooldownAndRunsPerFrequency()
		{
			Offer("FreqLow,FreqHigh,FreqHighToo,FreqNever");
			Key("mission.FreqLow.frequency", "1");
			Key("mission.FreqHigh.frequency", "3");
			Key("mission.FreqHighToo.frequency", "3");
			Key("mission.FreqNever.frequency", "0");
			Key("mission.FreqLow.cooldown", "-1");
			// Both intro missions are marked completed, so the choice falls to the offered
			// missions.
			mc.completedMissions["Tutorial"] = new Mission.SaveData(1, 0, 0, 0, 0f, 0f, Mission.Result.COMPLETED);
			mc.completedMissions["BuyFirstCar"] = new Mission.SaveData(1, 0, 0, 0, 0f, 0f, Mission.Result.COMPLETED);
			Profile.time = 10 * GM.OneDay;

			// Outside the garage, Init offers nothing and leaves the name empty.
			gc.SwitchMode(GameController.Mode.DRIVE);
			mc.Init();
			Assert.Equal("", mc.MissionName);
			gc.SwitchMode(GameController.Mode.GARAGE);
			mc.Init();
			// FreqNever at frequency 0 and FreqLow at 1 lose to the two at frequency 3, of which
			// FreqHigh is expected.
			Assert.Equal("FreqHigh", mc.MissionName);

			// All done once: FreqLow never repeats, FreqNever ended a day ago (cooldown 5 days),
			// FreqHigh ran 6 times at frequency 3 (rate 2), FreqHighToo 9 times (rate 3).
			mc.completedMissions["FreqLow"] = new Mission.SaveData(1, 0, 0, 0, 0f, 0f, Mission.Result.COMPLETED);
			mc.completedMissions["FreqNever"] = new Mission.SaveData(1, 0, 0, 0, 0f, 9 * GM.OneDay, Mission.Result.COMPLETED);
			mc.completedMissions["FreqHigh"] = new Mission.SaveData(6, 0, 0, 0, 0f, 0f, Mission.Result.COMPLETED);
			mc.completedMissions["FreqHighToo"] = new Mission.SaveData(3, 3, 2, 1, 0f, 0f, Mission.Result.COMPLETED);
			mc.RemoveMission();
			Assert.Equal("FreqHigh", mc.MissionName);
			// With six fails FreqHigh has run 12 times, a rate of 12 / 3 = 4 against FreqHighToo's
			// 9 / 3 = 3, so FreqHighToo comes next.
			mc.completedMissions["FreqHigh"].fails = 6;
			mc.RemoveMission();
			Assert.Equal("FreqHighToo", mc.MissionName);
		}

		[Fact]
		public void AnAcceptedMissionTimesOutWhenTheGarageSeesItPastItsTimeLimit()
		{
			OfferRace();
			gm.Event(GameEventType.UI, "mission_start");
			Tick();
			float balance = player.Balance;

			// OfferRace starts at day 4 with two days to go, so the deadline is day 6: one second
			// before it no result is stored, and at day 6 the result is TIMEOUT.
			Profile.time = 6 * GM.OneDay - 1f;
			BackToGarage();
			Assert.False(mc.completedMissions.ContainsKey(raceMission));
			Profile.time = 6 * GM.OneDay;
			BackToGarage();
			Assert.Equal(Mission.Result.TIMEOUT, mc.completedMissions[raceMission].lastResult);
			// A timeout leaves the balance as it was after the start.
			Assert.Equal(balance, player.Balance);
		}

		[Fact]
		public void AMissionUnderWayIsRestoredFromTheSaveWithItsTimeLimit()
		{
			OfferRace();
			gm.Event(GameEventType.UI, "mission_start");
			Tick();
			Profile.Instance.Save();
			// The live mission object is destroyed, so the load must rebuild the mission from the
			// saved data alone.
			UnityEngine.Object.DestroyImmediate(mc.Mission.gameObject);

			Profile.Instance.LoadProfile(1);
			mc.Init();
			// Its rivals come back with the race's car type (mission.Race_Redland.cartype), not the default.
			Assert.NotEmpty(mc.Mission.opponents);
			Assert.All(mc.Mission.opponents, op => Assert.Equal(Driver.CarType.RACE, op.carType));
			mc.InitMission();
			Tick();
			Assert.Equal(raceMission, mc.Mission.name);
			// The reloaded mission keeps its day-6 deadline.
			Profile.time = 6 * GM.OneDay;
			BackToGarage();
			Assert.Equal(Mission.Result.TIMEOUT, mc.completedMissions[raceMission].lastResult);
		}
	}
}
