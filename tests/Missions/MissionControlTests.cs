using JALVIVIK.DirtyRace;
using Xunit;

namespace Tests.Missions
{
	/// <summary>Job 33: MissionControl picks, expires and stores missions.</summary>
	public class MissionControlTests : MissionTest
	{
		void Offer(string missions)
		{
			Key("common.mission.missions", "Tutorial,BuyFirstCar," + missions);
			foreach (string m in missions.Split(','))
			{
				Prefab<RaceMission>(m).race = "Redland_TimeLap";
				Key("mission." + m + ".timelimit", "2");
				Key("mission." + m + ".cooldown", "5");
			}
		}

		[Fact]
		public void GarageOffersTutorialThenFirstCarThenAMissionAndResultsSurviveSaveAndLoad()
		{
			Prefab<Tutorial>("Tutorial");
			Prefab<BuyFirstCar>("BuyFirstCar");
			Offer("RaceMissionA");
			Key("mission.RaceMissionA.frequency", "1");

			mc.Init();
			Assert.IsType<Tutorial>(mc.Mission);
			mc.CompleteMission("Tutorial", Mission.Result.COMPLETED);
			mc.RemoveMission();
			Assert.IsType<BuyFirstCar>(mc.Mission);
			mc.CompleteMission("BuyFirstCar", Mission.Result.COMPLETED);
			mc.RemoveMission();
			Assert.Null(mc.Mission);

			Profile.time = 3 * GM.OneDay + 1f;
			mc.Init();
			Assert.Equal("RaceMissionA", mc.MissionName);

			Profile.Instance.Save();
			Profile.Instance.LoadProfile(1);
			Assert.Equal(Mission.Result.COMPLETED, mc.completedMissions["Tutorial"].lastResult);
			Assert.Equal(Mission.Result.COMPLETED, mc.completedMissions["BuyFirstCar"].lastResult);
			Assert.Equal("RaceMissionA", mc.MissionName);
		}
	}
}
