/*
 * Runs the BuyFirstCar mission through the MissionTest helpers. The constructor boots Main, the
 * dialog helper, the garage and the part prefabs. Start configures the mission prefab, marks the
 * tutorial completed, starts mission control and returns the running mission. ToTheTrackAndALap
 * accepts the test drive, goes to the track and raises a first lap. The tests check that two laps
 * pass the test drive and one does not, that the fixes and a won time lap complete the mission
 * with its 1000 payout, that the test drive leaves the car as it was, and what may be bought and
 * sold once the first car is owned.
 */
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.Missions
{
	/// <summary>The first car's test drive, its fixes and the won time lap complete the mission.</summary>
	public class BuyFirstCarTests : MissionTest
	{
		const string startCar = "Walea_77RustyV6_Custom";
		const string lap = "Mission_TimeLap_FirstCar";
		readonly DialogUi dialogs;

		/// <summary>The game running from its boot object (Charlie's offer shows a second later), the
		/// dialog UI, the garage, and the part prefabs the first car's blueprint names.</summary>
		public BuyFirstCarTests()
		{
			new GameObject("Main").AddComponent<Main>();
			dialogs = new DialogUi();
			Garage();
			TestCar.RegisterPrefabs();
		}

		BuyFirstCar Start()
		{
			// The prefab's fields are set before Init and InitMission read them.
			BuyFirstCar prefab = Prefab<BuyFirstCar>("BuyFirstCar");
			prefab.startCar = startCar;
			prefab.finishMoney = 1000f;
			prefab.requiredParts = new[] { "newspaper_walea.Tire_Offroad_new", "newspaper_walea.AntiRollBar_Front_new" };
			// The tutorial is recorded as completed before the mission starts.
			mc.completedMissions["Tutorial"] = new Mission.SaveData(1, 0, 0, 0, 0f, 0f, Mission.Result.COMPLETED);
			mc.Init();
			mc.InitMission();
			// A tick lets the started mission run its first update before it is returned.
			Tick();
			return (BuyFirstCar)mc.Mission;
		}

		/// <summary>The race the track sets up for the mission (a race prefab is an engine asset).</summary>
		void RaceOnTrack()
		{
			GameObject race = new GameObject(lap);
			// The race prefab is registered at the path under Prefabs/Races/Redland before the
			// track is loaded and the race added.
			Resources.AddAsset("Prefabs/Races/Redland/" + lap, race);
			race.AddComponent<TimeLap>().objectsName = "";
			RaceManager.Instance.LoadTrack("Redland");
			RaceManager.Instance.AddRace(lap, false);
		}

		/// <summary>The test drive taken at Charlie's offer, which puts the first car on the lift, the
		/// drive to the track and a first lap there. Gives the car.</summary>
		CarLogic ToTheTrackAndALap()
		{
			// Accepting Charlie's offer starts the test drive and puts the first car in the
			// player's hands.
			dialogs.Press("Let's see it");
			CarLogic car = player.car;
			Assert.Equal(startCar, car.Model);
			Tick(2);
			UI("go_to_track");
			Tick(2);
			gc.SwitchMode(GameController.Mode.RACE);
			RaceOnTrack();
			// This is the first lap only. The OneLap test shows it alone leaves the test drive
			// unfinished.
			gm.Event(GameEventType.RACE, "NewLap", player.Name);
			return car;
		}

		[Fact]
		public void TestDriveFixesAndAWonTimeLapCompleteIt()
		{
			BuyFirstCar mission = Start();
			CarLogic car = ToTheTrackAndALap();
			// The second lap is what lets the test drive count as done on the return to the
			// garage.
			gm.Event(GameEventType.RACE, "NewLap", player.Name);
			gc.SwitchMode(GameController.Mode.GARAGE);
			Assert.Equal(Mission.TaskState.DONE, mission.GetSemaphoreValue("testrun"));
			dialogs.Pass();
			Tick(2);

			UI("missioninfo_close");
			// After the steps below, all five fix semaphores are expected to be DONE: the changed
			// components, the installed front anti-roll bar, offroad tyres with air added, and the
			// ignition timing.
			UI("ComponentChanged", "Motor");
			UI("ComponentChanged", "Carburetor");
			AntiRollBar bar = TestCar.Prefab<AntiRollBar>("AntiRollBar", VComponent.AntiRollBar, SubSystem.Drive, 100f, 5f);
			bar.antiRollValue = 2;
			bar.isFront = true;
			TestCar.Register(bar);
			// The part is created from the registered AntiRollBar prefab, and its serial is passed
			// as the install event's data.
			UI("install_component", VFactory.Instance.CreatePart("AntiRollBar", "AntiRollBar", "Walea").serial.ToString());
			foreach (Tire tire in car.tires)
			{
				TestCar.Field(tire, "type", Tire.TireType.offroad);
				tire.Pressure = 0.625f;
			}
			gm.Event(GameEventType.CAR, "add_air_car");
			// Time is stopped before the update, so the 0.2 step does not also move the game
			// clock.
			gm.StopTime();
			gm.Update(0.2f);
			gm.Event(GameEventType.CAR, "ignition_timing_car", "1");
			Tick(2);

			foreach (string fix in new[] { "enginefix", "carbfix", "antirollchanged", "tirepressurefix", "ignitionfix" })
				Assert.Equal(Mission.TaskState.DONE, mission.GetSemaphoreValue(fix));
			// The balance is taken before the win, so the final check isolates the 1000
			// finishMoney.
			float balance = player.Balance;
			UI("go_to_track");
			gc.SwitchMode(GameController.Mode.RACE);
			// Position 1 in a finished time race counts as winning the lap.
			Finished(1);
			gc.SwitchMode(GameController.Mode.GARAGE);
			UI("buyfirstcar_done");
			Tick(3);
			Assert.Equal(Mission.Result.COMPLETED, mc.completedMissions["BuyFirstCar"].lastResult);
			Assert.Equal(balance + 1000f, player.Balance);
		}

		[Fact]
		public void TheTestDriveLeavesTheCarAsItWasThoughTheNotepadIsRead()
		{
			Start();
			// A player controller and the MissionInfo prefab with its Request_value label are
			// needed for the "Show" event.
			new GameObject("PlayerController").AddComponent<PlayerController>();
			Tests.GarageJobs.World.Asset("Prefabs/UI/MissionInfo", "MissionInfo", go =>
			{
				MissionInfo info = Tests.GarageJobs.World.Wired<MissionInfo>(go);
				Tests.GarageJobs.World.Child(info.labels, "Request_value").AddComponent<Text>();
				info.resultBadge = Tests.GarageJobs.World.Child(go, "Result").AddComponent<LocalizedText>();
			});
			CarLogic car = ToTheTrackAndALap();
			VComp motor = car.Get("Motor");
			float wear = motor.Modifier;
			motor.Modifier = wear - 0.2f; // as the laps wear it
			UI("Show", "MissionInfo");
			Assert.Equal("mission.BuyFirstCar.description".i18n(), gm.GetUI("MissionInfo").transform.Find("labels/Request_value").GetComponent<Text>().text);
			UI("Hide", "MissionInfo");
			gc.SwitchMode(GameController.Mode.GARAGE);
			// On the return to the garage, the motor's wear is back to its value before the test
			// drive.
			Assert.Equal(wear, motor.Modifier);
		}

		[Fact]
		public void OneLapDoesNotPassTheTestDrive()
		{
			BuyFirstCar mission = Start();
			ToTheTrackAndALap();
			events.Clear();
			gc.SwitchMode(GameController.Mode.GARAGE);
			Assert.Equal(Mission.TaskState.UNFINISHED, mission.GetSemaphoreValue("testrun"));
			// A failed test drive raises an event whose data ends with ",buyfirstcar_testfail".
			Assert.Contains(events, e => e.EndsWith(",buyfirstcar_testfail"));
		}

		[Fact]
		public void WithTheFirstCarOwnedItRefusesCarAdsAndSellingThatCar()
		{
			BuyFirstCar mission = Start();
			CarLogic car = TestCar.Build(startCar);
			Ad usedCar = new Ad { id = "227.OtherCar", category = Ad.Category.Usedcar };
			Ad part = new Ad { id = "newspaper_walea.Tire_Offroad_new", category = Ad.Category.Parts };
			// Before the first car is owned, a used car ad is still allowed.
			Assert.True(mission.AllowToBuy(usedCar));
			player.AddCar(startCar);
			Assert.False(mission.AllowToBuy(usedCar));
			Assert.False(mission.AllowToBuy(new Ad { id = "1.NewCar", category = Ad.Category.Newcar }));
			// Part ads stay allowed after the first car is owned.
			Assert.True(mission.AllowToBuy(part));
			car.Model = startCar;
			// A car whose model is the first car cannot be sold.
			Assert.False(mission.AllowToSell(car));
		}

		/// <summary>
		/// This hides the base Finished. It records the player's finished TIME race on Redland for
		/// the mission lap at the given position.
		/// </summary>
		new void Finished(int position)
		{
			player.AddRaceResult(new RaceResult { driver = player.Name, trackID = "Redland", race = lap, mode = Race.Mode.TIME, position = position, finished = true });
		}
	}
}
