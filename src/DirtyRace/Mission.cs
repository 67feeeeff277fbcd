/*
 * Runs one mission as a MonoBehaviour that survives scene loads and steps through a list of
 * MissionState objects. While enabled it listens to GM's UI, game, race and car events and passes
 * them to the current state. FixedUpdate runs the state machine on every 20th tick. It updates the
 * current state, moves to the next one when the state reports complete, or calls Finish after the
 * last state. When stateId has changed, it exits the old state and enters the new one. Finish
 * reports the outcome to MissionControl. GetProp/SetProp carry progress across saves, and
 * SaveCarState/LoadCarState snapshot car parts by serial number.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using JALVIVIK.Vehicle;

using JALVIVIK.DirtyRace;
using UnityEngine.SceneManagement;

namespace JALVIVIK.DirtyRace
{
	/// <summary>Missions (your objective, really).</summary>
	public abstract class Mission : MonoBehaviour
	{
		/// <summary>
		/// Finish reports only COMPLETED, SKIPPED, TIMEOUT or FAILED through
		/// MissionControl.CompleteMission.
		/// </summary>
		public enum Result
		{
			UNFINISHED = 0,
			COMPLETED = 1,
			FAILED = 2,
			SKIPPED = 3,
			TIMEOUT = 4
		}

		/// <summary>
		/// Stored in semaphores and saved as its int value, so the numeric values are part of the
		/// save format.
		/// </summary>
		public enum TaskState
		{
			UNFINISHED = 0,
			DONE = 1,
			FAILED = 2
		}

		/// <summary>
		/// Per-mission history held in MissionControl.completedMissions; CompleteMission raises one
		/// counter per result and stamps lastBegin/lastEnd in in-game time.
		/// </summary>
		public class SaveData
		{
			public int successes;
			public int fails;
			public int skips;
			public int timeouts;
			public float lastBegin;
			public float lastEnd;
			public Result lastResult;
			public SaveData(int scs=0, int fl=0, int sk=0, int to=0, float lbegin=0f, float lend=0f, Result res = Result.FAILED)
			{
				this.successes = scs;
				this.fails = fl;
				this.skips = sk;
				this.timeouts = to;
				this.lastBegin = lbegin;
				this.lastEnd = lend;
				this.lastResult = res;
			}
		}

		public string client;

		/// <summary>
		/// Each entry is split on '.' and its second segment is the car id that CheckPlayerCars
		/// looks up; null or empty means no car is required.
		/// </summary>
		public string[] requiredCars = null;

		public string[] requiredParts = null;

		[HideInInspector]
		public string missionCar = string.Empty;

		public float startMoney = 0.0f;
		public float finishMoney = 0.0f;

		/// <summary>
		/// Overwritten by SetExpiry from the localized "mission.&lt;name&gt;.timelimit" entry
		/// whenever StartTime is set.
		/// </summary>
		public float timeLimitInDays;
		public float coolDown;

		/// <summary>
		/// Filled in Awake from the comma-separated localized limitations entry, if one exists.
		/// </summary>
		private string[] limitations = null;

		private float startTime; //ingame time
		private float endTime; //ingame time
		/// <summary>
		/// Absolute in-game time at which the mission expires; 0 means not computed, and
		/// ExpirationTime then computes it on read.
		/// </summary>
		private float expirartionTime;

		/// <summary>
		/// Set by Accept; progress checks in ProcessGameEvent run only after this is true.
		/// </summary>
		private bool accepted = false;
		[HideInInspector]
		public string activeCarLicense = null;

		public Driver.CarType carTypeForEvent = Driver.CarType.OFFROAD;
		private bool infoShown = false;

		protected GameController gameController;
		/// <summary>
		/// stateId is the state that should run and lastStateId the one already entered; when they
		/// differ, the next FixedUpdate pass performs the exit/enter. -1 means none.
		/// </summary>
		protected int lastStateId;
		protected int stateId;
		protected List<MissionState> states;

		protected MissionControl mc;

		protected Driver player;
		public Driver[] opponents;
		private int tick;
		/// <summary>
		/// Set when Finish pays the reward; it keeps FixedUpdate and CheckMissionProgress from
		/// finishing the mission again.
		/// </summary>
		private bool paid;

		/// <summary>
		/// Named task flags, saved by GetProp as comma-joined "key:int" pairs, so keys must not
		/// contain ',' or ':'.
		/// </summary>
		protected Dictionary<string, TaskState> semaphores = new Dictionary<string, TaskState> ();
		/// <summary>
		/// Part snapshots keyed by part serial, written by SaveCarState and read by LoadCarState.
		/// </summary>
		private Dictionary<int, VProp> tempSave;

		public abstract bool IsMissionComplete();

		public string[] Limitations {
			get { return limitations; }
			set{ limitations = value; }
		}

		public float StartTime
		{
			get{ return startTime; }
			// Setting the start time also reloads the time limit and cooldown and recomputes the
			// expiry.
			set{ startTime = value; SetExpiry(); }
		}
		public float EndTime
		{
			get{ return endTime; }
			set{ endTime = value; }
		}

		public float ExpirationTime
		{
			get{
				if (expirartionTime == 0)
					SetExpiry ();
				return expirartionTime;
			}

			set{ expirartionTime = value; }
		}
			
		/// <summary>
		/// While endTime is 0 the mission is running and the span runs to the current time; e.g.
		/// start 100, now 250 gives 150.
		/// </summary>
		public float TotalTime
		{
			get{ 
				if (endTime == 0) 
					return Profile.time - startTime;
				return endTime - startTime; 
			}
		}

		public bool InfoShown
		{
			get{return infoShown;}
			set{infoShown = value;}
		}

		protected virtual void Awake()
		{
			// Keeps the mission alive across scene loads so its state and event subscriptions
			// carry through.
			DontDestroyOnLoad (transform.gameObject);

			// Starts with no states and no state entered; subclasses fill the list, and Init or
			// SetProp chooses the starting state.
			states = new List<MissionState>();
			stateId = -1;
			lastStateId = -1;

			player = GM.Instance.Player;
			mc = MissionControl.Instance;
			gameController = GM.Instance.gameController;

			if (I18n.Instance.ContainsKey (string.Format ("mission.{0}.limitations", name)))
				Limitations = string.Format ("mission.{0}.limitations", name).i18n ().Split (new char[] { ',' });

			SetClient ();

		}

		protected virtual void Start () 
		{
			tick = 0;
		}

		#region management

		/// <summary>
		/// Subscribed here and removed in OnDisable so a disabled or destroyed mission stops
		/// receiving events.
		/// </summary>
		protected virtual void OnEnable()
		{
			GM.OnUIEvent += ProcessUIEvent;
			GM.OnGameEvent += ProcessGameEvent;
			GM.OnRaceEvent += ProcessRaceEvent;
			GM.OnCarEvent += ProcessCarEvent;
		}

		protected virtual void OnDisable()
		{
			GM.OnUIEvent -= ProcessUIEvent;
			GM.OnGameEvent -= ProcessGameEvent;
			GM.OnRaceEvent -= ProcessRaceEvent;
			GM.OnCarEvent -= ProcessCarEvent;
		}

		void OnDestroy()
		{
			// A mission destroyed in a state (skipped, or replaced by the next mission) ends that
			// state as moving on does, so the state's own handlers go with it.
			if (states != null && lastStateId >= 0 && lastStateId < states.Count && !states[lastStateId].IsFinished)
				states[lastStateId].OnExit(gameController.ActiveMode);
		}
		#endregion

		protected virtual void FixedUpdate()
		{			
			//if not every tick
			if (tick++ % 20 != 0) return;

			if (states != null && stateId >=0 && stateId < states.Count)
			{
				MissionState state = states [stateId];
				// Equal ids mean the current state has already been entered, so it is either
				// updated or checked for completion.
				if (lastStateId == stateId)
				{
					// update
					if (state.IsComplete)
					{
						// A completed state that is not the last index advances stateId; the new
						// state is entered on the next pass, 20 ticks later. The profile is saved
						// so progress survives a reload.
						if (state.Id < states.Count - 1)
						{
                            stateId++;
							Profile.Instance.Save ();
						}
						else if (!paid)
						{
							// Called after the last state completes; the paid check stops repeat
							// payouts once a completed Finish has run.
							Finish ();
						}
					}
					else
						state.OnUpdate(gameController.ActiveMode);
				}
				else
				{

					//exit previous
					if (states != null && lastStateId >= 0 && lastStateId < states.Count)
					{
						// The state being left is exited, and its dialog cleared, only if it has
						// not already finished.
						MissionState lastState = states [lastStateId];
						if (lastState != null && !lastState.IsFinished)
						{
							lastState.OnExit (gameController.ActiveMode);
							DialogClear();
						}
					}

					//enter new
					state.OnEnter (gameController.ActiveMode);
					// Recorded after OnEnter so the next pass takes the update branch instead of
					// entering again.
					lastStateId = stateId;
				}
			}
		}

		public virtual void Init()
		{
			// Keeps a stateId already restored by SetProp and starts fresh missions at state 0.
			if (stateId < 0)
				stateId = 0;
		}

		public virtual void Accept()
		{
			// Goes through the property so SetExpiry runs. endTime is reset so TotalTime counts
			// live, and startMoney is paid up front.
			StartTime = Profile.time;
			endTime = 0f;
			player.Balance += startMoney;
			accepted = true;
		}

		private void SetClient()
		{
			if (I18n.Instance.ContainsKey (string.Format ("mission.{0}.customer", name))) {
				// The customer entry is a comma-separated list; one name is picked at random
				// (Range excludes the upper bound), and "charlie" is used when no entry exists.
				string[] customers = string.Format ("mission.{0}.customer", name).i18n ().Split (','); 

				if (customers.Length == 0)
					client = "charlie";
				else if (customers.Length == 1)
					client = customers [0];
				else client = customers [UnityEngine.Random.Range (0, customers.Length)];

			}
			else 
				client = "charlie";
		}
		

		private void SetExpiry()
		{
			// float.Parse throws if the localized value is not a number. Example: start 1000 with
			// a limit of 2 gives an expiry of 1000 + 2 × GM.OneDay.
			timeLimitInDays = float.Parse (string.Format ("mission.{0}.timelimit", name).i18n ());
			// Tutorial, FirstCar and a zero limit leave expirartionTime as it was.
			if (name != "Tutorial" && name != "FirstCar" && timeLimitInDays != 0) {
				expirartionTime = startTime + GM.OneDay * timeLimitInDays;
			}

			coolDown = float.Parse (string.Format ("mission.{0}.cooldown", name).i18n ());

		}

		public virtual bool Finish(bool cancel=false)
		{			
			//by mission requirement
			bool ok = false;
		
			// Reports under the active mission's name from MissionControl, and this local shadows
			// the component's own name.
			string name = mc.Mission.name;

			//player wins
			if (IsMissionComplete())
			{
				paid = true;
				MissionControl.Instance.CompleteMission (name, Result.COMPLETED);
				player.Balance += finishMoney;
				ok = true;
			}

			//player gives up
			else if (cancel)
				MissionControl.Instance.CompleteMission (name, Result.SKIPPED);

			//player just forgot
			else if (Profile.time >= ExpirationTime) 
				MissionControl.Instance.CompleteMission (name, Result.TIMEOUT);

			//player fails
			else 
				MissionControl.Instance.CompleteMission (name, Result.FAILED);

			return ok;
		}

		public virtual void Cancel()
		{
			// A cancel is still recorded as COMPLETED if the mission is already complete at that
			// moment.
			Finish (true);
		}		

		#region events

		private void ProcessUIEvent(string eventName, string data)
		{
			// Events are forwarded only while stateId points at a valid state.
			if (states != null && stateId >=0 && stateId < states.Count)
				states [stateId].OnEvent(GameEventType.UI, eventName, data);
		}

		private void ProcessGameEvent(string eventName, string data)
		{
			switch (eventName)
			{
			case "ChangeGameMode":
				// Returning to the garage triggers a progress check, except for the Tutorial and
				// BuyFirstCar missions.
				if (accepted && data == "GARAGE")
				{
					if (name != "Tutorial" && name != "BuyFirstCar")
						CheckProgress();
				}
				break;
			case "CheckMissionProgress":
				if (accepted && !paid)
				{
					CheckProgress();
				}
				break;
			}

			// The current state receives every game event after the mission's own handling.
			if (states != null && stateId >=0 && stateId < states.Count)
				states [stateId].OnEvent(GameEventType.GAME, eventName, data);
		}

		void CheckProgress()
		{
			// Missions only finish in garage mode. They finish when complete, or when a positive
			// time limit has passed outside debug mode. Example: a 2-day limit started at t
			// finishes at or after t + 2 × GM.OneDay.
			if (GM.Instance.gameController.ActiveMode != GameController.Mode.GARAGE)
				return;
			if (IsMissionComplete() || (timeLimitInDays > 0 && !Profile.Instance.DebugMode && Profile.time >= ExpirationTime))
				Finish();
		}

		private void ProcessRaceEvent(string eventName, string data)
		{
			if (states != null && stateId >=0 && stateId < states.Count)
				states [stateId].OnEvent(GameEventType.RACE, eventName, data);
		}

		private void ProcessCarEvent(string eventName, string data)
		{
			if (states != null && stateId >=0 && stateId < states.Count)
				states [stateId].OnEvent(GameEventType.CAR, eventName, data);
		}
		#endregion

		#region gui
		//shows a dialog bubble
		//----note: be as brief as possible
		public void Dialog(string dialogId, bool translate=true, float delay = 0f)
		{
			// Untranslated text is escaped first. The speaker is the localized name of the chosen
			// client.
			if (!translate)
				dialogId = dialogId.escape ();

			GM.Instance.Dialog (string.Format ("drivers.{0}.name", client).i18n(), dialogId, translate, delay);
		}

		public void SpeechBubble(string text, float delay = 0f)
		{			
			// Sends a comma-separated UI "Mission" event whose first field is always charlie's
			// localized name and whose second is the escaped text.
			string extData = string.Format ("{0},{1}", "drivers.charlie.name".i18n(), text.escape());
			GM.Instance.Event (GameEventType.UI, "Mission", extData, delay);
		}

		//shows a dialog bubble
		//----note: be as brief as possible
		public void Dialog(string text, string answer, string answer_event, float delay = 0f)
		{			
			// The payload adds one answer label and the event raised when it is chosen.
			string extData = string.Format ("{0},{1},{2},{3}", "drivers.charlie.name".i18n(), text.escape(), answer, answer_event);
			GM.Instance.Event (GameEventType.UI, "Mission", extData, delay);
		}
	
		public void Dialog(string text, string answerA, string answerA_event, string answerB, string answerB_event, float delay = 0f)
		{
			string extData = string.Format ("{0},{1},{2},{3},{4},{5}", "drivers.charlie.name".i18n(), text.escape(), answerA, answerA_event, answerB, answerB_event);
			GM.Instance.Event (GameEventType.UI, "Mission", extData, delay);
		}

		public void DialogClear(float delay = 0f)
		{			
			GM.Instance.DialogClear (delay);
		}
		#endregion


		//------------------------- Blocks and Filters -------------------------

		//can player use Play/Race/Odo buttons?
		public virtual bool AllowButtons()
		{
			// The base filters all allow the action, so only subclasses restrict the player.
			return true;
		}

		//can player remove a part
		public virtual bool AllowPartToRemove(VComp comp, bool dialog=false)
		{
			return true;
		}

		//can player fix a part
		public virtual bool AllowPartToFix(VComp comp, bool dialog = false)
		{
			return true;
		}

		//can player buy a classified Ad
		public virtual bool AllowToBuy(Ad ad, bool dialog=false)
		{
			return true;
		}

		public virtual bool AllowToSell(CarLogic car, bool dialog=false)
		{
			return true;
		}

		public virtual bool AllowToSell(VComp comp, bool dialog=false)
		{
			return true;
		}

		public virtual string GetRaceEvent()
		{
			// Null means the mission requests no race event; IsPractice likewise defaults to
			// false.
			return null;
		}

		public virtual bool IsPractice()
		{
			return false;
		}

		public virtual void Help()
		{
			if (states != null && stateId >=0 && stateId < states.Count)
			{
				MissionState state = states [stateId];
				state.Help ();
			}
		}

		public virtual bool SetProp(VProp newProp)
		{
			// A prop saved for another mission is rejected, and Load then discards the instance.
			string testName = newProp.GetString ("name", string.Empty);
			if (testName != this.gameObject.name)
				return false;

			// Each key missing from the prop keeps the current value. StartTime goes through the
			// property, so the expiry is recomputed.
			accepted = newProp.GetBool ("accepted", accepted);
			StartTime = newProp.GetFloat ("startTime", startTime);
			endTime = newProp.GetFloat ("endTime", endTime);
			stateId = newProp.GetInt ("stateId", stateId);
			missionCar = newProp.GetString ("missionCar", missionCar);
			client = newProp.GetString ("client", client);

			string semaStr = (newProp.GetString ("semaphores", string.Empty));
			// Semaphores are replaced only when a saved string exists; e.g. "drive:1" restores key
			// "drive" as DONE.
			if (!string.IsNullOrEmpty (semaStr)) {
				string[] sems = semaStr.Split (',');
				semaphores.Clear ();
				foreach (string sema in sems) {
					string[] pair = sema.Split (':');
					TaskState state = (TaskState)int.Parse (pair [1]);
					semaphores.Add (pair [0], state);
				}
			}
			// Read before opponents because each opponent Driver is built with this car type.
			carTypeForEvent = (Driver.CarType)newProp.GetInt ("cartype", (int)carTypeForEvent);

			string oppStr = (newProp.GetString ("opponents", string.Empty));
			if (!string.IsNullOrEmpty (oppStr)) {
				string[] opIds = oppStr.Split (',');
				List<Driver> _opponents = new List<Driver> ();
				if (opIds.Length > 0) {
					foreach (string key in opIds) {
						// Opponents are rebuilt as new drivers from the saved ids with the saved
						// car type.
						Driver op = new Driver (key, false, carTypeForEvent);
						if (op != null)
							_opponents.Add (op);
					}
					opponents = _opponents.ToArray ();
				}
			}

			return true;
		}
		public virtual VProp  GetProp()
		{
			// Mirrors SetProp. Semaphores are written as "a:1,b:0", and opponents are written only
			// when there are any, as comma-joined driver ids.
			VProp prop = new VProp();

			prop.SetBool ("accepted", accepted);
			prop.SetFloat ("startTime", startTime);
			prop.SetFloat ("endTime", endTime);
			prop.SetString ("client", client);
			prop.SetString ("name", gameObject.name);
			prop.SetInt ("stateId", stateId);
			prop.SetString ("missionCar", missionCar);
			string semaStr = string.Empty;
			foreach (string key in semaphores.Keys) {
				string sn = string.IsNullOrEmpty (semaStr) ? string.Empty : ",";
				if (string.IsNullOrEmpty (semaStr))
					sn = string.Format("{0}:{1}", key, ((int)semaphores[key]).ToString());
				else
					sn = string.Format(",{0}:{1}", key, ((int)semaphores[key]).ToString());
				semaStr += sn;
			}
			prop.SetString ("semaphores", semaStr);
			if (opponents != null && opponents.Length > 0) {
				string idStr = string.Empty;
				foreach (Driver op in opponents) {
					idStr += (idStr.Length == 0) ? string.Empty : ",";
					idStr += op.Id;
				}
				prop.SetString ("opponents", idStr);
			}
			prop.SetInt ("cartype", (int)carTypeForEvent);

			return prop;
		}

		public void EnableGarageButtons(float delay)
		{
			// Invoke calls the parameterless overload of the same name after delay seconds.
			Invoke ("EnableGarageButtons", delay);
		}

		public void DisableGarageButtons(float delay)
		{
			Invoke ("DisableGarageButtons", delay);
		}

		public void EnableGarageButtons()
		{
			// Enables everything, then disables parking, repair, map, exit and car again.
			// Newspaper, storage, walk and the service icons stay usable, and the newspaper
			// flashes.
			SetGarageButtons (true);
			string BUTTON = "button_disable";
			SetButton (BUTTON, "MainIcon_Parking");
			SetButton (BUTTON, "MainIcon_Repair");
			SetButton (BUTTON, "MainIcon_Map");
			SetButton (BUTTON, "MainIcon_ExitGarage");
			SetButton (BUTTON, "Button_Car");
			FlashButton ("MainIcon_Newspaper");
		}

		public void DisableGarageButtons()
		{
			SetGarageButtons (false);
		}

		public void SetGarageButtons(bool flag)
		{
			string BUTTON = (flag) ? "button_enable" : "button_disable";
			SetButton (BUTTON, "MainIcon_Newspaper");
			SetButton (BUTTON, "MainIcon_Storage");
			SetButton (BUTTON, "MainIcon_Parking");
			SetButton (BUTTON, "MainIcon_Repair");
			SetButton (BUTTON, "MainIcon_Map");
			SetButton (BUTTON, "MainIcon_Walk");
			SetButton (BUTTON, "MainIcon_ExitGarage");
			SetButton (BUTTON, "Button_Car");
			SetButton(BUTTON, "ServiceIconBack");
			SetButton(BUTTON, "ServiceIconLift");
			SetButton(BUTTON, "ServiceIconIgnition");

			SetButton(BUTTON, "ServiceIconNewspaper");
			SetButton(BUTTON, "ServiceIconStorage");
			SetButton(BUTTON, "ServiceIconFuel");

			SetButton(BUTTON, "ServiceIconAir");
			SetButton(BUTTON, "ServiceIconOil");
			SetButton(BUTTON, "ServiceIconWater");

			SetButton(BUTTON, "ServiceIconWash");
			SetButton(BUTTON, "ServiceIconHammer");
			SetButton(BUTTON, "ServiceIconBattery");
			SetButton(BUTTON, "ServiceIconSpark");
			SetButton(BUTTON, "ServiceIconPaint");
		}

		public void SetButton(string action, string buttonName, float delay = 0f)
		{
			// The action string is the UI event name, and the button name travels as its data.
			GM.Instance.Event (GameEventType.UI, action, buttonName, delay);
		}

		public void EnableButton(string name, float delay = 0f, bool flag = true)
		{
			if (flag)
				SetButton("button_enable", name, delay);
			else
				SetButton("button_disable", name, delay);
		}

		public void FlashButton(string name, float delay = 0f, bool flag = true)
		{
			if (flag)
				SetButton("button_flash", name, delay);
			else
				SetButton("button_no_flash", name, delay);
		}

		public void SetSemaphoreValue(string key, TaskState state)
		{
			// Adds the key or overwrites it.
			semaphores [key] = state;
		}

		public TaskState GetSemaphoreValue(string key)
		{
			// An unknown key reads as FAILED, not UNFINISHED.
			if (semaphores.ContainsKey (key))
				return semaphores [key];
			return TaskState.FAILED;
		}

		public void ShowButton(string name, float delay = 0f, bool flag = true)
		{			
			if (flag)
				SetButton("button_show", name, delay);
			else
				SetButton("button_hide", name, delay);
		}

		protected bool CheckPlayerCars()
		{
			// True when no car is required or the player owns any one listed car. For "a.b" the id
			// checked is "b"; an entry with no '.' checks an empty id.
			if (requiredCars != null && requiredCars.Length > 0)
			{
				foreach (string id in requiredCars)
				{
					string idStr = string.Empty;
					string[] spl = id.Split ('.');
					if (spl != null && spl.Length > 1)
						idStr = spl[1];
					
					if (player.HasCar (idStr))
						return true;
				}
				return false;
			}
			return true;
		}

		public virtual Task[] GetTasklist()
		{
			return null;
		}

		public string GetDescriptionTitle()
		{
			// Keyed by GetTemplateKey (the mission name by default), so a subclass can reuse
			// another mission's texts.
			return  string.Format ("mission.{0}.descriptiontitle", GetTemplateKey ()).i18n();
		}
		public virtual string GetDescription()
		{
			return string.Format ("mission.{0}.description", GetTemplateKey()).i18n();
		}

		public virtual string GetClient()
		{
			return client;
		}

		public virtual string GetPrize()
		{
			return I18n.Number (finishMoney, true);
		}

		public virtual string GetNumberplate()
		{
			return activeCarLicense;
		}

		public virtual string GetTimeLimit()
		{
			// Limits of 0 and -1 show "--". Otherwise the text reads expired, last minutes (under
			// one GM.OneHour), whole hours under a day, or whole days. E.g. 2.7 days left shows 2.
			if (timeLimitInDays != 0 && timeLimitInDays != -1) {
				if (expirartionTime < Profile.time)
					return "mission.info.expired".i18n ();
				else if (expirartionTime - GM.OneDay < Profile.time) {
					//less than a day
					if (ExpirationTime - GM.OneHour < Profile.time)
						return "mission.info.timelimitlastminutes".i18n ();
					float hours = Mathf.Floor ((expirartionTime - Profile.time) / GM.OneHour);
					return "mission.info.timelimithours".i18n().Replace ("[limit]", hours.ToString ());
				}
				float days = Mathf.Floor ((expirartionTime - Profile.time) / GM.OneDay);
				return "mission.info.timelimit".i18n().Replace ("[limit]", days.ToString ());
			}
			return "--";
		}

		public bool HasHelp()
		{
			// Returns false when no state has been selected yet.
			if (stateId == -1 || states.Count <= stateId)
				return false;

			return states[stateId].HasHelp ();
		}

		public virtual bool IsCancellable()
		{
			return true;
		}

		public virtual bool BlocksRaceEvents()
		{
			return false;
		}

		public virtual string GetMapPlace()
		{
			return null;
		}

		public void SaveCarState(CarLogic car)
		{
			// save parts to tempsave;
			if (car == null) {
				tempSave = null;
				return;
			}

			tempSave = new Dictionary<int, VProp> ();
			foreach (VComp comp in car.parts) {
				if (comp.serial != 0)
				{
					try {
						tempSave.Add (comp.serial, comp.GetProp ());
					}
					catch (Exception) {

					}
				}				
			}

		}

		public virtual string GetTemplateKey()
		{
			return name;
		}

		public void LoadCarState(CarLogic car)
		{
			// load parts from tempsave;

			if (car == null)
				return;
			if (tempSave != null && car != null) {
				// Restores each part whose serial is in the snapshot and rebuilds its damage. The
				// motor is reset to its minimum temperature and the water to 40; a part that
				// throws is skipped.
				foreach (VComp comp in car.parts) {
					if (comp.serial != 0 && tempSave.ContainsKey (comp.serial)) {
						try {
							comp.SetProp (tempSave[comp.serial]);
							comp.InitDamage ();
							if (comp.Id == VComponent.Motor)
							{
								Motor tempMotor = (Motor)comp;
								tempMotor.temperature = tempMotor.minTemperature;
							}
							else if (comp.Id == VComponent.Water)
							{
								Water water = (Water)comp;
								water.Temperature = 40f;
							}
						}
						catch (Exception) {

						}
					}
				}
			}
		}

		public void MarkNewspaperAd(string selectedAdId, bool mark = true)
		{
			// Flags the ad as a favourite (or clears it), then asks the UI to refresh that ad's
			// category.
			Ad ad = GM.Instance.Newspaper.Get (selectedAdId);
			if (ad != null)
			{
				ad.favorite = mark;
				GM.Instance.Event (GameEventType.UI, "refresh_newspapercategory", ad.category.ToString());
			}			
		}

		/// <summary>
		/// Name and state pair for a mission task list; GetTasklist returns null in the base class.
		/// </summary>
		public class Task
		{
			public string name;
			public Mission.TaskState state;
			public Task(string tn, Mission.TaskState st)
			{
				name = tn;
				state = st;
			}
		}
	}
}
