using System.Linq;
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using UnityEngine;
using Xunit;

namespace Tests.Missions
{
	/// <summary>The tutorial's steps move on by the garage's events; its rules on parts.</summary>
	public class TutorialTests : MissionTest
	{
		readonly DialogUi dialogs;

		public TutorialTests()
		{
			// The boot object, whose Main runs GM's loop and with it the dialogs shown later.
			new GameObject("Main").AddComponent<Main>();
			dialogs = new DialogUi();
		}

		/// <summary>The tutorial offered in the garage, and answered: started, unless told otherwise.</summary>
		Tutorial Start(string answer = "Show me")
		{
			Tutorial prefab = Prefab<Tutorial>("Tutorial");
			prefab.requiredCars = new[] { "226.TutorialCar" };
			prefab.requiredParts = new[] { "newspaper_walea.Motor_SV6_Walea_complete", "newspaper_walea.Airfilter_Walea_new",
				"newspaper_walea.OilFilter_Walea_new", "newspaper_walea.Exhaust_Walea_V_single", "newspaper_walea.ExhaustManifold_V6_Walea_new" };
			mc.Init();
			mc.InitMission();
			Tick();
			dialogs.Press(answer);
			Tick(2);
			return (Tutorial)mc.Mission;
		}

		/// <summary>What Garage.BuyItem does for a car ad: the car (its ignition worn) joins the
		/// player's cars, goes on the lift and the purchase is told.</summary>
		CarLogic BuyCar(string name)
		{
			CarLogic car = TestCar.Build(name);
			car.Get("Ignition", "Root").Modifier = 0.9f;
			player.AddCar(name);
			player.SetActiveCar(name, false);
			gm.Event(GameEventType.CAR, "buy_car", name);
			return car;
		}

		/// <summary>Buys the newspaper's ad as the ad dialog's buy answer does (Newspaper.BuyItem); the
		/// garage brings the part to its store. Gives the part bought.</summary>
		VComp Buy(Garage garage, string ad)
		{
			VComp[] store = garage.GetStoreItems();
			gm.Newspaper.BuyItem("newspaper_walea." + ad);
			return garage.GetStoreItems().Except(store).Single();
		}

		/// <summary>Buys the part's ad and fits the part from the store on the mount, as the notepad's
		/// mount and the store's install button do.</summary>
		void Fit(Garage garage, string ad, VComp parent, string mount)
		{
			VComp part = Buy(garage, ad);
			GM.installParent = parent.serial;
			GM.installMountPoint = mount;
			UI("install_component", part.serial.ToString());
		}

		void Car(string name, string data = "") { gm.Event(GameEventType.CAR, name, data); }

		/// <summary>The engine step's work: the V6 in, with its manifold, midpipe and new filters fitted
		/// (the old oil filter removed), so lowering the lift ends the step.</summary>
		void SwapEngine(Garage garage, CarLogic car)
		{
			// The parts' prefabs (engine assets): the V6, its manifold, the V single midpipe, a filter.
			TestCar.Register(TestCar.Prefab<Motor>("Engine_SV6", VComponent.Motor, SubSystem.Power, 3000f, 150f));
			ExhaustManifold manifold = TestCar.Prefab<ExhaustManifold>("ExhaustManifold_V6", VComponent.ExhaustManifold, SubSystem.Power, 200f, 12f, "Tip");
			manifold.distribution = Motor.Distributions.V6;
			manifold.TipPositionR = manifold.transform.Find("Tip");
			manifold.smokeR = manifold.backfireR = manifold.TipPositionR.gameObject.AddComponent<ParticleSystem>();
			manifold.idleSFXR = manifold.TipPositionR.gameObject.AddComponent<AudioSource>();
			TestCar.Register(manifold);
			ExhaustMidpipe midpipe = TestCar.Prefab<ExhaustMidpipe>("Exhaust_V_single", VComponent.ExhaustMidpipe, SubSystem.Power, 150f, 10f, "MufflerMountR");
			midpipe.forV = true;
			midpipe.tipPositionR = midpipe.transform.Find("MufflerMountR");
			TestCar.Register(midpipe);
			TestCar.Register(TestCar.Prefab<AirFilter>("AirFilter", VComponent.AirFilter, SubSystem.Power, 20f, 1f));

			Assert.Equal("Engine_SV6", Buy(garage, "Motor_SV6_Walea_complete").name);
			// The V6 in the car: this car's own motor made one stands in for the bought one (so its
			// accessories stay on), installed and changed as the store and the notepad tell it.
			Motor motor = (Motor)car.Get("Motor", "Root");
			motor.distribution = Motor.Distributions.V6;
			motor.idleSFX = motor.gameObject.AddComponent<AudioSource>(); // the V6's idle sound, which the manifold's outlet plays
			UI("install_component", motor.serial.ToString());
			UI("ComponentChanged", "Motor");
			Fit(garage, "ExhaustManifold_V6_Walea_new", motor, "ExhaustManifoldMount");
			Fit(garage, "Exhaust_Walea_V_single", car.Get("Body"), "ExhaustMidpipeMount");
			Fit(garage, "Airfilter_Walea_new", car.Get("Carburetor"), "AirFilterMount");
			UI("remove_component", car.Get("OilFilter").serial.ToString());
			Fit(garage, "OilFilter_Walea_new", motor, "OilFilterMount");
		}

		[Fact]
		public void EachStepsEventsMoveTheTutorialOnToItsEnd()
		{
			Garage garage = Garage();
			Tutorial tutorial = Start();

			CarLogic car = BuyCar("TutorialCar");
			VComp oldFilter = car.Get("OilFilter");
			oldFilter.Modifier = 0.5f; // worn: the filters step replaces it
			UI("car_info");
			dialogs.Pass();
			UI("missioninfo_close");
			Tick(2);
			Car("wash_car");
			UI("carlift_position_up");
			dialogs.Pass();
			Tick(2);

			SwapEngine(garage, car);
			UI("carlift_position_down");
			Tick(2);

			UI("tutorial_service_start");
			Car("full_oil_car", "5");
			Car("add_water_car", "5");
			foreach (Tire tire in car.tires) tire.Pressure = 0.625f;
			Car("add_air_car");
			Car("ignition_timing_car", "1");
			Tick(2);
			Car("paint_car");
			Tick(2);
			UI("garage_no_service");
			dialogs.Pass();
			Tick();

			foreach (Mission.Task task in tutorial.GetTasklist()) Assert.Equal(Mission.TaskState.DONE, task.state);
			Assert.Equal(Mission.Result.COMPLETED, mc.completedMissions["Tutorial"].lastResult);
			Assert.Equal(0, player.NumberOfCars);
		}

		[Fact]
		public void SkippedAtItsOfferItEndsAndSavingIsOnAgain()
		{
			Start("Skip it");
			Assert.Equal(Mission.Result.SKIPPED, mc.completedMissions["Tutorial"].lastResult);
			Assert.Contains("enable_save true", events);
		}

		[Fact]
		public void WithOilWaterAndTyresServicedCharlieAsksForTheEngineTest()
		{
			Garage garage = Garage();
			Start();
			CarLogic car = BuyCar("TutorialCar");
			tutorialStep(4, garage, car);

			UI("tutorial_service_start");
			Car("full_oil_car", "5");
			Car("add_water_car", "5");
			foreach (Tire tire in car.tires) tire.Pressure = 0.625f;
			events.Clear();
			Car("add_air_car");
			Assert.Contains(events, e => e.StartsWith("Dialog ") && e.EndsWith(",tutorial_engine_test"));
		}

		[Fact]
		public void LoweredBeforeTheEngineWorkTheLiftKeepsTheEngineStepUntilItIsUpAgain()
		{
			Garage();
			Start();
			BuyCar("TutorialCar");
			tutorialStep(3, null, null);
			UI("carlift_position_down");
			Tick(2);
			Assert.DoesNotContain(events, e => e.EndsWith(",tutorial_service"));
			UI("carlift_position_up");
			events.Clear();
			UI("mission_help");
			Assert.DoesNotContain(events, e => e.EndsWith(",tutorial_move_lift_up"));
		}

		[Fact]
		public void SkippedInItsServiceStepItLeavesTheNextCarsEngineAlone()
		{
			Garage garage = Garage();
			Tutorial tutorial = Start();
			tutorialStep(4, garage, BuyCar("TutorialCar"));
			UI("tutorial_service_start");
			UI("mission_cancel");
			Tick();
			Assert.Equal(Mission.Result.SKIPPED, mc.completedMissions["Tutorial"].lastResult);
			// The result's notepad shows; closing it removes the mission (MissionInfo.CloseMission).
			mc.RemoveMission();
			Tick();

			CarLogic car = BuyCar("NextCar");
			car.Driver = player;
			car.AiMode = AIMode.Player;
			events.Clear();
			EngineLoop.Run(12f);
			Assert.Equal(MotorState.Idle, car.motor.state);
			Assert.DoesNotContain(events, e => e.EndsWith(",tutorial_engine_running"));
		}

		/// <summary>Moves the tutorial to the step given, as its steps' last events do; the engine
		/// step's work is done before its lift comes down.</summary>
		void tutorialStep(int step, Garage garage, CarLogic car)
		{
			string[] ends = { "", "missioninfo_close", "carlift_position_up", "carlift_position_down" };
			for (int i = 1; i < step; i++)
			{
				if (i == 1) UI("car_info");
				if (i == 1) dialogs.Pass();
				if (i == 3) SwapEngine(garage, car);
				UI(ends[i]);
				if (i == 2) dialogs.Pass();
				Tick(2);
			}
		}

		[Fact]
		public void ItAllowsRemovingFixingBuyingAndSellingOnlyWhatItsStepsNeed()
		{
			Tutorial tutorial = Start();
			Motor stock = TestCar.Prefab<Motor>("Engine_V8", VComponent.Motor, SubSystem.Power, 3000f, 150f);
			stock.distribution = Motor.Distributions.V8;
			Motor v6 = TestCar.Prefab<Motor>("Engine_SV6", VComponent.Motor, SubSystem.Power, 3000f, 150f);
			v6.distribution = Motor.Distributions.V6;
			VComp airFilter = TestCar.Prefab<AirFilter>("AirFilter", VComponent.AirFilter, SubSystem.Power, 20f, 1f);
			VComp midpipe = TestCar.Prefab<ExhaustMidpipe>("Midpipe", VComponent.ExhaustMidpipe, SubSystem.Power, 50f, 5f);
			VComp body = TestCar.Prefab<Body>("Body", VComponent.Body, SubSystem.Hull, 2000f, 400f);
			VComp battery = TestCar.Prefab<Battery>("Battery", VComponent.Battery, SubSystem.Electric, 80f, 15f);

			Assert.True(tutorial.AllowPartToRemove(v6));
			Assert.True(tutorial.AllowPartToRemove(airFilter));
			Assert.True(tutorial.AllowPartToRemove(midpipe));
			events.Clear();
			Assert.False(tutorial.AllowPartToRemove(stock, true));
			Assert.False(tutorial.AllowPartToRemove(battery, true));
			Assert.Equal(new[] { "DialogClear ", "Dialog Charlie,tutorial_keep_engine", "DialogClear ", "Dialog Charlie,tutorial_keep_parts_on" }, events);

			Assert.True(tutorial.AllowPartToFix(body));
			Assert.True(tutorial.AllowPartToFix(v6));
			Assert.False(tutorial.AllowPartToFix(stock));
			Assert.False(tutorial.AllowPartToFix(battery));

			Ad motorAd = new Ad { id = "newspaper_walea.Motor_SV6_Walea_complete", category = Ad.Category.Parts };
			Ad otherCar = new Ad { id = "227.OtherCar", category = Ad.Category.Usedcar };
			Ad tutorialCar = new Ad { id = "226.TutorialCar", category = Ad.Category.Usedcar };
			Assert.False(tutorial.AllowToBuy(motorAd));
			Assert.False(tutorial.AllowToBuy(otherCar));
			Assert.True(tutorial.AllowToBuy(tutorialCar));
			CarLogic car = BuyCar("TutorialCar");
			Assert.False(tutorial.AllowToBuy(tutorialCar));
			Assert.True(tutorial.AllowToBuy(motorAd));
			Assert.False(tutorial.AllowToBuy(new Ad { id = "newspaper_walea.Battery", category = Ad.Category.Parts }));

			Assert.False(tutorial.AllowToSell(car));
			Assert.False(tutorial.AllowToSell(battery));
		}

		[Fact]
		public void SkippingRefundsTheMoneySpentAndTakesBackTheCarAndParts()
		{
			Tutorial tutorial = Start();
			float balance = player.Balance;
			BuyCar("TutorialCar");
			player.Balance -= 1200f;
			ParkingHouse garage = ParkingManager.Instance.GetParkingHouse("garage");
			garage.AddItemToStore(new UnityEngine.GameObject("Storage").transform, TestCar.Prefab<Battery>("Battery", VComponent.Battery, SubSystem.Electric, 80f, 15f));

			tutorial.Cancel();
			Assert.Equal(Mission.Result.SKIPPED, mc.completedMissions["Tutorial"].lastResult);
			Assert.Equal(balance, player.Balance);
			Assert.Equal(0, player.NumberOfCars);
			Assert.Empty(garage.GetStoreItems());
		}
	}
}
