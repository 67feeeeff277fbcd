/*
 * Sets up a motel home with an exit point, a bed camera point and a lamp, and enters it through
 * the HomeMode game event. Sleeping turns the lamp off, moves the clock to a wake-up hour chosen
 * by the bedtime, and turns the lamp back on. Leaving returns to DRIVE mode and unloads HomeUI.
 * Arriving by car parks the car on the home's place, and leaving drives it out to the exit.
 */
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.GarageJobs
{
	/// <summary>Entering home, sleeping until the wake-up hour, leaving.</summary>
	public class HomeTests : WorldTest
	{
		readonly Home house;

		public HomeTests()
		{
			world.CameraSet("Home", "Home");
			// HomeUI carries Image_Walk and Image_Drive. The parking test expects Image_Drive to
			// be enabled when the player arrives by car.
			World.Asset("Prefabs/UI/HomeUI", "HomeUI", go =>
			{
				World.Child(go, "Image_Walk").AddComponent<Image>();
				World.Child(go, "Image_Drive").AddComponent<Image>();
			});
			World.UIPrefab("ProgressSleep");
			GameObject go = new GameObject("Motel");
			go.transform.SetParent(world.home.transform);
			house = go.AddComponent<Home>();
			house.id = "motel";
			house.exitPosition = World.Place(go.transform, "Exit", new Vector3(5f, 0f, 5f));
			house.cameraSleepPosition = World.Place(go.transform, "Bed", new Vector3(0f, 1f, 0f));
			house.lights = new GameObject[] { new GameObject("Lamp") };
			// The home is found by its id "motel" once it is in this list.
			world.home.homes.Add(house);
			EngineLoop.Step(0.02f);
		}

		[Fact]
		public void HomeEventEntersThatHomeSleepingWakesAtTheHourHomeComputesLeavingDrives()
		{
			GM.Instance.Event(GameEventType.GAME, "HomeMode", "motel");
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
			// Profile time 0 is 08:00, so the bedtime is shifted back 8 hours: 23:00 gives 15 h
			// and 04:00 gives 20 h.
			Profile.time = ((bedtime - 8f + 24f) % 24f) * GM.OneHour;
			// The whole days passed before sleeping; the wake day is compared against this.
			float day = Mathf.Floor(Profile.time / GM.OneDay);
			GM.Instance.Event(GameEventType.GAME, "HomeMode", "motel");

			GM.Instance.Event(GameEventType.UI, "sleep");
			EngineLoop.Run(9f);

			Assert.InRange(GM.Instance.Clock, wakeUp, wakeUp + 0.05f);
			// Waking at 08:00 the next day falls exactly on a day boundary. Adding 1e-4 keeps a
			// time just short of it from flooring to the previous day.
			Assert.Equal(day + days, Mathf.Floor(Profile.time / GM.OneDay + 1e-4f));
		}

		[Fact]
		public void DrivingHomeParksTheCarOnTheHomesPlaceAndLeavingDrivesItOut()
		{
			World.CarParts();
			CarLogic car = GM.Instance.Player.SetActiveCar("Walea_76");
			GM.Instance.Event(GameEventType.GAME, "HomeMode", "motel");
			// Arriving by car switches it to parking on place "motel_0". Leaving frees that place,
			// puts the car at the exit (5, 5) and gives control back to the player.
			Assert.Equal(AIMode.Parking, car.AiMode);
			Assert.Equal("Walea_76", ParkingManager.Instance.GetCarForPlace("motel_0"));
			Assert.True(GM.Instance.GetUI("HomeUI").transform.Find("Image_Drive").GetComponent<Image>().enabled);

			GM.Instance.Event(GameEventType.UI, "leave_home");
			Assert.Null(ParkingManager.Instance.GetCarForPlace("motel_0"));
			Assert.Equal(new Vector2(5f, 5f), new Vector2(car.transform.position.x, car.transform.position.z));
			Assert.Equal(AIMode.Player, car.AiMode);
			Assert.Equal(GameController.Mode.DRIVE, world.ctrl.ActiveMode);
		}
	}
}
