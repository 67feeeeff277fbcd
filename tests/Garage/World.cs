using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Tests.GarageJobs
{
	/// <summary>
	/// The part of the Redland scene the garage, shop, parking and home modes live in, as the engine
	/// loads it: the boot object (Main, which runs GM), the game controller with its mode objects,
	/// the player controller and the camera sets. A new profile is made first, as a new game does.
	/// </summary>
	sealed class World : IDisposable
	{
		/// <summary>The UI, GAME and CAR events raised, as "name data".</summary>
		public readonly List<string> events = new List<string>();
		public readonly GameObject root;
		public readonly GameController ctrl;
		public readonly ShopMode shop;
		public readonly HomeMode home;
		public readonly ParkingLot parking;
		public readonly JALVIVIK.DirtyRace.Garage garage;
		readonly GameObject cameraSets;

		public World()
		{
			SceneManager.LoadScene("Redland");
			EngineLoop.Step(0.02f);
			new GameObject("Main").AddComponent<Main>();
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

			// What the player carries on foot: a cargo bag and an empty 5 l petrol can.
			Cargo bag = TestCar.Prefab<Cargo>("Cargo", VComponent.Cargo, SubSystem.None, 20f, 1f);
			bag.cargoMassCapacity = 20f;
			bag.cargoSpaceCapacity = 4f;
			TestCar.Register(bag, Brand.None);
			Fuel can = TestCar.Prefab<Fuel>("PetrolCan_5L", VComponent.Fuel, SubSystem.None, 10f, 0f);
			can.maxAmount = 5f;
			TestCar.Field(can, "amount", 0f);
			TestCar.Register(can, Brand.None);

			root = new GameObject("Game");
			root.SetActive(false);
			new GameObject("Humans").transform.SetParent(root.transform);
			cameraSets = new GameObject("Cams");
			cameraSets.transform.SetParent(root.transform);
			Cams cams = cameraSets.AddComponent<Cams>();
			cams.CameraSets = new GameObject[0];

			PlayerController player = new GameObject("Player").AddComponent<PlayerController>();
			player.transform.SetParent(root.transform);
			Drive drive = Mode<Drive>("Drive");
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

		/// <summary>The part prefabs the shop lists for these brands (Shop.prefabs), each of the type its
		/// name begins with: tyres of the kind their name says, plain rims of steel, other rims of
		/// alloy. The n-th brand's parts have product ids of its initial and 50+n, e.g. B50-100 on,
		/// and prices 50 on.</summary>
		public static void CatalogParts(params Brand[] brands)
		{
			for (int b = 0; b < brands.Length; b++)
			{
				int i = 0;
				string folder = brands[b] + "/";
				foreach (string entry in Shop.prefabs.Where(e => e.StartsWith(folder)))
				{
					string name = entry.Substring(folder.Length);
					string plain = name.Replace("_", "").Replace("SmallClock", "Clock").Replace("DBox", "DifferentialBox")
						.Replace("Engine", "Motor").Replace("Antiroll", "AntiRollBar");
					VComponent id = plain.Contains("Tire") ? VComponent.Tire : ((VComponent[])Enum.GetValues(typeof(VComponent)))
						.Where(v => plain.StartsWith(v.ToString(), StringComparison.OrdinalIgnoreCase)).OrderBy(v => -v.ToString().Length).FirstOrDefault();
					VComp part;
					if (id == VComponent.Tire)
					{
						Tire tire = TestCar.Prefab<Tire>(name, id, SubSystem.Drive, 0f, 9f);
						TestCar.Field(tire, "type", name.StartsWith("Offroad") ? Tire.TireType.offroad : name.StartsWith("Slick") ? Tire.TireType.slick
							: name.StartsWith("Drag") ? Tire.TireType.drag : Tire.TireType.street);
						part = tire;
					}
					else if (id == VComponent.Rim)
					{
						Rim rim = TestCar.Prefab<Rim>(name, id, SubSystem.Drive, 0f, 7f, "TireMount");
						rim.rimMaterial = name.StartsWith("Rim_") || char.IsDigit(name[3]) ? Rim.RimMaterial.steel : Rim.RimMaterial.alloy;
						part = rim;
					}
					else
					{
						part = TestCar.Prefab<VComp>(name, id, SubSystem.None, 0f, 5f);
					}
					part.productID = string.Format("{0}{1}-{2}", folder[0], 50 + b, 100 + i);
					part.price = 50f + i++;
					part.requiredSpace = 2f;
					TestCar.Register(part, brands[b]);
				}
			}
		}

		/// <summary>A child of parent named name, with a RectTransform of that size; inactive if a page template.</summary>
		public static GameObject Child(GameObject parent, string name, float width = 400f, float height = 20f, bool active = true)
		{
			GameObject go = new GameObject(name, typeof(RectTransform));
			go.SetActive(active);
			go.transform.SetParent(parent.transform, false);
			go.GetComponent<RectTransform>().sizeDelta = new Vector2(width, height);
			return go;
		}

		static void Texts(GameObject parent, params string[] names)
		{
			foreach (string name in names)
			{
				Child(parent, name).AddComponent<Text>();
			}
		}

		/// <summary>The shop window Prefabs/UI/ShopUI: the catalog with its page templates (category
		/// selector, items page with its lines, search) and the shopping cart with its row template.</summary>
		public static void ShopUI()
		{
			Asset("Prefabs/UI/ShopUI", "ShopUI", go =>
			{
				Catalog catalog = Wired<Catalog>(Child(go, "Catalog"));
				GameObject templates = catalog.templates.gameObject;
				GameObject selector = Child(templates, "CategorySelector", active: false);
				selector.AddComponent<CatalogPageCategories>();
				Child(selector, "CategorySelector_Item_First");
				GameObject tile = Child(templates, "CategorySelector_Item", 100f, 100f);
				tile.AddComponent<ButtonHelper>();
				Child(tile, "Icon_Category").AddComponent<Image>();
				Texts(tile, "Text_Name", "Text_PageNum");
				GameObject items = Child(templates, "Items");
				Wired<CatalogPageItems>(items).titleHeader = Child(items, "Title").AddComponent<LocalizedText>();
				Child(items, "Items_Field", 400f, 5000f);
				GameObject line = Child(templates, "LineItem");
				line.AddComponent<ButtonHelper>();
				Texts(line, "Text_ProductID", "Text_Name", "Text_Description", "Text_Weight", "Text_Unit", "Text_Price");
				foreach (string header in new[] { "LineHeader", "LineHeaderWithIcons" })
				{
					GameObject h = Child(templates, header, 400f, 30f);
					Child(h, "Text_Header").AddComponent<LocalizedText>();
					Child(h, "Image_Parts").AddComponent<Image>();
				}
				Wired<CatalogPageSearch>(Child(templates, "Search", active: false));

				ShoppingCart cart = Wired<ShoppingCart>(Child(go, "Cart"));
				Child(cart.itemsContainter.gameObject, "Items_First");
				Texts(Child(cart.templates.gameObject, "Item"), "SumItem_PieceNumber", "SumItem_Name", "SumItem_Price", "SumItem_Weight", "SumItem_Unit");
			});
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

		/// <summary>An empty UI prefab the registry loads from Prefabs/UI/&lt;name&gt;.</summary>
		public static GameObject UIPrefab(string name)
		{
			return Asset("Prefabs/UI/" + name, name, go => { });
		}

		/// <summary>The car part prefabs: the test car's, and the Walea 76's frame: the test car's
		/// with its body mount inside a ChassisMount, where the paint shop looks for the body.</summary>
		public static void CarParts()
		{
			TestCar.RegisterPrefabs();
			Frame frame = UnityEngine.Object.Instantiate(Resources.Load<GameObject>(VFactory.vcompPrefabPath + "Walea/Frame")).GetComponent<Frame>();
			frame.name = "Frame76";
			Transform chassis = new GameObject("ChassisMount").transform;
			chassis.SetParent(frame.transform, false);
			frame.transform.Find("BodyMount").SetParent(chassis, false);
			TestCar.Register(frame);
		}

		/// <summary>The player's car, built from its blueprint, driven into the garage onto the lift.</summary>
		public CarLogic CarInGarage()
		{
			CarParts();
			EngineLoop.Step(0.02f);
			CarLogic car = GM.Instance.Player.SetActiveCar("Walea_76");
			GM.Instance.Event(GameEventType.GAME, "Garage");
			return car;
		}
	}
}

namespace Tests.GarageJobs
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
			// GM outlives the test: its queue sends what it still holds (no script listens now), and
			// its clock is left on another hour than the 08:00 a new profile starts at, as a fresh
			// GM would raise "Time 8" again.
			GM.Instance.Event(GameEventType.GAME, "ChangeGameMode", GameController.Mode.DRIVE.ToString());
			GM.Instance.Update(10f);
			Profile.time = 12f * GM.OneHour;
			GM.Instance.Update(0f);
		}
	}
}
