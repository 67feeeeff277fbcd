/*
 * Builds a GameController with Drive, Home and Shop modes, a player car, camera sets and a player
 * controller, and records every GM game event. The tests check that GAME events switch the active
 * mode, its controller state and its camera set, and that shops open only in their hours. They
 * also check that the measured frame rate caps Application.targetFrameRate and the fixed time
 * step. The frame rate and the event subscription are undone in Dispose.
 */
using System.Collections.Generic;
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using UnityEngine;
using Xunit;

namespace Tests.World
{
	/// <summary>The scene's GameController switches game modes on the GAME events its
	/// running Game receives, and caps the frame and logic rates from the measured frame rate.</summary>
	public class GameModeTests : EngineTest
	{
		/// <summary>
		/// Each event is stored as its name, a space and its data; Record fills it through
		/// GM.OnGameEvent.
		/// </summary>
		readonly List<string> events = new List<string>();
		GameController gc;
		PlayerController controller;
		Drive drive;
		HomeMode home;
		ShopMode shop;

		void Record(string name, string data)
		{
			events.Add(name + " " + data);
		}

		public GameModeTests()
		{
			Profile.Instance.CreateProfile(1);
			CarLogic car = TestCar.Build("PlayerCar");
			Profile.Instance.ActiveCar = "PlayerCar";
			Profile.Instance.AddCar("PlayerCar");
			Scene.AddCameraMounts(car, "Chase");
			Cams cams = Scene.AddCams("Race:Chase", "Home:Room", "Shop:Counter");
			controller = new GameObject("PlayerController").AddComponent<PlayerController>();

			GameObject go = new GameObject("GameController");
			// The object stays inactive until every mode, the controller and the cameras are
			// assigned, so the controller's components only run once their fields are set.
			go.SetActive(false);
			gc = go.AddComponent<GameController>();
			drive = Mode<Drive>(go, "Drive");
			home = Mode<HomeMode>(go, "Home");
			home.homeID = "Bungalow";
			shop = Mode<ShopMode>(go, "Shop");
			// The Parts shop keeps hours from 9 to 17 on the game clock.
			shop.shops = new[] { new ShopProperties { ID = "Parts", seller = "Sid", openingTime = 9, closingTime = 17 } };
			shop.shops[0].exitCarPosition = shop.carPosition;
			gc.driveMode = drive;
			gc.homeMode = home;
			gc.shopMode = shop;
			gc.player = controller;
			gc.cams = cams;
			gc.startMode = GameController.Mode.DRIVE;
			GM.OnGameEvent += Record;
			go.SetActive(true);
		}

		static T Mode<T>(GameObject parent, string name) where T : Game
		{
			GameObject go = new GameObject(name);
			go.transform.SetParent(parent.transform);
			T game = go.AddComponent<T>();
			game.carPosition = new GameObject(name + "CarPosition").transform;
			// Every mode places the car at (5, 0, 5).
			game.carPosition.position = new Vector3(5, 0, 5);
			return game;
		}

		public override void Dispose()
		{
			GM.OnGameEvent -= Record;
			base.Dispose();
			// LockFPS sets the frame rate, which outlives the scene (the engine's reset sets the time steps).
			Application.targetFrameRate = -1;
		}

		[Fact]
		public void GameEventsSwitchTheModeAndStartItsGame()
		{
			EngineLoop.Step(0.02f);
			Assert.Equal(GameController.Mode.DRIVE, gc.ActiveMode);
			Assert.True(drive.Active);
			Assert.Equal(PlayerController.State.DRIVE, controller.state);
			Assert.Equal("Race", CameraManager.Instance.CameraSet);

			events.Clear();
			GM.Instance.Event(GameEventType.GAME, "HomeMode", "Bungalow");
			Assert.Equal(GameController.Mode.HOME, gc.ActiveMode);
			Assert.Equal(GameController.Mode.DRIVE, gc.PreviousMode);
			Assert.Contains("ChangeGameMode HOME", events);
			// ChangeGameMode HOME is raised before GameModeChanged, which carries empty data.
			Assert.True(events.IndexOf("ChangeGameMode HOME") < events.IndexOf("GameModeChanged "));
			Assert.False(drive.Active);
			Assert.False(drive.gameObject.activeSelf);
			Assert.True(home.Active);
			Assert.Equal(PlayerController.State.HOME, controller.state);
			Assert.Equal("Home", CameraManager.Instance.CameraSet);
			Assert.Equal("HOME", Profile.lastMode);
		}
	
		[Fact]
		public void TheFrameRateMeasuredAfterASwitchCapsFrameAndLogicRates()
		{
			// GM runs the delayed LockFPS, as in the game (its clock at noon).
			Profile.time = 4 * GM.OneHour;
			new GameObject("Main").AddComponent<Main>();
			EngineLoop.Step(0.02f);
			// Before any measurement, frames are capped at 80, with logic at 80 steps a second.
			Assert.Equal(80, Application.targetFrameRate);
			Assert.Equal(1f / 80, Time.fixedDeltaTime, 5);

			// A steady 40 fps, 15% off, caps frames at 34; logic runs at Lerp(20, 50, 34 / 60) = 37.
			EngineLoop.Run(3.5f, 1f / 40);
			Assert.Equal(34, Application.targetFrameRate);
			Assert.Equal(1f / 37, Time.fixedDeltaTime, 5);
			// The longest step allowed is four logic steps.
			Assert.Equal(4f / 37, Time.maximumDeltaTime, 5);

			Profile.VisualQualitySettings.vSyncToggle = 1;
			// With vSync on, the cap returns to 80 and logic to 50 steps a second.
			gc.LockFPS();
			Assert.Equal(80, Application.targetFrameRate);
			Assert.Equal(1f / 50, Time.fixedDeltaTime, 5);
		}
	
		[Fact]
		public void AShopAdmitsOnlyInItsHoursAndTheSameModeIsNotSwitchedAgain()
		{
			EngineLoop.Step(0.02f);
			events.Clear();
			GM.Instance.Event(GameEventType.GAME, "Drive");
			// Asking for the mode that is already active raises no ChangeGameMode.
			Assert.DoesNotContain("ChangeGameMode DRIVE", events);

			Profile.time = 9 * GM.OneHour;
			// A Profile.time of 9 hours reads as 17 on the clock, just as 4 read as noon, so the
			// clock runs eight hours ahead; at its closing hour of 17 the shop refuses.
			Assert.Equal(17f, GM.Instance.Clock);
			GM.Instance.Event(GameEventType.GAME, "ShopMode", "Parts");
			Assert.Equal(GameController.Mode.DRIVE, gc.ActiveMode);
			Assert.True(drive.Active);

			Profile.time = 2 * GM.OneHour;
			// Two hours gives a clock of 10, inside 9 to 17, so the shop opens.
			GM.Instance.Event(GameEventType.GAME, "ShopMode", "Parts");
			Assert.Equal(GameController.Mode.SHOP, gc.ActiveMode);
			Assert.True(shop.Active);
			Assert.Equal("Parts", shop.shopID);
			Assert.Equal("Shop", CameraManager.Instance.CameraSet);
		}

		[Fact]
		public void ASteadyFrameRateAbove60IsCappedAt60()
		{
			Profile.time = 4 * GM.OneHour;
			new GameObject("Main").AddComponent<Main>();
			EngineLoop.Step(0.02f);
			EngineLoop.Run(3.5f, 1f / 75);
			Assert.Equal(60, Application.targetFrameRate);
			// 75 fps lies above 60, so frames are capped at 60, and logic gets Lerp(20, 50, 60 /
			// 60) = 50.
			Assert.Equal(1f / 50, Time.fixedDeltaTime, 5);
		}

		/// <summary>A frame rate that drops once while it is measured (50 fps, then 40) still
		/// caps the frames between the two rates, 15% off.</summary>
		[Fact]
		public void AFrameRateThatDropsOnceIsCappedBetweenItsTwoRates()
		{
			Profile.time = 4 * GM.OneHour;
			new GameObject("Main").AddComponent<Main>();
			EngineLoop.Step(0.02f);
			EngineLoop.Run(2f, 1f / 50);
			EngineLoop.Run(1.5f, 1f / 40);
			// The bounds are 40 and 50 fps less 15%: 34 and 42.5, and the upper one is rounded
			// down to 42.
			Assert.InRange(Application.targetFrameRate, 34, 42);
		}

		/// <summary>A controller with no start mode stays inert but still measures the frame rate,
		/// and locks it when asked.</summary>
		[Fact]
		public void AControllerWithNoStartModeStillLocksTheFrameRate()
		{
			// The scene's controller is switched off, so only the inert one answers LockFPS.
			gc.gameObject.SetActive(false);
			GameObject go = new GameObject("Inert");
			go.SetActive(false);
			go.AddComponent<GameController>().startMode = GameController.Mode.NONE;
			go.SetActive(true);
			EngineLoop.Run(1f, 1f / 50);
			GM.Instance.Event(GameEventType.GAME, "LockFPS");
			// 50 fps less 15% is 42.5, capped at 42.
			Assert.Equal(42, Application.targetFrameRate);
		}
	}
}
