using JALVIVIK.DirtyRace;
using UnityEngine;
using Xunit;

namespace Tests.Garage
{
	/// <summary>Job 22: entering home, sleeping until the wake-up hour, leaving.</summary>
	public class HomeTests : WorldTest
	{
		readonly Home house;

		public HomeTests()
		{
			world.CameraSet("Home", "Home");
			World.UIPrefab("HomeUI", "Image_Walk", "Image_Drive");
			World.UIPrefab("ProgressSleep");
			GameObject go = new GameObject("Home_Redland");
			go.transform.SetParent(world.home.transform);
			house = go.AddComponent<Home>();
			house.id = "home_redland";
			house.exitPosition = World.Place(go.transform, "Exit", new Vector3(5f, 0f, 5f));
			house.cameraSleepPosition = World.Place(go.transform, "Bed", new Vector3(0f, 1f, 0f));
			house.lights = new GameObject[] { new GameObject("Lamp") };
			world.home.homes.Add(house);
			EngineLoop.Step(0.02f);
		}

		[Fact]
		public void HomeEventEntersThatHomeSleepingWakesAtTheHourHomeComputesLeavingDrives()
		{
			GM.Instance.Event(GameEventType.GAME, "HomeMode", "home_redland");
			Assert.Equal(GameController.Mode.HOME, world.ctrl.ActiveMode);
			Assert.NotNull(GM.Instance.GetUI("HomeUI"));

			// 08:00 on a new profile: up again at 14:00 the same day.
			GM.Instance.Event(GameEventType.UI, "sleep");
			EngineLoop.Run(1f);
			Assert.False(house.lights[0].activeSelf);
			EngineLoop.Run(4f);
			// Up at 14:00; the clock has run on since, a second or so (units of 1/150 h).
			Assert.InRange(Profile.time, 6f * GM.OneHour, 6f * GM.OneHour + 2f);
			Assert.True(house.lights[0].activeSelf);

			GM.Instance.Event(GameEventType.UI, "leave_home");
			Assert.Equal(GameController.Mode.DRIVE, world.ctrl.ActiveMode);
			EngineLoop.Step(0.02f);
			Assert.Null(GM.Instance.GetUI("HomeUI"));
		}

		[Theory]
		[InlineData(4f, 14f, 1)]   // before 08:00: 14:00 the next day
		[InlineData(10f, 20f, 0)]  // 09:00-15:00: 20:00 the same day
		[InlineData(23f, 8f, 1)]   // later: 08:00 the next day
		public void WakeUpHourFollowsTheHourOfGoingToBed(float bedtime, float wakeUp, int days)
		{
			Profile.time = ((bedtime - 8f + 24f) % 24f) * GM.OneHour;
			float day = Mathf.Floor(Profile.time / GM.OneDay);
			GM.Instance.Event(GameEventType.GAME, "HomeMode", "home_redland");

			GM.Instance.Event(GameEventType.UI, "sleep");
			EngineLoop.Run(9f);

			Assert.InRange(GM.Instance.Clock, wakeUp, wakeUp + 0.05f);
			Assert.Equal(day + days, Mathf.Floor(Profile.time / GM.OneDay + 1e-4f));
		}
	}
}
