/*
 * Tests of the world map. Clicking the map icon opens it. A "Go" UI event loads a track's scene
 * and records where the player is travelling, and the mission markers show either the active
 * mission's track or the way to its map. It also checks that no map opens without a car, that Go
 * does nothing while the player is busy, and that an unknown track raises a message. The
 * constructor starts a profile with a player car, registers the map prefab and builds a game
 * controller, and Dispose undoes each of these.
 */
using System.Collections.Generic;
using System.Reflection;
using JALVIVIK.DirtyRace;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.World
{
	/// <summary>The map icon opens the world map, whose "Go" travels to a track through
	/// RaceManager.LoadTrack, and the map marks the active mission's place.</summary>
	public class MapTests : EngineTest
	{
		/// <summary>
		/// The scene is taken at construction so Dispose can reload it after a test has travelled.
		/// </summary>
		readonly string scene = SceneManager.GetActiveScene().name;
		GameController gc;

		public MapTests()
		{
			// A new game, as GameProfile starts one: the profile applied sets up the race manager.
			Profile.Instance.CreateProfile(1);
			Profile.Instance.Apply();
			TestCar.Build("PlayerCar");
			GM.Instance.Player.SetActiveCar("PlayerCar");
			// GM.GetUI("Map") returns the opened copy of this prefab.
			Resources.AddAsset("Prefabs/UI/Map", MapPrefab());
			// The scene's game controller and player, which the map needs.
			GameObject go = new GameObject("GameController");
			go.SetActive(false);
			gc = go.AddComponent<GameController>();
			gc.player = new GameObject("PlayerController").AddComponent<PlayerController>();
			go.SetActive(true);
			EngineLoop.Step(0.02f);
		}

		public override void Dispose()
		{
			// The mission prefabs are registered only by some tests; clearing a path that was
			// never set just registers null.
			foreach (string path in new[] { "Prefabs/UI/Map", "Prefabs/Missions/MountainRace", "Prefabs/Missions/ImalonaRace" })
			{
				Resources.AddAsset(path, null);
			}
			MissionControl.Instance.MissionName = string.Empty;
			RaceManager.Instance.Init(GM.Instance.Player);
			GM.Instance.travelToGameMode = GameController.Mode.NONE;
			GM.Instance.travelToTrack = string.Empty;
			SceneManager.LoadScene(scene);
			EngineLoop.Step(0.02f);
			base.Dispose();
		}

		/// <summary>The map prefab: a child for each of Map's objects, and on each map the mission
		/// markers, named after a place on it or another map.</summary>
		static GameObject MapPrefab()
		{
			GameObject go = new GameObject("Map");
			go.SetActive(false);
			Map map = go.AddComponent<Map>();
			foreach (FieldInfo field in typeof(Map).GetFields())
			{
				// Only single GameObject fields get a child named after the field, such as
				// noorduMap and yanaginMap; the marker arrays are filled below.
				if (field.FieldType == typeof(GameObject)) field.SetValue(map, Child(go, field.Name));
			}
			// Each marker is named after a track on this map or after another map the mission lies
			// through.
			map.RedlandMissions = Markers(go, "Imalona", "Gutta", "Yanagin", "Dooga");
			map.YanaginMissions = Markers(go, "Yanagin", "MountYanagin", "Redland", "Dooga");
			map.DoogaMissions = Markers(go, "DoogaMine", "BoodjaLake400", "Redland", "Yanagin");
			go.SetActive(true);
			return go;
		}

		static GameObject Child(GameObject parent, string name)
		{
			GameObject go = new GameObject(name);
			go.transform.SetParent(parent.transform);
			return go;
		}

		static GameObject[] Markers(GameObject parent, params string[] names)
		{
			GameObject[] markers = new GameObject[names.Length];
			for (int i = 0; i < names.Length; i++) markers[i] = Child(parent, names[i]);
			return markers;
		}

		static Map OpenMap()
		{
			GameObject icon = new GameObject("MapIcon");
			icon.SetActive(false);
			icon.AddComponent<MapIcon>().eventName = "Map";
			icon.GetComponent<MapIcon>().icon = icon.AddComponent<SpriteRenderer>();
			icon.SetActive(true);
			// The message stands in for a mouse click on the icon.
			icon.SendMessage("OnMouseDown");
			GameObject map = GM.Instance.GetUI("Map");
			// Null means the click opened no map.
			return map != null ? map.GetComponent<Map>() : null;
		}

		static string[] Marked(GameObject[] markers)
		{
			List<string> names = new List<string>();
			// Names of the active markers, in array order.
			foreach (GameObject marker in markers) if (marker.activeSelf) names.Add(marker.name);
			return names.ToArray();
		}

		[Fact]
		public void TheMapIconOpensTheMapAndGoTravelsToTheTrack()
		{
			Map map = OpenMap();
			Assert.NotNull(map);
			Assert.True(map.noorduMap.activeSelf);
			Assert.False(map.yanaginMap.activeSelf);

			// Go closes the map, sets the track, loads its scene and records a RACE travel to it.
			GM.Instance.Event(GameEventType.UI, "Go", "MountYanagin");
			EngineLoop.Step(0.02f);
			Assert.Null(GM.Instance.GetUI("Map"));
			Assert.Equal("MountYanagin", RaceManager.Instance.TrackID);
			Assert.Equal("Yanagin", SceneManager.GetActiveScene().name);
			Assert.Equal(GameController.Mode.RACE, GM.Instance.travelToGameMode);
			Assert.Equal("MountYanagin", GM.Instance.travelToTrack);
		}

		[Fact]
		public void TheMapMarksTheMissionsTrackOrTheWayToItsMap()
		{
			RaceMission prefab = new GameObject("MountainRace").AddComponent<RaceMission>();
			// The mission's race is on MountYanagin, which is on the Yanagin map.
			prefab.race = "MountYanagin_Sprint";
			Resources.AddAsset("Prefabs/Missions/MountainRace", prefab.gameObject);
			Assert.True(MissionControl.Instance.Load("MountainRace"));
			EngineLoop.Step(0.02f);

			Map map = OpenMap();
			// On the Redland map only the way to Yanagin is marked.
			Assert.Equal(new[] { "Yanagin" }, Marked(map.RedlandMissions));
			// ChangeMap updates the map that is already open; it is not opened again.
			GM.Instance.Event(GameEventType.UI, "ChangeMap", "Yanagin");
			Assert.Equal(new[] { "MountYanagin" }, Marked(map.YanaginMissions));

			// The mission name is cleared before the next mission is loaded.
			MissionControl.Instance.MissionName = string.Empty;
			prefab = new GameObject("ImalonaRace").AddComponent<RaceMission>();
			prefab.race = "Imalona_Sprint";
			Resources.AddAsset("Prefabs/Missions/ImalonaRace", prefab.gameObject);
			Assert.True(MissionControl.Instance.Load("ImalonaRace"));
			EngineLoop.Step(0.02f);
			GM.Instance.Event(GameEventType.UI, "ChangeMap", "Boodja");
			// Shown from the Boodja map, the Imalona race is reached through Redland.
			Assert.Equal(new[] { "Redland" }, Marked(map.DoogaMissions));
		}
	
		[Fact]
		public void NoMapWithoutACarAndNoTravelWhileBusy()
		{
			// On foot, without a car.
			JALVIVIK.Vehicle.CarLogic car = GM.Instance.Player.car;
			// With no car the click opens no map.
			GM.Instance.Player.car = null;
			Assert.Null(OpenMap());

			GM.Instance.Player.car = car;
			Assert.NotNull(OpenMap());
			GM.Instance.Player.Busy = true;
			try
			{
				GM.Instance.Event(GameEventType.UI, "Go", "Imalona");
				EngineLoop.Step(0.02f);
				// While the player is busy, Go leaves the map open and loads no track.
				Assert.NotNull(GM.Instance.GetUI("Map"));
				Assert.Equal(string.Empty, RaceManager.Instance.TrackID);
			}
			finally
			{
				// Busy is put back even when an assertion fails, so the other tests start with a
				// free player.
				GM.Instance.Player.Busy = false;
			}
		}

		[Fact]
		public void GoToATrackThatCannotBeLoadedSaysSo()
		{
			List<string> messages = new List<string>();
			// Only "Message" UI events are recorded.
			GM.GameEvent record = (name, data) => { if (name == "Message") messages.Add(data); };
			GM.OnUIEvent += record;
			OpenMap();
			GM.Instance.Event(GameEventType.UI, "Go", "Atlantis");
			// OnUIEvent is static, so the handler is removed before the assertion, while nothing
			// else can raise the event.
			GM.OnUIEvent -= record;
			// Exactly one message is raised for the unknown track.
			Assert.Equal(new[] { "This track cannot be loaded." }, messages);
		}
	}
}
