using System;
using System.Collections.Generic;
using System.Reflection;
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.SceneManagement;

namespace Tests.Garage
{
	/// <summary>
	/// The part of the Redland scene the garage, shop, parking and home modes live in, as the engine
	/// loads it: the game controller with its mode objects, the player controller and the camera
	/// sets. A new profile is made first, as a new game does.
	/// </summary>
	sealed class World : IDisposable
	{
		/// <summary>The UI, GAME and CAR events raised, as "name data".</summary>
		public readonly List<string> events = new List<string>();
		public readonly GameObject root;
		public readonly GameController ctrl;
		public readonly PlayerController player;
		public readonly Drive drive;
		public readonly ShopMode shop;
		public readonly HomeMode home;
		public readonly ParkingLot parking;
		public readonly JALVIVIK.DirtyRace.Garage garage;
		readonly GameObject cameraSets;

		public World()
		{
			SceneManager.LoadScene("Redland");
			EngineLoop.Step(0.02f);
			Profile.Instance.CreateProfile(1);
			Profile.Instance.Name = "Ace";
			// Past the two intro missions, within the cooldown: the garage offers no mission.
			MissionControl.Instance.completedMissions["Tutorial"] = new Mission.SaveData(1);
			MissionControl.Instance.completedMissions["BuyFirstCar"] = new Mission.SaveData(1);
			MissionControl.Instance.LastMissionTime = 0f;
			GM.Instance.StartNewGame();
			GM.Instance.Start();
			PlayerController.CollectControllers();

			Resources.AddAsset("Avatar/Animation/AvatarMale", new RuntimeAnimatorController());
			Resources.AddAsset("Avatar/Animation/AvatarFemale", new RuntimeAnimatorController());
			Asset("Avatar/Player/PlayerMale", "PlayerMale", go =>
			{
				GameObject character = new GameObject("Character");
				character.transform.SetParent(go.transform);
				character.AddComponent<Animator>();
				character.AddComponent<Rigidbody>();
				go.AddComponent<JALVIVIK.Avatar.LocoAvatar>().character = character;
			});

			root = new GameObject("Game");
			root.SetActive(false);
			new GameObject("Humans").transform.SetParent(root.transform);
			cameraSets = new GameObject("Cams");
			cameraSets.transform.SetParent(root.transform);
			Cams cams = cameraSets.AddComponent<Cams>();
			cams.CameraSets = new GameObject[0];

			player = new GameObject("Player").AddComponent<PlayerController>();
			player.transform.SetParent(root.transform);
			drive = Mode<Drive>("Drive");
			shop = Mode<ShopMode>("Shop");
			shop.shops = new ShopProperties[0];
			home = Mode<HomeMode>("Home");
			parking = Mode<ParkingLot>("Parking");
			garage = Mode<JALVIVIK.DirtyRace.Garage>("Garage");
			garage.mainIcons = new GameObject("MainIcons").AddComponent<MainIcons>();
			garage.mainIcons.transform.SetParent(root.transform);
			garage.garageMenus = new GameObject("GarageMenus");
			garage.garageMenus.transform.SetParent(root.transform);

			ctrl = root.AddComponent<GameController>();
			ctrl.player = player;
			ctrl.cams = cams;
			ctrl.driveMode = drive;
			ctrl.shopMode = shop;
			ctrl.homeMode = home;
			ctrl.parkingMode = parking;
			ctrl.garageMode = garage;
			root.SetActive(true);
			GM.OnUIEvent += Record;
			GM.OnGameEvent += Record;
			GM.OnCarEvent += Record;
		}

		void Record(string name, string data)
		{
			events.Add(name + " " + data);
		}

		public void Dispose()
		{
			GM.OnUIEvent -= Record;
			GM.OnGameEvent -= Record;
			GM.OnCarEvent -= Record;
		}

		T Mode<T>(string name) where T : Game
		{
			GameObject go = new GameObject(name);
			go.transform.SetParent(root.transform);
			T game = go.AddComponent<T>();
			game.carPosition = Place(go.transform, name + "CarPosition", Vector3.zero);
			return game;
		}

		public static Transform Place(Transform parent, string name, Vector3 position)
		{
			Transform t = new GameObject(name).transform;
			t.SetParent(parent);
			t.position = position;
			return t;
		}

		/// <summary>A camera set "Set_&lt;name&gt;" holding the named cameras.</summary>
		public GameObject CameraSet(string name, params string[] cameras)
		{
			Cams cams = cameraSets.GetComponent<Cams>();
			GameObject set = new GameObject("Set_" + name);
			set.transform.SetParent(cameraSets.transform);
			foreach (string c in cameras)
			{
				GameObject cam = new GameObject(c);
				cam.transform.SetParent(set.transform);
				cam.AddComponent<Camera>();
				cam.AddComponent<PostProcessingBehaviour>().profile = ScriptableObject.CreateInstance<PostProcessingProfile>();
				cam.SetActive(false);
			}
			GameObject[] sets = new GameObject[cams.CameraSets.Length + 1];
			cams.CameraSets.CopyTo(sets, 0);
			sets[sets.Length - 1] = set;
			cams.CameraSets = sets;
			return set;
		}

		/// <summary>A prefab asset at that resource path, built as the engine loads one: its scripts
		/// get no messages until a copy of it enters the scene.</summary>
		public static GameObject Asset(string path, string name, Action<GameObject> build)
		{
			GameObject go = new GameObject(name, typeof(RectTransform));
			go.SetActive(false);
			build(go);
			Resources.AddAsset(path, go);
			go.SetActive(true);
			return go;
		}

		/// <summary>A UI window prefab Prefabs/UI/&lt;name&gt; holding T: each public field of T that is an
		/// engine UI piece (text, image, button, slider, transform, game object) is a child of that
		/// name, as the window's author wires it.</summary>
		public static T Window<T>(string name) where T : MonoBehaviour
		{
			T window = null;
			Asset("Prefabs/UI/" + name, name, go => window = Wired<T>(go));
			return window;
		}

		/// <summary>T added to go (not yet active), its public UI fields wired to new children.</summary>
		public static T Wired<T>(GameObject go) where T : MonoBehaviour
		{
			T script = go.AddComponent<T>();
			foreach (FieldInfo f in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				Type type = f.FieldType;
				if (type != typeof(GameObject) && (!typeof(Component).IsAssignableFrom(type) || !(type.Namespace ?? string.Empty).StartsWith("UnityEngine")))
				{
					continue;
				}
				GameObject child = new GameObject(f.Name, typeof(RectTransform));
				child.transform.SetParent(go.transform);
				f.SetValue(script, type == typeof(GameObject) ? child : child.GetComponent(type) ?? child.AddComponent(type));
			}
			return script;
		}

		/// <summary>A UI prefab the registry loads from Prefabs/UI/&lt;name&gt;, with named children.</summary>
		public static GameObject UIPrefab(string name, params string[] children)
		{
			return Asset("Prefabs/UI/" + name, name, go =>
			{
				foreach (string child in children)
				{
					new GameObject(child, typeof(RectTransform)).transform.SetParent(go.transform);
				}
			});
		}

		/// <summary>The player's car, built from its blueprint, driven into the garage onto the lift.</summary>
		public CarLogic CarInGarage(string name = "Walea_76")
		{
			TestCar.RegisterPrefabs();
			// The Walea 76's frame: the test car's, its body mount inside a ChassisMount, where the
			// paint shop looks for the body.
			Frame frame = UnityEngine.Object.Instantiate(Resources.Load<GameObject>(VFactory.vcompPrefabPath + "Walea/Frame")).GetComponent<Frame>();
			frame.name = "Frame76";
			Transform chassis = new GameObject("ChassisMount").transform;
			chassis.SetParent(frame.transform, false);
			frame.transform.Find("BodyMount").SetParent(chassis, false);
			TestCar.Register(frame);
			EngineLoop.Step(0.02f);
			CarLogic car = GM.Instance.Player.SetActiveCar(name);
			GM.Instance.Event(GameEventType.GAME, "Garage");
			return car;
		}
	}
}

namespace Tests.Garage
{
	/// <summary>A test in the scene of <see cref="World"/>.</summary>
	public abstract class WorldTest : EngineTest
	{
		internal readonly World world;

		protected WorldTest()
		{
			world = new World();
		}

		public override void Dispose()
		{
			world.Dispose();
			base.Dispose();
		}
	}
}
