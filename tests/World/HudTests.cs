/*
 * Tests that the HUDs show what they read. The first test covers gear, cash balance, frame rate
 * and clock. The second covers the race info window, its standings, the minimap and the checkpoint
 * pop-up. Components are built on inactive objects so their fields can be wired before they are
 * switched on. Prefab registers fake race assets under resource paths and records them, and
 * Dispose unregisters them, resets the race manager, reloads the starting scene and steps the
 * engine once before the base cleanup.
 */
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.World
{
	/// <summary>The HUDs show the values they read.</summary>
	public class HudTests : EngineTest
	{
		/// <summary>
		/// The object stays inactive after T is added; the caller sets T's fields and then switches
		/// the object on.
		/// </summary>
		static T Hud<T>(string name, params string[] texts) where T : Component
		{
			GameObject go = new GameObject(name);
			go.SetActive(false);
			foreach (string text in texts)
			{
				GameObject child = new GameObject(text);
				child.transform.SetParent(go.transform);
				child.AddComponent<Text>();
			}
			return go.AddComponent<T>();
		}

		static Text Text(Component hud, string name)
		{
			// The child is looked up by name, so it must have been built by Hud with that name.
			return hud.transform.Find(name).GetComponent<Text>();
		}

		/// <summary>
		/// The scene is taken when the test is constructed, so Dispose can reload it.
		/// </summary>
		readonly string scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
		/// <summary>
		/// Every path registered by Prefab, so that Dispose can clear each one.
		/// </summary>
		readonly System.Collections.Generic.List<string> assets = new System.Collections.Generic.List<string>();

		public override void Dispose()
		{
			// The race prefabs and the track are this test's only.
			foreach (string path in assets) Resources.AddAsset(path, null);
			RaceManager.Instance.Init(GM.Instance.Player);
			UnityEngine.SceneManagement.SceneManager.LoadScene(scene);
			EngineLoop.Step(0.02f);
			base.Dispose();
			Application.targetFrameRate = -1;
		}

		[Fact]
		public void DriveHudsShowGearCashFrameRateAndClock()
		{
			Profile.Instance.CreateProfile(1);
			TestCar.Build("PlayerCar");
			CarLogic car = GM.Instance.Player.SetActiveCar("PlayerCar");
			GameObject controller = new GameObject("GameController");
			controller.SetActive(false);
			GameController gc = controller.AddComponent<GameController>();
			controller.SetActive(true);

			// Every HUD here stays inactive until its field points at its child text.
			GearHud gear = Hud<GearHud>("Gear", "Text");
			gear.gear = Text(gear, "Text");
			DriverCashHUD cash = Hud<DriverCashHUD>("Cash", "Balance");
			cash.balance = Text(cash, "Balance");
			HUDFPS fps = new GameObject("FPSText").AddComponent<Text>().gameObject.AddComponent<HUDFPS>();
			ClockText clock = Hud<ClockText>("ClockHud", "Clock");
			foreach (Component hud in new Component[] { gear, cash, clock }) hud.gameObject.SetActive(true);

			car.Gear = (int)GearBox.Gears.D2;
			// 6.5 h of profile time shows on the clock as 14:30, eight hours later.
			Profile.time = 6.5f * GM.OneHour;
			GM.Instance.Player.Balance = 1234.5f;
			// One second is run at 40 steps per second before the HUDs are read.
			EngineLoop.Run(1f, 1f / 40);
			fps.fpsText.enabled = true;
			gc.LockFPS();
			EngineLoop.Step(1f / 40);

			Assert.Equal("2", gear.gear.text);
			// 1234.5 is shown with a dollar sign, a thousands comma and two decimals.
			Assert.Equal("$1,234.50", cash.balance.text);
			Assert.StartsWith("FPS:34 LPS:", fps.fpsText.text);
			Assert.Equal(Color.green, fps.fpsText.color);
			Assert.Equal("14:30", Text(clock, "Clock").text);
		}
	
		/// <summary>A prefab asset (built inactive, as the engine holds it).</summary>
		GameObject Prefab(string path, System.Action<GameObject> build)
		{
			assets.Add(path);
			// The object is named after the last part of the path, for example "Lap".
			GameObject go = new GameObject(path.Substring(path.LastIndexOf('/') + 1));
			go.SetActive(false);
			build(go);
			// The asset is registered while still inactive and only switched on afterwards.
			Resources.AddAsset(path, go);
			go.SetActive(true);
			return go;
		}

		static T Add<T>(Component parent, string name) where T : Component
		{
			GameObject go = new GameObject(name);
			go.transform.SetParent(parent.transform, false);
			// A new GameObject already has a Transform, so Add<Transform> returns that one; any
			// other type is added.
			return go.GetComponent<T>() ?? go.AddComponent<T>();
		}

		[Fact]
		public void TheRaceHudAndMinimapShowLapsPlacesTimesStandingsAndCars()
		{
			Profile.Instance.CreateProfile(1);
			Profile.Instance.Apply();
			// Redland is loaded before any of its race prefabs are registered.
			RaceManager.Instance.LoadTrack("Redland");
			EngineLoop.Step(0.02f);
			// A lap race of Redland: its centre line and start line, and the race prefab.
			Prefab("Prefabs/Races/Redland/RaceData/CenterLine", go =>
			{
				Add<Transform>(go.transform, "P0");
				Add<Transform>(go.transform, "P1").position = new Vector3(100, 0, 0);
			});
			Prefab("Prefabs/Races/Redland/RaceData/Checkpoints", go => Add<Checkpoint>(go.transform, "Start").Event = "Start");
			Prefab("Prefabs/Races/Redland/Lap", go =>
			{
				RaceLap lap = go.AddComponent<RaceLap>();
				// The engine's serialized strings and arrays are empty, not null.
				for (System.Type t = typeof(RaceLap); t != typeof(MonoBehaviour); t = t.BaseType)
				{
					foreach (System.Reflection.FieldInfo f in t.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly))
					{
						if (f.GetValue(lap) != null) continue;
						if (f.FieldType == typeof(string)) f.SetValue(lap, string.Empty);
						else if (f.FieldType.IsArray) f.SetValue(lap, System.Array.CreateInstance(f.FieldType.GetElementType(), 0));
					}
				}
				lap.folderName = "Redland";
				lap.centerLineName = "CenterLine";
				lap.checkpointsName = "Checkpoints";
				// Three laps show as "I 3"; with two laps already recorded, the current lap reads
				// 3.
				lap.numberOfLaps = 3;
				lap.minimapName = "Redland";
			});
			// The track's minimap: a 200 x 200 plan of x and z from 0 to 100, with its icons.
			Prefab("Prefabs/UI/Minimaps/Redland", go =>
			{
				go.AddComponent<RectTransform>().sizeDelta = new Vector2(200, 200);
				Minimap plan = go.AddComponent<Minimap>();
				// Positions from 0 to 100 in x and z map onto the 200 × 200 plan, with the plan's
				// centre at (0, 0).
				plan.maxPos = new Vector2(100, 100);
				plan.player = Add<Image>(go.transform, "Player").gameObject;
				plan.enemy = Add<Image>(go.transform, "Enemy").gameObject;
				plan.finishLine = Add<Image>(go.transform, "Finish").gameObject;
			});
			Driver player = GM.Instance.Player;
			TestCar.Build("PlayerCar");
			player.SetActiveCar("PlayerCar");
			Driver rival = new Driver("Rival");
			rival.car = TestCar.Build("RivalCar");
			rival.car.Driver = rival;
			Race race = RaceManager.Instance.AddRace("Lap", false);
			race.AddDriver(player);
			race.AddDriver(rival);
			// The best of these two laps, 61.25 s, shows as "01:01" and ".25".
			player.result.laps.Add(62.5f);
			player.result.laps.Add(61.25f);

			// The HUD window as its prefab holds it: a text per text field, the standings section
			// with its fixed children and the row template.
			GameObject window = new GameObject("RaceInfo");
			window.SetActive(false);
			RaceInfoHUD hud = window.AddComponent<RaceInfoHUD>();
			// Each public Text field gets its own child named after the field.
			foreach (System.Reflection.FieldInfo field in typeof(RaceInfoHUD).GetFields())
			{
				if (field.FieldType == typeof(Text)) field.SetValue(hud, Add<Text>(hud, field.Name));
			}
			hud.positionsSection = Add<RectTransform>(hud, "Positions");
			hud.positionsLabel = Add<RectTransform>(hud.positionsSection, "Label");
			hud.positionListTop = Add<RectTransform>(hud.positionsSection, "Top");
			hud.positionDisplayBottom = Add<RectTransform>(hud.positionsSection, "Bottom");
			// The row template carries the Num, Name and CarColor children that each standings row
			// copies.
			hud.positionTemplate = Add<RectTransform>(hud.positionsSection, "Row");
			Add<Text>(hud.positionTemplate, "Num");
			Add<Text>(hud.positionTemplate, "Name");
			Add<Image>(hud.positionTemplate, "CarColor");
			((Body)player.car.Get("Body", "Root")).Paintcolor = Color.red;
			window.SetActive(true);
			EngineLoop.Step(0.02f);
			EngineLoop.Step(0.02f);

			Assert.Equal("3", hud.lap.text);
			Assert.Equal("I 3", hud.lapCount.text);
			Assert.Equal("I 2", hud.driverCount.text);
			Assert.Equal("1", hud.pos.text);
			Assert.Equal("00:00", hud.actualTime.text);
			Assert.Equal("01:01", hud.bestTime.text);
			Assert.Equal(".25", hud.bestTimeHundredths.text);
			// Standings rows are named Position0, Position1 and so on, in race order.
			Transform first = hud.positionsSection.Find("Position0");
			Assert.Equal("1", first.Find("Num").GetComponent<Text>().text);
			Assert.Equal(player.Name, first.Find("Name").GetComponent<Text>().text);
			Assert.Equal(Color.red, first.Find("CarColor").GetComponent<Image>().color);
			Assert.Equal(rival.Name, hud.positionsSection.Find("Position1/Name").GetComponent<Text>().text);

			// The minimap the race shows when it gets ready, with its cars and finish line.
			Minimap minimap = RaceManager.Instance.GetMinimap();
			player.car.transform.position = new Vector3(75, 0, 25);
			rival.car.transform.position = new Vector3(20, 0, 80);
			minimap.AddCar(player.car);
			minimap.AddCar(rival.car);
			minimap.AddFinishLine(Vector3.zero, new Vector3(100, 0, 0));
			EngineLoop.Step(0.02f);
			// Player (75, 25): 75/100 · 200 − 100 = 50 and 25/100 · 200 − 100 = −50.
			Assert.True(new Vector2(50, -50) == minimap.transform.Find("PlayerCar").GetComponent<RectTransform>().anchoredPosition);
			// Rival (20, 80): 40 − 100 = −60 and 160 − 100 = 60.
			Assert.True(new Vector2(-60, 60) == minimap.transform.Find("RivalCar").GetComponent<RectTransform>().anchoredPosition);
			// The finish icon sits where (0, 0) maps: the plan's corner at (−100, −100).
			Assert.True(new Vector2(-100, -100) == minimap.finishLine.GetComponent<RectTransform>().anchoredPosition);

			// A checkpoint time pops up for 4 s.
			GM.Instance.Event(GameEventType.UI, "checkpoint_time", "01:02.37");
			Assert.Equal("01:02", hud.cpTime.text);
			Assert.Equal(".37", hud.cpTimeHundredths.text);
			Assert.True(hud.cpTime.gameObject.activeSelf);
			// After 4.1 s the pop-up has been hidden again.
			EngineLoop.Run(4.1f);
			Assert.False(hud.cpTime.gameObject.activeSelf);
		}
	}
}
