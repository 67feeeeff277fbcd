using System.Collections.Generic;
using JALVIVIK.DirtyRace;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Tests.Missions
{
	/// <summary>
	/// A new profile in the Redland garage: a game controller switched to GARAGE, no mission yet.
	/// Mission prefabs are engine assets: Prefab builds one as the engine holds it and registers it
	/// where MissionControl loads it. Keys that only a test needs are set with Key and put back after.
	/// </summary>
	public abstract class MissionTest : EngineTest
	{
		protected readonly MissionControl mc = MissionControl.Instance;
		protected readonly GM gm = GM.Instance;
		protected readonly List<string> events = new List<string>();
		protected GameController gc;
		readonly Dictionary<string, string> savedKeys = new Dictionary<string, string>();
		readonly List<string> assets = new List<string>();

		protected MissionTest()
		{
			Profile.Instance.CreateProfile(1);
			Profile.Instance.Name = "Sam";
			gm.StartNewGame();
			Profile.Instance.Apply();
			mc.LastMissionTime = 0f;
			mc.raceMissionPoints = 0;
			gm.Start();
			SceneManager.LoadScene("Redland");
			EngineLoop.Step(0.02f);
			gc = new GameObject("GameController").AddComponent<GameController>();
			EngineLoop.Step(0.02f);
			gc.SwitchMode(GameController.Mode.GARAGE);
			GM.OnUIEvent += RecordUI;
			GM.OnCarEvent += RecordCar;
		}

		void RecordUI(string name, string data) { events.Add(name + " " + data); }
		void RecordCar(string name, string data) { events.Add("CAR " + name + " " + data); }

		protected T Prefab<T>(string name) where T : Mission
		{
			GameObject go = new GameObject(name);
			Asset("Prefabs/Missions/" + name, go);
			return go.AddComponent<T>();
		}

		/// <summary>An engine asset at its resource path, for this test only.</summary>
		protected void Asset(string path, Object asset)
		{
			Resources.AddAsset(path, asset);
			assets.Add(path);
		}

		protected void Key(string key, string value)
		{
			if (!savedKeys.ContainsKey(key) && I18n.Instance.ContainsKey(key)) savedKeys[key] = I18n.Instance.Get(key);
			I18n.Instance.Set(key, value);
		}

		protected Driver player { get { return gm.Player; } }

		/// <summary>The garage the mission is played in (its icons, menus and lift place are scene
		/// objects) with the player walking in the scene's "Humans" (the avatar is an engine asset).</summary>
		protected Garage Garage()
		{
			new GameObject("Humans");
			GameObject avatar = new GameObject("PlayerMale");
			Asset("Avatar/Player/PlayerMale", avatar);
			Asset("Avatar/Animation/AvatarMale", new RuntimeAnimatorController());
			Asset("Avatar/Animation/AvatarFemale", new RuntimeAnimatorController());
			avatar.AddComponent<JALVIVIK.Avatar.LocoAvatar>();
			Garage garage = new GameObject("Garage").AddComponent<Garage>();
			garage.mainIcons = new GameObject("MainIcons").AddComponent<MainIcons>();
			garage.garageMenus = new GameObject("GarageMenus");
			garage.carPosition = new GameObject("CarPosition").transform;
			garage.gameCtrl = gc;
			garage.StartGame();
			return garage;
		}

		/// <summary>A UI event, as the garage's buttons and dialogs raise them.</summary>
		protected void UI(string name, string data = "") { gm.Event(GameEventType.UI, name, data); }

		/// <summary>The game's race mission (common.mission.missions, mission.&lt;name&gt;.* keys).</summary>
		protected const string raceMission = "Race_Redland";

		/// <summary>The intro missions done, four days on: the garage offers the race mission (its
		/// prefab: the race "TimeLap" at Redland, 100 to start, 500 on success; two days to do it).</summary>
		protected RaceMission OfferRace(RaceMission.Kind kind = RaceMission.Kind.Quicky)
		{
			RaceMission prefab = Prefab<RaceMission>(raceMission);
			prefab.race = "Redland_TimeLap";
			prefab.kind = kind;
			prefab.startMoney = 100f;
			prefab.finishMoney = 500f;
			mc.completedMissions["Tutorial"] = new Mission.SaveData(1, 0, 0, 0, 0f, 0f, Mission.Result.COMPLETED);
			mc.completedMissions["BuyFirstCar"] = new Mission.SaveData(1, 0, 0, 0, 0f, 0f, Mission.Result.COMPLETED);
			Profile.time = 4 * GM.OneDay;
			mc.Init();
			mc.InitMission();
			Tick();
			return (RaceMission)mc.Mission;
		}

		/// <summary>The race ends with the player placed: the result the race stores for the player.</summary>
		protected void Finished(int position)
		{
			player.AddRaceResult(new RaceResult { driver = player.Name, trackID = "Redland", race = "TimeLap", mode = Race.Mode.RACE, position = position, finished = true });
		}

		protected void BackToGarage()
		{
			gc.SwitchMode(GameController.Mode.RACE);
			gc.SwitchMode(GameController.Mode.GARAGE);
		}

		/// <summary>Fixed steps until the mission's state machine has had its turn (every 20th step; the
		/// game controller may change the step's length).</summary>
		protected void Tick(int turns = 1)
		{
			for (int i = 0; i < turns * 20; i++) EngineLoop.Step(Time.fixedDeltaTime);
		}

		public override void Dispose()
		{
			GM.OnUIEvent -= RecordUI;
			GM.OnCarEvent -= RecordCar;
			foreach (KeyValuePair<string, string> pair in savedKeys) I18n.Instance.Set(pair.Key, pair.Value);
			foreach (string path in assets) Resources.AddAsset(path, null);
			base.Dispose();
			mc.MissionName = string.Empty;
			mc.MissionData = null;
			mc.completedMissions.Clear();
		}
	}
}
