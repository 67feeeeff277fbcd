using System;
using System.Collections.Generic;
using JALVIVIK.DirtyRace;
using UnityEngine;
using UnityEngine.PostProcessing;

namespace Tests.Garage
{
	/// <summary>
	/// The part of the Redland scene the garage, shop, parking and home modes live in, as the engine
	/// loads it: the game controller with its mode objects, the player controller and the camera
	/// sets. A new profile is made first, as a new game does.
	/// </summary>
	sealed class World : IDisposable
	{
		/// <summary>The UI and GAME events raised, as "name data".</summary>
		public readonly List<string> events = new List<string>();
		public readonly GameObject root;
		public readonly GameController ctrl;
		public readonly PlayerController player;
		public readonly Drive drive;
		public readonly ShopMode shop;
		public readonly HomeMode home;
		public readonly ParkingLot parking;
		readonly GameObject cameraSets;

		public World()
		{
			Profile.Instance.CreateProfile(1);
			Profile.Instance.Name = "Ace";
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

			ctrl = root.AddComponent<GameController>();
			ctrl.player = player;
			ctrl.cams = cams;
			ctrl.driveMode = drive;
			ctrl.shopMode = shop;
			ctrl.homeMode = home;
			ctrl.parkingMode = parking;
			root.SetActive(true);
			GM.OnUIEvent += Record;
			GM.OnGameEvent += Record;
		}

		void Record(string name, string data)
		{
			events.Add(name + " " + data);
		}

		public void Dispose()
		{
			GM.OnUIEvent -= Record;
			GM.OnGameEvent -= Record;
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

		/// <summary>Starts in drive mode as the scene's game controller does on its first frame.</summary>
		public World Driving()
		{
			ctrl.SwitchMode(GameController.Mode.DRIVE, false, null, true);
			return this;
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
