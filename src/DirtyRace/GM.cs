/*
 * Holds the game's shared state in one instance that exists before any scene code runs. That state
 * is a queue of delayed events, the game time and in-game clock, a case-insensitive registry of UI
 * objects with a stack of open windows, the player and the other drivers, and the loaded cars by
 * name. Event hands an event straight to the static event for its type, or, with a delay, queues
 * it until Update has moved the game time past its due time. Update must run every frame with the
 * frame's time step. Once Start has run, or a ChangeGameMode event to a mode other than MENU has
 * arrived, Update also advances the profile's time and raises GAME events whenever the hour, the
 * time of day or the day-night level changes. Start fills the driver lists from the localized
 * driver keys, so GetDriverNames returns nothing before it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
	/// <summary>
	/// Game manager: event queue, game time and clock, UI registry, drivers and loaded cars.
	/// Usable before Start, since start-up screens raise events and show windows first.
	/// </summary>
	public sealed class GM
	{
		#region static
		/// <summary>
		/// Built by the type's static initialisation, so the private constructor runs once, before
		/// GM is first used; it reads Profile.Instance and subscribes ProcessGameEvent to
		/// OnGameEvent.
		/// </summary>
		static readonly GM instance = new GM();

		// Not in the sources: any version not starting with "0.9", and a revision from 3174 on.
		public static string VersionNumber = "1.0.0";
		public static int CurrentRevision = 3174;

		/// <summary>
		/// Seconds of profile time per in-game day and per hour: 24 × 150 = 3600. Clock divides by
		/// OneHour.
		/// </summary>
		public static float OneDay = 3600f;
		public static float OneHour = 150f;

		/// <summary>
		/// While this is nonzero, Installing reports true.
		/// </summary>
		public static int installParent = 0;
		public static string installMountPoint = string.Empty;

		/// <summary>
		/// All five static events share this signature: an event name and a data string, both free
		/// text.
		/// </summary>
		public delegate void GameEvent(string eventName, string data);

		public static event GameEvent OnUIEvent, OnGameEvent, OnRaceEvent, OnCarEvent, OnErrorEvent;

		public enum TimeOfDayEnum
		{
			DAWN,
			DAY,
			SUNSET,
			NIGHT
		}
		#endregion

		// Not in the sources: the UI prefab folder other code uses; the newspaper's top config,
		// whose brand files (newspaper_walea, ...) come in through common.includes.newspaper.
		const string uiPath = "Prefabs/UI/";
		/// <summary>
		/// Passed to the Newspaper constructor both in Start and in StartNewGame.
		/// </summary>
		const string newspaperConfig = "newspaper";
		/// <summary>
		/// Canvas sorting orders: a root canvas with a higher order draws on top, so a popup (400)
		/// covers the unlock message (350).
		/// </summary>
		const int unlockSortingOrder = 350;
		const int popupSortingOrder = 400;

		/// <summary>
		/// Delayed events waiting for their due time, in no particular order; Update scans the
		/// whole list every frame.
		/// </summary>
		List<GMEvent> events = new List<GMEvent>();
		/// <summary>
		/// UI objects by name, ignoring case. An entry can point to an object Unity has since
		/// destroyed; GetUI drops such entries when they are looked up.
		/// </summary>
		Dictionary<string, GameObject> ui = new Dictionary<string, GameObject>(StringComparer.OrdinalIgnoreCase);
		/// <summary>
		/// Names of shown windows, most recent last. ShowWindow removes a name before adding it, so
		/// each name appears at most once.
		/// </summary>
		List<string> windows = new List<string>();
		MessageBox messageBox;
		/// <summary>
		/// Cars by name with the default, case-sensitive comparer, unlike the UI registry.
		/// </summary>
		Dictionary<string, CarLogic> cars = new Dictionary<string, CarLogic>();

		/// <summary>
		/// Game seconds added up by Update. This keeps running while the clock is stopped, unlike
		/// Profile.time.
		/// </summary>
		float time;
		bool clockRunning;
		bool paused;
		/// <summary>
		/// These three start at values no real reading can take (hours are 0–23, the day-night
		/// level is 0–1), so the first UpdateClock raises all three clock events.
		/// </summary>
		int lastHour = -1;
		TimeOfDayEnum? lastTimeOfDay;
		float lastDayNight = -1f;
		/// <summary>
		/// UTC ticks at creation, written in hex into GeneratedCarID so that ids made in different
		/// runs differ.
		/// </summary>
		long runStamp = DateTime.UtcNow.Ticks;
		/// <summary>
		/// Incremented before it is used, so the first generated id ends in _1.
		/// </summary>
		int carCounter;

		public Driver Player;
		public GameController gameController;
		public Shop Shop;
		public Newspaper Newspaper;

		/// <summary>
		/// Cleared again by StartNewGame.
		/// </summary>
		public GameController.Mode travelToGameMode = GameController.Mode.NONE;
		public string travelToTrack = string.Empty;
		public string travelToCarPosition = string.Empty;

		// Not in the sources: the mechanic and racing points each rank needs.
		public int mechanicPointsAmateur = 20;
		public int racingPointsAmateur = 20;
		public int mechanicPointsPro = 100;
		public int racingPointsPro = 100;
		public int mechanicPointsRevhead = 300;
		public int racingPointsRevhead = 300;

		/// <summary>
		/// Empty until Start fills it, so driver lookups find nothing before then.
		/// </summary>
		public string[] driverNames = new string[0];
		public string[] bosses = new string[0];
		public List<string> trackBosses = new List<string>();

		/// <summary>
		/// While this is above zero, IsValidClick is false; callers raise and lower it themselves.
		/// </summary>
		public int MenuRefCount { get; set; }

		private GM()
		{
			// The player exists from construction on, so screens shown before Start can already
			// use it.
			Player = new Driver(Profile.Instance.Name, true);
			OnGameEvent += ProcessGameEvent;
		}

		public static GM Instance
		{
			get { return instance; }
		}

		#region start and update
		/// <summary>
		/// Shop and Newspaper are only created when missing, so calling Start again keeps them; the
		/// driver lists are rebuilt on every call.
		/// </summary>
		public void Start()
		{
			if (Player == null)
			{
				Player = new Driver(Profile.Instance.Name, true);
			}
			if (Shop == null)
			{
				Shop = new Shop();
			}
			if (Newspaper == null)
			{
				Newspaper = new Newspaper(newspaperConfig);
			}

			// The ids are the localization keys under drivers; DriverSkill then reads each id's
			// drivers.<id>.skill text.
			driverNames = I18n.Instance.Keys("drivers");
			List<string> revheads = new List<string>();
			foreach (string id in driverNames)
			{
				if (DriverSkill(id) == Driver.Skills.REVHEAD)
				{
					revheads.Add(id);
				}
			}
			bosses = revheads.ToArray();
			// Track bosses are the revheads: they race the player only once beaten.
			trackBosses = new List<string>(bosses);

			// From here Update advances Profile.time and raises clock events.
			clockRunning = true;
		}

		public void Update(float dt)
		{
			// The time is advanced first, so an event due at exactly this frame's time is sent in
			// this Update. For example, an event due at 12.0 fires in the frame that takes time
			// from 11.98 to 12.01.
			time += dt;

			// The index only advances past events that stay. Each due event is removed before
			// Send, so if a handler queues another event with a positive delay, that event's due
			// time lies past the current time and it waits for a later frame.
			for (int i = 0; i < events.Count; )
			{
				if (events[i].time <= time)
				{
					GMEvent e = events[i];
					events.RemoveAt(i);
					e.Send();
				}
				else
				{
					i++;
				}
			}

			if (clockRunning)
			{
				// Clock is derived from Profile.time, so while clockRunning is false the clock is
				// frozen.
				Profile.time += dt;
				UpdateClock();
			}
		}

		void UpdateClock()
		{
			// Clock lies in [0, 24), so hour is 0–23.
			int hour = (int)Clock;
			if (hour != lastHour)
			{
				lastHour = hour;
				Event(GameEventType.GAME, "Time", hour.ToString());
			}

			TimeOfDayEnum tod = TimeOfDay;
			// Rounding to hundredths means the TimeOfDay_DayNight event is raised once per 0.01
			// step, not every frame. Dawn lasts 2 hours, or 300 profile seconds, so the event
			// comes about every 3 seconds.
			float dayNight = Mathf.Round(DayNight * 100f) / 100f;
			if (tod != lastTimeOfDay)
			{
				lastTimeOfDay = tod;
				Event(GameEventType.GAME, "TimeOfDay", tod.ToString());
			}
			if (dayNight != lastDayNight)
			{
				lastDayNight = dayNight;
				Event(GameEventType.GAME, "TimeOfDay_DayNight", dayNight.ToString());
			}
		}

		void ProcessGameEvent(string eventName, string data)
		{
			// Any mode change except to MENU restarts the clock. Changing to MENU does not stop
			// it; only StopTime does.
			if (eventName == "ChangeGameMode" && data != GameController.Mode.MENU.ToString())
			{
				clockRunning = true;
			}
		}
		#endregion

		#region events
		public void Event(GameEventType type, string name, string data = "", float delay = 0f)
		{
			// A zero or negative delay dispatches at once. A positive delay queues the event with
			// due time time + delay, and Update sends it later.
			if (delay > 0f)
			{
				events.Add(new GMEvent(type, name, data, time + delay));
				return;
			}

			// The handler is read into a local before the null check; a type with no case here
			// reaches nobody.
			GameEvent handler = null;
			switch (type)
			{
				case GameEventType.GAME:
					handler = OnGameEvent;
					break;
				case GameEventType.RACE:
					handler = OnRaceEvent;
					break;
				case GameEventType.CAR:
					handler = OnCarEvent;
					break;
				case GameEventType.UI:
					handler = OnUIEvent;
					break;
				case GameEventType.ERROR:
					handler = OnErrorEvent;
					break;
			}
			if (handler != null)
			{
				// Handlers run synchronously, in subscription order, before Event returns.
				handler(name, data);
			}
		}

		public static void Error(string name, string data)
		{
			Instance.Event(GameEventType.ERROR, name, data);
		}
		#endregion

		#region dialogs and messages
		public void Dialog(string speaker, string dialogId, bool play = true, float delay = 0f)
		{
			// The data is speaker and dialog id, each passed through escape and joined by a comma.
			// The play flag only selects the event name.
			Event(GameEventType.UI, play ? "Dialog" : "DialogNoTranslate", speaker.escape() + "," + dialogId.escape(), delay);
		}

		public void DialogWithParam<T>(string speaker, string dialogId, T param)
		{
			// This is sent immediately, with no delay. param is turned into text with ToString, so
			// a null reference param throws.
			Event(GameEventType.UI, "Dialog", speaker.escape() + "," + dialogId.escape() + "," + param.ToString().escape());
		}

		public void DialogClear(float delay = 0f)
		{
			Event(GameEventType.UI, "DialogClear", string.Empty, delay);
		}

		public void Message(string messageId, float delay = 0f)
		{
			// The text is localized now, when the call is made, not when a delayed event is
			// delivered.
			Event(GameEventType.UI, "Message", messageId.i18n(), delay);
		}

		public void MessageWithParam<T>(string messageId, T param, float delay = 0f)
		{
			Event(GameEventType.UI, "Message", messageId.i18n(param), delay);
		}

		public void UnlockMessage(string codes)
		{
			// The UnlockMessage object is created at sorting order 350 before the unlocked_race
			// event is raised.
			if (GetUI("UnlockMessage") == null)
			{
				CreateUI("UnlockMessage", unlockSortingOrder);
			}
			Event(GameEventType.UI, "unlocked_race", codes);
		}
		#endregion

		#region ui
		GameObject LoadUI(string path, string name)
		{
			// Returns null when no prefab exists under the UI prefab folder; the instance is not
			// registered here.
			GameObject prefab = Resources.Load<GameObject>(uiPath + path);
			if (prefab == null)
			{
				return null;
			}
			GameObject go = UnityEngine.Object.Instantiate(prefab);
			// Renamed so the instance keeps its plain name instead of Unity's "(Clone)" suffix;
			// registry and window names rely on this.
			go.name = name;
			return go;
		}

		public GameObject GetUI(string name)
		{
			GameObject go;
			// A null name would make the dictionary throw, so it is answered with null first.
			if (name != null && ui.TryGetValue(name, out go))
			{
				// Unity's == reports a destroyed object as null, so a stale entry is removed and
				// null is returned.
				if (go != null)
				{
					return go;
				}
				ui.Remove(name);
			}
			return null;
		}

		public GameObject CreateUI(string name, int sortingOrder = 0, bool overrideSorting = false)
		{
			GameObject go = GetUI(name);
			// An existing object is returned unchanged; the sorting arguments then have no effect.
			if (go != null)
			{
				return go;
			}
			go = LoadUI(name, name);
			if (go == null)
			{
				return null;
			}
			// Only a Canvas on the root object is set, not one on its children.
			Canvas canvas = go.GetComponent<Canvas>();
			if (canvas != null)
			{
				canvas.overrideSorting = overrideSorting;
				canvas.sortingOrder = sortingOrder;
			}
			ui[name] = go;
			return go;
		}

		public void DestroyUI(string name)
		{
			GameObject go = GetUI(name);
			if (go != null)
			{
				// The entry is removed at once, although Unity destroys the object only at the end
				// of the frame, so GetUI stops finding it right away.
				ui.Remove(name);
				UnityEngine.Object.Destroy(go);
			}
		}

		public GameObject CreateUIObject(string name, GameObject parent)
		{
			// Makes the new object fill its parent: anchors span 0–1 with zero size difference.
			// SetParent with false keeps these as local values, and a null parent throws.
			GameObject go = new GameObject(name, typeof(RectTransform));
			RectTransform rt = go.GetComponent<RectTransform>();
			rt.SetParent(parent.transform, false);
			rt.anchorMin = Vector2.zero;
			rt.anchorMax = Vector2.one;
			rt.sizeDelta = Vector2.zero;
			return go;
		}

		/// <summary>
		/// A fresh HUD from the UI prefab folder on every call, kept out of the registry.
		/// </summary>
		public GameObject AddHud(string path)
		{
			// The name is the last path segment, so "A/B" gives an object named "B".
			return LoadUI(path, Path.GetFileName(path));
		}

		public GameObject ShowWindow(string name)
		{
			GameObject go = GetUI(name);
			if (go == null)
			{
				go = LoadUI(name, name);
				if (go == null)
				{
					return null;
				}
				ui[name] = go;
			}
			// Activates the window and moves it to the top of the stack, even if it was already
			// open.
			go.SetActive(true);
			windows.RemoveAll(w => string.Equals(w, name, StringComparison.OrdinalIgnoreCase));
			windows.Add(name);
			return go;
		}

		public void HideWindow(string name = null)
		{
			if (name == null)
			{
				// With no name, the topmost live window is hidden; with none, nothing happens.
				name = GetCurrentWindowName();
				if (name == null)
				{
					return;
				}
			}
			windows.RemoveAll(w => string.Equals(w, name, StringComparison.OrdinalIgnoreCase));
			GameObject go = GetUI(name);
			if (go != null)
			{
				// The object is only deactivated and stays registered, so the next ShowWindow
				// reuses it.
				go.SetActive(false);
			}
		}

		public string GetCurrentWindowName()
		{
			while (windows.Count > 0)
			{
				string name = windows[windows.Count - 1];
				// Names whose objects were destroyed are popped, so a stale name never hides a
				// live window below it.
				if (GetUI(name) != null)
				{
					return name;
				}
				windows.RemoveAt(windows.Count - 1);
			}
			return null;
		}

		public void ShowPopup(string titleId, string textId, string answer1Id, string answer2Id)
		{
			Popup popup = GetPopup();
			if (popup != null)
			{
				popup.Init(titleId, textId, answer1Id, answer2Id);
			}
		}

		public void ShowPopupLocalized(string title, string text, string answer1, string answer2)
		{
			Popup popup = GetPopup();
			if (popup != null)
			{
				popup.InitLocalized(title, text, answer1, answer2);
			}
		}

		Popup GetPopup()
		{
			GameObject go = CreateUI("Popup", popupSortingOrder);
			// The true argument makes GetComponentInChildren also search inactive children.
			return go != null ? go.GetComponentInChildren<Popup>(true) : null;
		}

		public void HidePopup()
		{
			// The popup is destroyed rather than hidden, so the next popup is a fresh instance.
			DestroyUI("Popup");
		}

		public void SetMessageBox(string name)
		{
			MessageBox found = null;
			// FindObjectsOfTypeAll also finds inactive objects; the first one whose name matches,
			// ignoring case, is used.
			foreach (MessageBox box in Resources.FindObjectsOfTypeAll<MessageBox>())
			{
				if (string.Equals(box.name, name, StringComparison.OrdinalIgnoreCase))
				{
					found = box;
					break;
				}
			}
			// The previous box is deactivated when a different box, or none, is chosen; with no
			// match the field becomes null.
			if (messageBox != null && messageBox != found)
			{
				messageBox.gameObject.SetActive(false);
			}
			if (found != null)
			{
				found.gameObject.SetActive(true);
			}
			messageBox = found;
		}

		public void ShowItem(int serial = 0)
		{
			// Serial 0 opens the store page; any other serial opens the item info window for that
			// item.
			if (serial == 0)
			{
				ShowWindow("NotepadStore");
				return;
			}
			GameObject go = ShowWindow("NotepadIteminfo");
			NotepadIteminfo info = go != null ? go.GetComponent<NotepadIteminfo>() : null;
			if (info != null)
			{
				info.Serial = serial;
			}
		}

		public void HideItemsPage(GameObject page)
		{
			// Relies on the page's object name being its registry name, which LoadUI ensures.
			HideWindow(page.name);
		}

		public void RegisterMenuButtonHandler(PlayerController.MenuButtonHandler handler)
		{
			// Does nothing while the player has no controller.
			if (Player != null && Player.controller != null)
			{
				Player.controller.RegisterMenuButtonHandler(handler);
			}
		}

		public void UnregisterMenuButtonHandler(PlayerController.MenuButtonHandler handler)
		{
			if (Player != null && Player.controller != null)
			{
				Player.controller.UnregisterMenuButtonHandler(handler);
			}
		}

		public bool IsValidClick
		{
			get
			{
				if (MenuRefCount > 0)
				{
					return false;
				}
				// With no EventSystem in the scene, every click counts as valid.
				return EventSystem.current == null || !EventSystem.current.IsPointerOverGameObject();
			}
		}
		#endregion

		#region time
		public float Time
		{
			// Game seconds since GM was created, advanced by Update.
			get { return time; }
		}

		/// <summary>
		/// Hour of the day, 0-24; a new profile (Profile.time 0) starts at 08:00.
		/// </summary>
		public float Clock
		{
			// 8 hours are added, so a Profile.time of 1800 gives 1800 / 150 + 8 = 20, which is
			// 20:00. A Profile.time of 3600 gives 32 % 24 = 8 again.
			get { return (Profile.time / OneHour + 8f) % 24f; }
		}

		// Not in the sources: dawn 5-7, day 7-18, sunset 18-20, night 20-5.
		public TimeOfDayEnum TimeOfDay
		{
			get
			{
				// Each range includes its start and excludes its end, so 4.99 is NIGHT and 5.0 is
				// DAWN.
				float clock = Clock;
				if (clock >= 5f && clock < 7f)
				{
					return TimeOfDayEnum.DAWN;
				}
				if (clock >= 7f && clock < 18f)
				{
					return TimeOfDayEnum.DAY;
				}
				if (clock >= 18f && clock < 20f)
				{
					return TimeOfDayEnum.SUNSET;
				}
				return TimeOfDayEnum.NIGHT;
			}
		}

		/// <summary>
		/// 0 at night, 1 by day, blended across dawn and sunset.
		/// </summary>
		float DayNight
		{
			get
			{
				float clock = Clock;
				switch (TimeOfDay)
				{
					case TimeOfDayEnum.DAWN:
						// For example, clock 6 gives (6 − 5) / 2 = 0.5, and clock 19.5 gives 1 −
						// 1.5 / 2 = 0.25. The value is 0 at 5:00 and 1 at 7:00, so it meets the
						// neighbouring ranges without a jump.
						return (clock - 5f) / 2f;
					case TimeOfDayEnum.DAY:
						return 1f;
					case TimeOfDayEnum.SUNSET:
						return 1f - (clock - 18f) / 2f;
				}
				return 0f;
			}
		}

		public void StopTime()
		{
			// Only Profile.time and the clock events stop; game time and delayed events keep
			// running.
			clockRunning = false;
		}

		public void Pause()
		{
			paused = true;
			// Sets Unity's global time scale outright; Play sets it back to 1, not to any earlier
			// value.
			UnityEngine.Time.timeScale = 0f;
		}

		public void Play()
		{
			paused = false;
			UnityEngine.Time.timeScale = 1f;
		}

		public bool IsRunning
		{
			// Reflects only Pause and Play, not whether the clock is running.
			get { return !paused; }
		}
		#endregion

		#region diagnostics
		public float FPS
		{
			// Both read 0 until a GameController is set.
			get { return gameController != null ? gameController.FPS : 0f; }
		}

		public float LPS
		{
			get { return gameController != null ? gameController.LPS : 0f; }
		}

		public void ResetFPS()
		{
			Event(GameEventType.GAME, "ResetFPS", string.Empty);
		}

		public static void GenerateSystemInfoFile()
		{
			string[] lines = new string[]
			{
				"version: " + VersionNumber,
				"os: " + SystemInfo.operatingSystem,
				"cpu: " + SystemInfo.processorType,
				"procfreq: " + SystemInfo.processorFrequency,
				"proccount: " + SystemInfo.processorCount,
				"mem: " + SystemInfo.systemMemorySize,
				"gfx: " + SystemInfo.graphicsDeviceName,
				"gfxtype: " + SystemInfo.graphicsDeviceType,
				"gfxmem: " + SystemInfo.graphicsMemorySize,
				"resolution: " + Screen.currentResolution
			};
			Directory.CreateDirectory(Application.persistentDataPath);
			// One "key: value" line per entry is written, replacing any earlier file;
			// CreateDirectory does nothing when the folder already exists.
			File.WriteAllLines(Path.Combine(Application.persistentDataPath, "systeminfo.txt"), lines);
		}
		#endregion

		#region game state
		public void LoadLevel(string scene)
		{
			// A Loader in the scene, if any, does the loading; otherwise Unity loads the scene
			// asynchronously.
			Loader loader = UnityEngine.Object.FindObjectOfType<Loader>();
			if (loader != null)
			{
				loader.LoadLevel(scene);
			}
			else
			{
				SceneManager.LoadSceneAsync(scene);
			}
		}

		public void StartNewGame()
		{
			travelToGameMode = GameController.Mode.NONE;
			travelToTrack = string.Empty;
			travelToCarPosition = string.Empty;
			// The keys are copied because RemoveCar changes the dictionary. Cars are removed
			// without saving; the player and shop are kept.
			foreach (string name in new List<string>(cars.Keys))
			{
				RemoveCar(name);
			}
			Newspaper = new JALVIVIK.DirtyRace.Newspaper(newspaperConfig);
		}

		public void UpdatePlayerProgress()
		{
			// The loop lets one call climb several ranks. For example, a NOVICE with 120 mechanic
			// and 150 racing points becomes AMATEUR (20/20), then PRO (100/100), and stops short
			// of REVHEAD (300).
			while (true)
			{
				Driver.Skills next;
				int mechanicPoints;
				int racingPoints;
				switch (Player.Skill)
				{
					case Driver.Skills.NOVICE:
						next = Driver.Skills.AMATEUR;
						mechanicPoints = mechanicPointsAmateur;
						racingPoints = racingPointsAmateur;
						break;
					case Driver.Skills.AMATEUR:
						next = Driver.Skills.PRO;
						mechanicPoints = mechanicPointsPro;
						racingPoints = racingPointsPro;
						break;
					case Driver.Skills.PRO:
						next = Driver.Skills.REVHEAD;
						mechanicPoints = mechanicPointsRevhead;
						racingPoints = racingPointsRevhead;
						break;
					// REVHEAD and any other rank end the loop.
					default:
						return;
				}
				if (Player.MechanicPoints < mechanicPoints || Player.RacePoints < racingPoints)
				{
					return;
				}
				Player.Skill = next;
				// For example, reaching PRO raises the unlock message with common.playerinfo.pro.
				UnlockMessage("common.playerinfo." + next.ToString().ToLower());
			}
		}
		#endregion

		#region drivers
		static Driver.Skills DriverSkill(string id)
		{
			// Reads the localized skill text for the id and lets Driver.GetSkill turn it into a
			// rank.
			return Driver.GetSkill(("drivers." + id + ".skill").i18n());
		}

		/// <summary>
		/// Shuffled ids of the drivers of that skill; count -1 gives them all.
		/// </summary>
		public string[] GetDriverNames(int count, Race.Skill skill)
		{
			List<string> list = new List<string>();
			foreach (string id in driverNames)
			{
				Driver.Skills s = DriverSkill(id);
				bool match;
				switch (skill)
				{
					case Race.Skill.AMATEUR:
						match = s == Driver.Skills.AMATEUR;
						break;
					case Race.Skill.AMATEUR_AND_PRO:
						match = s == Driver.Skills.AMATEUR || s == Driver.Skills.PRO;
						break;
					case Race.Skill.PRO:
						match = s == Driver.Skills.PRO;
						break;
					case Race.Skill.PRO_AND_REVHEAD:
						match = s == Driver.Skills.PRO || s == Driver.Skills.REVHEAD;
						break;
					case Race.Skill.REVHEAD:
						match = s == Driver.Skills.REVHEAD;
						break;
					default:
						// Any other skill matches every driver whose rank is not NONE.
						match = s != Driver.Skills.NONE;
						break;
				}
				if (match)
				{
					list.Add(id);
				}
			}
			// The list is shuffled before trimming, so a count gives a random subset. Any negative
			// count, or one at least the number of matches, keeps them all, and 0 gives none.
			Randomize(list);
			if (count >= 0 && count < list.Count)
			{
				list.RemoveRange(count, list.Count - count);
			}
			return list.ToArray();
		}

		public Driver GetDriver(Driver.CarType type, string id, bool boss = false)
		{
			// Returns null for an empty id or one without a name key; otherwise a new Driver is
			// made on every call.
			if (string.IsNullOrEmpty(id) || !I18n.Instance.ContainsKey("drivers." + id + ".name"))
			{
				return null;
			}
			return new Driver(id, false, type);
		}

		public void RemoveDriver(Driver driver)
		{
			if (driver != null)
			{
				driver.RemoveAll();
			}
		}

		public static void Randomize<T>(List<T> list)
		{
			// Fisher–Yates shuffle: Random.Range with ints excludes its maximum, so j runs from 0
			// to i. Lists of 0 or 1 items stay unchanged.
			for (int i = list.Count - 1; i > 0; i--)
			{
				int j = UnityEngine.Random.Range(0, i + 1);
				T tmp = list[i];
				list[i] = list[j];
				list[j] = tmp;
			}
		}
		#endregion

		#region cars
		/// <summary>
		/// The live loaded cars; destroyed ones are dropped.
		/// </summary>
		public Dictionary<string, CarLogic> loadedCars
		{
			get
			{
				// The keys are copied before removing. Unity's == reports destroyed cars as null,
				// and the live dictionary itself is returned.
				foreach (string name in new List<string>(cars.Keys))
				{
					if (cars[name] == null)
					{
						cars.Remove(name);
					}
				}
				return cars;
			}
		}

		/// <summary>
		/// A new suffix on every read, unique across runs.
		/// </summary>
		public string GeneratedCarID
		{
			// Gives values like "_<ticks in hex>_1", then "_<ticks in hex>_2".
			get { return string.Format("_{0:x}_{1}", runStamp, ++carCounter); }
		}

		public CarLogic GetCar(string name)
		{
			// Default position and rotation mean the car is not placed.
			return GetCar(name, string.Empty, default(Vector3), default(Quaternion));
		}

		/// <summary>
		/// The loaded car, else one made from its saved record or the blueprint. It is placed only
		/// when a position or rotation is given.
		/// </summary>
		public CarLogic GetCar(string name, string blueprint, Vector3 pos, Quaternion rot)
		{
			CarLogic car = null;
			if (string.IsNullOrEmpty(name))
			{
				return null;
			}
			if (loadedCars.TryGetValue(name, out car) == false)
			{
				// A car is only registered when the factory makes one; a null blueprint is passed
				// on as empty.
				car = VFactory.Instance.CreateCar(name, blueprint ?? string.Empty);
				if (car == null)
				{
					return null;
				}
				cars[name] = car;
			}
			// default(Quaternion) is (0,0,0,0), not identity. So Quaternion.identity at the origin
			// does place the car; only the all-zero rotation with a zero position is skipped.
			if (pos != default(Vector3) || !rot.Equals(default(Quaternion)))
			{
				car.SetPosition(pos, rot);
			}
			return car;
		}

		public void RemoveCar(string name, bool save = false)
		{
			CarLogic car;
			if (name == null || !cars.TryGetValue(name, out car))
			{
				return;
			}
			// The entry goes even when its car was already destroyed.
			cars.Remove(name);
			if (car == null)
			{
				return;
			}
			if (save)
			{
				// Saving happens before the car is deactivated and destroyed.
				VFactory.Instance.Save(car);
			}
			// A car that stays in the profile is only unloaded: its parts keep their serials.
			car.gameObject.SetActive(false);
			if (Profile.Instance.CarList == null || !Profile.Instance.CarList.Contains(name))
			{
				VFactory.Instance.DestroyCar(car);
			}
			// The GameObject is destroyed in both cases; only the factory cleanup depends on the
			// profile's car list.
			UnityEngine.Object.Destroy(car.gameObject);
		}
		#endregion

		#region parts
		public string GetVCompData(string field, VComp comp)
		{
			switch (field)
			{
				case "id":
					return comp.Id.ToString();
				case "id_title":
					return ("vcomp.id." + comp.Id).i18n();
				case "name":
					return ("vcomp.name." + comp.name).i18n();
				case "status":
					// For example, a Modifier of 0.756 gives RoundToInt(75.6) = 76, shown as
					// "76%".
					return Mathf.RoundToInt(comp.Modifier * 100f) + "%";
				case "brand":
					return comp.Brand.ToString();
				case "repaircost":
					return I18n.Currency(comp.RepairCost);
				case "sellprice":
					return I18n.Currency(comp.SellPrice);
				case "weight":
					return I18n.Number(comp.mass) + " kg";
			}
			// An unknown field gives an empty string.
			return string.Empty;
		}

		// Not in the sources: the reason keys, common.compatibility.<value>.
		public string GetCompatibilityResult(Compatibility c)
		{
			return ("common.compatibility." + c.ToString().ToLower()).i18n();
		}

		public static bool Installing
		{
			get { return installParent != 0; }
		}
		#endregion
	}
}
