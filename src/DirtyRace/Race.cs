/*
 * Base component for every race mode. It loads the track data, follows the race lifecycle and
 * counts checkpoints and laps. Awake loads the prefabs for grids, checkpoints, waypoints and
 * centre line, builds Midline and gives each checkpoint a distance along it. While enabled it
 * listens to GM race and UI events. A UI "accept_race" raises "Ready", where the subclass InitRace
 * sets up drivers, then starts the countdown, which leads to "Start" and StartRace. "Checkpoint"
 * events advance each driver and call the subclass NewLap at lap ends. The drivers list,
 * checkpoints, Midline and the shared stringBuilder are used by all of these steps. Cancel and
 * Kill only set a flag, and Update destroys the object afterwards.
 */
namespace JALVIVIK.DirtyRace {

	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;
	using Rewired;
	using UnityEngine;

	using JALVIVIK.Vehicle;

	public abstract partial class Race : MonoBehaviour {

		public enum Mode {
			NONE,
			PRACTICE,
			TIME,
			RACE,
			CHALLENGE,
			STREETRACE,
			SPEED
		}

		public enum Skill {
			ALL,
			AMATEUR,
			AMATEUR_AND_PRO,
			PRO,
			PRO_AND_REVHEAD,
			REVHEAD
		}
		/// <summary>
		/// Written by InitResult. It decides whether StartRace starts the race clock, which window
		/// StopRace opens and which menu the menu button opens.
		/// </summary>
		protected Mode mode;

		public Driver.CarType carType;
		public JALVIVIK.Vehicle.TrackType trackType;
		public Skill driverSkill = Skill.ALL;
		public bool updateResults;
		public bool missionRace = false;
		public string prize;
		public string centerLineName;
		public string waypointsName;
		public string waypoints2Name;
		public string checkpointsName;
		public string startGridName;
		public string parkingGridName;
		public string objectsName;

		protected float bet;

		protected GameObject centerLine;
		protected Minimap minimap;

		protected GameObject waypoints;
		protected GameObject waypoints2;
		protected GameObject raceHUD;

		/// <summary>
		/// Set only on CIRCUIT tracks, to the full length of one loop of Midline.
		/// </summary>
		private float maxPositionOnTrack;
		public int numberOfLaps;
		protected List<Checkpoint> checkpoints;
		public float trackWidth;
		protected List<Transform> startGrid;
		protected List<Transform> parkingGrid;
		public List<Driver> drivers;
		protected bool running = false;

		/// <summary>
		/// A startTime of 0 means the race clock never started. PRACTICE and TIME modes keep it at
		/// 0.
		/// </summary>
		protected float startTime = 0;
		protected float stopTime = 0;

		public string minimapName;
		public string[] limitedRaceNpcList;
		private bool destroyThis = false;

		private string pitMan;
		protected Driver player;
		protected Transform avatars;

		public Mode RaceMode { get { return mode; } }
		public float MaxPositionOnTrack { get { return maxPositionOnTrack; } }
		/// <summary>
		/// While running, this is the time elapsed since the start. After a stop it is the frozen
		/// span, so a start at 100 and a stop at 250 give 150. Otherwise it is 0.
		/// </summary>
		public float RaceTime {
			get {
				if(running && startTime > 0)
					return GM.Instance.Time - startTime;
				else if(stopTime > startTime)
					return stopTime- startTime;
				return 0f;
			}
		}
		public bool Running { get { return running; } }

		/// <summary>
		/// Centre-line points with their cumulative distance in XZ from the start, built by
		/// CalcMidlinePoints.
		/// </summary>
		protected List<Midpoint> Midline = new List<Midpoint>();
		private string racesPath = "Prefabs/Races/";

		[Header("FILENAMES TO LOAD")]
		public string folderName = string.Empty;

		[Header("Props")]
		public bool useStartPosition = true;

		protected abstract void InitRace();

		protected abstract void NewLap(Driver driver);

		protected virtual void RaceReady() {
			StartCountDown();
		}

		protected virtual void RaceCleanup() { }

		/// <summary>
		/// Shared by every formatter in the race. Each use clears it first, so the string must be
		/// taken before the next use.
		/// </summary>
		protected StringBuilder stringBuilder = new StringBuilder(16);
		/// <summary>
		/// A value of 0 or less skips the countdown HUD and starts the race at once.
		/// </summary>
		public int countdown = 3;
		public bool playerResetAllowed = true;

		/// <summary>
		/// The order matters here. CalcMidlinePoints needs centerLine, waypoints and checkpoints
		/// loaded. Checkpoint distances need Midline, and the code below indexes checkpoints with
		/// no null or empty guard.
		/// </summary>
		protected virtual void Awake() {
			destroyThis = false;
            updateResults = true;
            // Example: a folderName of "Track1" gives "Prefabs/Races/Track1/RaceData".
            string path = string.Format("{0}{1}/RaceData", racesPath, folderName);

			waypoints = LoadPrefab(path, waypointsName);
			waypoints2 = LoadPrefab(path, waypoints2Name);
			centerLine = LoadPrefab(path, centerLineName);

			GameObject obj = LoadPrefab(path, startGridName);

			if(obj != null) {
				startGrid = new List<Transform>();
				// Each direct child becomes a slot in hierarchy order. Slot N is index N-1.
				foreach(Transform child in obj.transform) {
					startGrid.Add(child);
				}
			}

			obj = LoadPrefab(path, parkingGridName);
			if(obj != null) {
				parkingGrid = new List<Transform>();
				foreach(Transform child in obj.transform) {
					if(child.parent = obj.transform)
						parkingGrid.Add(child);
				}
			}

			obj = LoadPrefab(path, checkpointsName);
			if(obj != null) {
				checkpoints = new List<Checkpoint>();
				foreach(Transform child in obj.transform) {
					// Children without a Checkpoint component are skipped, so checkpoint indices
					// count only real checkpoints.
					Checkpoint cp = child.gameObject.GetComponent<Checkpoint>();
					if(cp != null)
						checkpoints.Add(cp);
				}
			}

			if(objectsName.Length > 0) {
				// This is a comma-separated list of extra prefabs. They are loaded and parented
				// under the race but not stored.
				string[] objects = objectsName.Split(',');
				foreach(string str in objects) {
					LoadPrefab(path, str);
				}
			}

			player = GM.Instance.Player;
			drivers = new List<Driver>();

			CalcMidlinePoints();

			// Every checkpoint except the last is projected onto Midline. The last one takes the
			// final Midline distance, so the finish line reads as the end of the track.
			for(int i = 0; i < checkpoints.Count-1; i++) {
				checkpoints[i].positionOnTrack = GetPositionOnTrack(checkpoints[i].transform.position);
			}
			checkpoints[checkpoints.Count-1].positionOnTrack = Midline[Midline.Count-1].distance;

			// This container holds parked NPC avatars and is a child of the race, so it goes away
			// with it.
			avatars = new GameObject("Avatars").transform;
			avatars.SetParent(this.transform, false);
		}

		private GameObject LoadPrefab(string path, string filename) {
			// An empty name loads nothing and returns null. The instance is renamed to the file
			// name and parented to the race, so it is destroyed with it.
			if(!string.IsNullOrEmpty(filename)) {
				GameObject obj = (GameObject)Instantiate(Resources.Load(string.Format("{0}/{1}", path, filename)));
				obj.name = filename;
				obj.transform.SetParent(this.transform);
				return obj;
			}
			return null;
		}

		protected virtual void OnEnable() {
			// These subscriptions are removed in OnDisable. Without that, a disabled race would
			// keep getting events.
			GM.OnRaceEvent += ProcessEvent;
			GM.OnUIEvent += ProcessUIEvent;

			GM.Instance.RegisterMenuButtonHandler(OnMenuButtonDown);
			
			player = GM.Instance.Player;
			// Clears any drivers left in the list from an earlier session before a new setup.
			RemoveDrivers();
		}

		protected virtual void OnDisable() {
			GM.Instance.UnregisterMenuButtonHandler(OnMenuButtonDown);
			GM.OnRaceEvent -= ProcessEvent;
			GM.OnUIEvent -= ProcessUIEvent;
			
			if(minimap != null) {
				minimap.Clear();
				Destroy(minimap);
				minimap = null;
			}

			if(raceHUD != null) {
				Destroy(raceHUD);
				raceHUD = null;
			}
			GM.Instance.Event(GameEventType.UI, "LeaveTrack");
			// Clear runs RaceCleanup, drops the minimap and removes NPC drivers.
			Clear();
		}

		private void OnMenuButtonDown() {
			// The menu button does nothing after the player has finished.
			if(player.car.AiMode == AIMode.Finish) {
				return;
			}
			// This is true for any mode other than STREETRACE, or for STREETRACE while RaceManager
			// reports a race in progress. An idle street race falls to the freeride menu.
			if(!(mode == Mode.STREETRACE) || mode == Mode.STREETRACE && RaceManager.Instance.IsRacing) {
				if(mode == Mode.STREETRACE || mode == Mode.CHALLENGE) {
					GM.Instance.Event(GameEventType.UI, "Show", "ChallengeMenu");
				} else {
					GM.Instance.Event(GameEventType.UI, "Show", "RaceMenu");
				}
			} else {
				GM.Instance.Event(GameEventType.UI, "Show", "FreerideMenu");
			}
		}

		/// <summary>
		/// This sets the race-wide mode field as well as the driver's result, so the last call
		/// decides the mode. A laptimeStart of 0 marks the lap clock as not started.
		/// </summary>
		protected void InitResult(Driver driver, string raceName, Mode newMode) {
			mode = newMode;
			driver.result.Reset(raceName, mode);
			driver.result.trackID = RaceManager.Instance.TrackID;
			driver.result.driver = driver.Name;
			driver.result.carName = driver.car.Name;
			driver.result.date = GM.Instance.Time;
			driver.result.money = 0;
			driver.result.bet = bet;
			driver.result.position = 0;
			driver.laptimeStart = 0;
			// In street races and challenges, setting up an NPC records that NPC's id on the
			// player's result as the opponent.
			if(!driver.isPlayer && (mode == Mode.STREETRACE || mode == Mode.CHALLENGE)) {
				player.result.otherDriver = driver.Id;
			}
		}

		/// <summary>
		/// Grid positions are 1-based. The loop returns, rather than skipping, at the first name
		/// past the grid size or the first name GM cannot supply.
		/// </summary>
		protected virtual void InitParkingMode(string[] racers) {
			AddDriver(player);
			int gridPos = 0;
			foreach(string name in racers) {
				gridPos++;
				if(gridPos > parkingGrid.Count) {
					return;
				}
				Driver.CarType selectedCarType = carType;
				if(limitedRaceNpcList.Length > 0) {
					selectedCarType = GetLimitedCarType(name);
				}

				Driver driver = GM.Instance.GetDriver(selectedCarType, name);
				if(driver == null) {
					return;
				}

				driver.SetActiveCar(null, false);
				driver.AddAvatar(avatars);

				if(parkingGrid.Count > 0)
					SetParkingPosition(gridPos, driver);

				AddDriver(driver);
				driver.AI = AIMode.Parking;
			}
		}

		/// <summary>
		/// Entries are "npcName" or "npcName,type". The second field is upper-cased and parsed as a
		/// CarType name, and Enum.Parse throws on names that do not match. A name-only entry or an
		/// NPC that is not listed uses carType.
		/// </summary>
		public Driver.CarType GetLimitedCarType(string npcName) {
			
			foreach(string li in limitedRaceNpcList) {
				if(li.Split(',')[0] == npcName) {
					if(li.Split(',').Length == 1) {
						return carType;
					} else {
						return (Driver.CarType)Enum.Parse(typeof(Driver.CarType), li.Split(',')[1].ToUpper());
					}
				}
			}

			return carType;
		}

		/// <summary>
		/// Returns null for a null npc. Otherwise it resets checkpoint progress, gives the driver
		/// the midline, puts it in its grid slot, opens a result in the current mode, registers it
		/// and prepares fuel and tires.
		/// </summary>
		public virtual Driver InitDriver(int position, Driver npc) {

			if(npc == null)
				return null;
			if(!npc.car)
				npc.SetActiveCar(null, false);
			
			npc.VisibleAvatar = false;
			npc.nextCheckpoint = GetStartLine();
			npc.checkpointCount = 0;

			npc.Midline = Midline.ToArray();
			npc.trackType = this.trackType;

			SetRacePosition(position, npc);
			InitResult(npc, this.gameObject.name, mode);
			AddDriver(npc);

			InitCar(npc);
			return npc;
		}

		protected void InitCar(Driver npc) {
			if(npc != null && npc.car != null) {
				
				if(!npc.isPlayer) {
					// NPC fuel depends on race length. 1 lap gives 5, 2 to 4 give 15, 5 to 9 give
					// 25, 10 to 14 give 35, and longer races use the default Refuel. A
					// numberOfLaps of 0 falls into the 15 band.
					if(numberOfLaps == 1) npc.car.Refuel(5);
					else if(numberOfLaps < 5) npc.car.Refuel(15);
					else if(numberOfLaps < 10) npc.car.Refuel(25);
					else if(numberOfLaps < 15) npc.car.Refuel(35);
					else npc.car.Refuel();
				}

				// STAGE tracks start with tire temperature 0. Other tracks start at 1.15 times the
				// surface temperature.
				if(trackType == TrackType.STAGE)
					npc.car.WarmpupTire(0f);
				else
					npc.car.WarmpupTire(npc.car.SurfaceTemp*1.15f);

			}
		}

		/// <summary>
		/// Returns true only for a non-null driver whose default car the player does not already
		/// own.
		/// </summary>
		protected bool ValidateCar(Driver driver) {

			if(driver == null)
				return false;

			string car = driver.DefaultCar;

			if(player.HasCar(car))
				return false;

			return true;
		}

		protected virtual void Checkpoint(string eventData) {

			if(checkpoints == null)
				return;

			// Event data is "carName,checkpointEvent". If several drivers share the car name, the
			// last one in the list wins.
			string[] strData = eventData.Split(',');
			Driver activeDriver = null;
			for ( int i = 0; i < drivers.Count; i++ ) {
				if( drivers[ i ].car != null && drivers[ i ].car.Name == strData[ 0 ] ) {
					activeDriver = drivers[ i ];
				}
			}

			if(activeDriver == null)
				return;

			// Not allowed to count JALVIVIK for active driver when AIMode.Finish
			if( activeDriver.AI == AIMode.Finish ) {
				return;
			}
			
			// Only the expected checkpoint counts. A wrong one posts a "missed" message, and only
			// for the player during a running race.
			if(checkpoints.Count > activeDriver.nextCheckpoint && strData[1] == checkpoints[activeDriver.nextCheckpoint].Event) {
				if(activeDriver.AI == AIMode.Player) {
					AudioManager.Instance.PlaySound("sfx.race.checkPoint");
				}

				activeDriver.checkpointCount++;

				// Reaching the start-line index or the last index ends a lap. The next target
				// becomes the first checkpoint after the start, which is index 0 on CIRCUIT
				// tracks and 1 otherwise.
				if(activeDriver.nextCheckpoint != GetStartLine() && activeDriver.nextCheckpoint != checkpoints.Count-1) {
					// There are more checkpoints to go, activating the next checkpoint
					activeDriver.nextCheckpoint++;
				} else {
					// Completed a lap
					NewLap(activeDriver);
					// NewLap runs before the index wraps, so the subclass still sees the
					// lap-ending index.
					activeDriver.nextCheckpoint = GetFirstCheckpoint();

					GM.Instance.Event(GameEventType.RACE, "NewLap", activeDriver.Name);
				}

				// This runs after NewLap, so at a lap end the new lap clock has just restarted.
				CheckpointTime(activeDriver);
			} else if (running && activeDriver.AI == AIMode.Player) {
				GM.Instance.Message("message.checkpoint_missed");
			}
		}

		/// <summary>
		/// On the first lap the time counts from the race startTime, and on later laps from
		/// laptimeStart. The stored value is cumulative: with result.time at 120 and 30 s into the
		/// lap it records 150.
		/// </summary>
		protected virtual void CheckpointTime(Driver driver) {

			float driverTime;

			if(driver.result.laps.Count == 0) {
				driverTime = GM.Instance.Time - startTime; // first lap time
			} else {
				driverTime = GM.Instance.Time - driver.laptimeStart; // other laps
			}

			driver.result.checkpoints.Add(driver.result.time + driverTime);

			// Finished drivers and the very first checkpoint of the race still record a time but
			// show nothing.
			if(driver.AI == AIMode.Finish)
				return;
			else if(driver.result.laps.Count == 0 && driver.result.checkpoints.Count == 1)
				return;

			if(player == driver) {

				// A zero time means the lap clock was just reset at this checkpoint, so the last
				// lap time is shown in its place.
				if(driverTime == 0) {
					stringBuilder.Clear();
					stringBuilder.AppendTime(driver.result.LastLaptime);
					GM.Instance.Event(GameEventType.UI, "checkpoint_time", stringBuilder.ToString());
				} else {
					stringBuilder.Clear();
					stringBuilder.AppendTime(driverTime);
					GM.Instance.Event(GameEventType.UI, "checkpoint_time", stringBuilder.ToString());
				}

				// The player is compared with the driver one place ahead at the same checkpoint
				// index. Ahead at 50.0 and player at 51.2 give -1.2, shown with a "-" sign.
				if(player.result.position > 1) {

					foreach(Driver d in drivers) {
						if(d.result.position == player.result.position-1) {
							if(d.result.checkpoints.Count >= player.result.checkpoints.Count) {
								float diff = d.result.checkpoints[player.result.checkpoints.Count-1] - player.result.LastCPTime;
								GM.Instance.Event(GameEventType.UI, "checkpoint_time_diff", TimeDiff2String(diff));
							}
						}
					}
				}

			} else if(player.result.position == 1 && driver.result.position == 2) {
				if(player.result.checkpoints.Count >= driver.result.checkpoints.Count) {
					float diff = driver.result.LastCPTime - player.result.checkpoints[driver.result.checkpoints.Count-1];
					GM.Instance.Event(GameEventType.UI, "checkpoint_time_diff", TimeDiff2String(diff));
				}
			}
		}

		protected void SaveResult() {

			Driver player = GM.Instance.Player;

			if(player.IsNewRecord())
				player.AddRaceResult(player.result);
		}

		/// <summary>
		/// Destruction waits for the Update after CancelRace or Kill sets the flag, and the minimap
		/// is cleared first.
		/// </summary>
		public virtual void Update() {

			if(destroyThis) {

				if( minimap != null ) {
					minimap.Clear();
					Destroy( minimap );
					minimap = null;
				}

				Destroy(this.gameObject);
			}
		}

		protected virtual void StartRace() {

			// PRACTICE and TIME do not start the race clock here. Their subclasses time laps
			// through NewLap.
			if(mode != Mode.PRACTICE && mode != Mode.TIME) {
				running = true;
				startTime = GM.Instance.Time;
			}

			SetAIMode(AIMode.Player, AIMode.Race);

			foreach(Driver driver in drivers) {
				driver.car.ShiftAllowed = true;
				driver.car.brakeLock = false;
				// Lap clocks are reset and brakes released, undoing the brake lock set at "Ready".
				driver.laptimeStart = 0;

				if(driver.isPlayer) {
					driver.AI = AIMode.Player;
				} else {
					driver.AI = AIMode.Race;
				}
			}

			GM.Instance.Message("message.race_start");
		}

		protected virtual void StopRace() {

			if(drivers != null) {
				// Each NPC in the race is added to the player's friends when the race stops.
				foreach(Driver driver in drivers) {
					if(!driver.isPlayer) {
						player.AddFriend(driver.Id);
					}
				}
			}

			stopTime = GM.Instance.Time;

			// Modes without a case, such as PRACTICE and NONE, open no window. The street race
			// window is opened only if it is not already showing.
			switch(mode) {
			case Mode.TIME:
				GM.Instance.ShowWindow("TimeTrialOver");
				break;
			case Mode.RACE:
				GM.Instance.ShowWindow("RaceOver");
				break;
			case Mode.CHALLENGE:
				GM.Instance.ShowWindow("ChallengeOver");
				break;
			case Mode.SPEED:
				GM.Instance.ShowWindow("SpeedRaceOver");
				break;
			case Mode.STREETRACE:
				if(GM.Instance.GetCurrentWindowName() != "StreetRaceOver") {
					GM.Instance.ShowWindow("StreetRaceOver");
				}
				break;
			}
		}

		public virtual void CancelRace(string data) {
			
			foreach(Driver driver in drivers) {
				driver.AI = AIMode.Stop;
			}

			GM.Instance.Event(GameEventType.UI, "Cancel", data);
			Clear();
			// The object is destroyed on the next Update, not during this event.
			destroyThis = true;
		}

		public virtual void LeaveTrack() {

			GM.Instance.Player.AI = AIMode.Player;
		}

		/// <summary>
		/// Each driver gets its saved car temperatures back, a cleared result, checkpoint progress
		/// from the start line and its original grid slot before the countdown runs again.
		/// </summary>
		protected virtual void RestartRace() {

			startTime = 0f;
			stopTime = 0f;
			if(drivers != null) {
				foreach(Driver driver in drivers) {
					if(driver.car != null) {
						driver.car.LoadTemp();
					}
					driver.ResetResult();
					driver.AI = AIMode.Ready;
					driver.activeWaypoint = 0;
					driver.nextCheckpoint = GetStartLine();
					driver.checkpointCount = 0;
					SetRacePosition(driver.StartPosition, driver);
					InitCar(driver);
				}
			}

			if(Profile.Instance.DebugMode && GM.Instance.Player.car != null) {
				GM.Instance.Player.car.FixComponent(VComponent.All);
			}

			// A restart costs one race point when results are being updated.
			if (updateResults) {
            	player.RacePoints--;
			}
			running = false;
			StartCountDown();
		}

		protected virtual void StartDialog() { }

		protected virtual bool SetMode(string mode) { return false; }

		/// <summary>
		/// Event names without a case are ignored.
		/// </summary>
		public void ProcessEvent(string eventName, string eventData = "") {

			switch(eventName) {
			case "Ready":

				InitRace();
				// The finish line drawn on the minimap is the first Midline segment. On CIRCUIT
				// tracks Midline[0] is the start line projected onto the centre line, and this
				// needs at least two Midline points.
				minimap = RaceManager.Instance.GetMinimap();
				if( minimap != null && Midline.Count>0 ) {
					foreach(Driver driver in drivers ) {
						minimap.AddCar(driver.car);
					}
					Debug.DrawLine( Midline[0].position, Midline[0].position + Vector3.up*200, Color.blue, 50f );
					Debug.DrawLine( Midline[1].position, Midline[1].position + Vector3.up*200, Color.red, 50f );
					minimap.AddFinishLine(Midline[0].position, Midline[1].position);
				}

				foreach(Driver driver in drivers) {
					if(driver.car != null) {
						driver.car.ShiftAllowed = true;
						// Brakes stay locked from "Ready" until StartRace releases them.
						driver.car.brakeLock = true;

						// The player's car is handed to RaceManager as the active car.
						if(driver.isPlayer) RaceManager.Instance.ActiveCar = driver.car;
					}
				}
				break;

			case "Start":
				StartRace();
				break;

			case "Stop":
				StopRace();
				break;

			case "Cancel":
				CancelRace(eventData);
				break;

			case "LeaveTrack":
				LeaveTrack();
				GM.Instance.HideWindow();
				break;

			case "Checkpoint":
				Checkpoint(eventData);
				break;

			case "Restart":
				GM.Instance.HideWindow();
				RestartRace();
				break;

			case "Pitstop":
				GM.Instance.Player.AI = AIMode.Stop;
				// Empty data falls back to a default name. The value is kept for the later pitstop
				// UI events.
				pitMan = eventData.Length == 0 ? "Charlie" : eventData;
				GM.Instance.Dialog(pitMan, "pitstop", true);
				break;

			case "StartDialog":
				StartDialog();
				break;

			case "LockTheBrake":
				GM.Instance.Player.car.brakeLock = true;
				break;
			}
		}

		protected void StartCountDown() {

			// All drivers wait in Ready, get the current bet and have their money reset. The
			// dashboard is turned off only for cars other than the player's.
			foreach(Driver d in drivers) {
				if(d != GM.Instance.Player) {
					d.car.DashCanvas = false;
				}
				d.AI = AIMode.Ready;
				d.result.bet = bet;
				d.result.money = 0;
			}

			if(countdown > 0) {
            	GM.Instance.AddHud("Countdown");
				string strCount = Convert.ToString(countdown);
				GM.Instance.Event(GameEventType.RACE, "Countdown", strCount);
			}
			else
				GM.Instance.Event(GameEventType.RACE, "Start");
		}

		private void ProcessUIEvent(string eventName, string data) {

			switch(eventName) {
			// "Ready" runs InitRace through ProcessEvent before RaceReady starts the countdown, so
			// drivers exist by then.
			case "accept_race":
				GM.Instance.Event(GameEventType.RACE, "Ready");
				GM.Instance.Event(GameEventType.RACE, "Accepted");
				RaceReady();
				break;

			case "stop_race":
				GM.Instance.Event(GameEventType.RACE, "Stop");
				// A manual stop resets the player's position, applies the last result when results
				// are tracked, and then freezes every driver in Finish.
				GM.Instance.Player.result.position = 0;
                if (updateResults) {
				    GM.Instance.Player.ApplyLastResult(true);
                }
				SetAIMode(AIMode.Finish, AIMode.Finish);
				break;

			case "cancel_race":
				GM.Instance.Event(GameEventType.RACE, "Cancel");
				break;

			case "cancel_streetrace":
				GM.Instance.Player.AI = AIMode.Player;
				break;

			case "accept_gold":
				SetMode("gold");
				break;

			case "accept_silver":
				SetMode("silver");
				break;

			case "accept_bronze":
				SetMode("bronze");
				break;

			case "accept_practice":
				SetMode("practice");
				AcceptRace(0f);
				break;

			// The base SetMode does nothing and returns false. A subclass may set bet from the
			// event name before AcceptRace reads it.
			case "accept_bet_high":
			case "accept_bet_med":
			case "accept_bet_low":
				SetMode(eventName);
				AcceptRace(bet);
				break;

			case "accept_race_prize":
				AcceptRace(0f);
				break;

			case "accept_bet":
				AcceptRace(bet);
				break;

			case "abort_to_lobby":
				GM.Instance.Event(GameEventType.RACE, "Lobby");
				break;

			case "pitstop_done":
				GM.Instance.Player.AI = AIMode.Player;
				break;

			case "pitstop_refuel":
				GM.Instance.Event(GameEventType.UI, "Refuel_pit", pitMan);
				break;

			case "pitstop_tire":
				CarLogic car = GM.Instance.Player.car;
				if(car) {
					// Each of the four wheel mounts is checked for a tire whose pressure differs
					// from its default.
					var count = new string[]{"SuspensionMountFL","SuspensionMountFR","SuspensionMountRL","SuspensionMountRR"};
					bool needed = false;
					foreach(string c in count) {
						Tire tire = (Tire)car.Get("Tire", c);

						if(tire != null) {
							if(tire.Pressure != tire.DefaultPressure) {
								tire.Refill();
								needed = true;
							}

							if(needed)
								GM.Instance.Message("message.tire_set");
							else GM.Instance.Message("message.tire_nothing");
						}
					}
				}
				GM.Instance.Dialog(pitMan, "pitstop", true, 0.1f);
				break;

			case "pitstop_oil":
				Oil userOil = (Oil)GM.Instance.Player.car.Get("Oil", "Root");
				if(userOil != null) {
					if(userOil.Amount < userOil.MaxAmount) {
						// This is the missing amount, and the charge is price times that amount.
						// With MaxAmount 5, Amount 3.5 and price 10, the charge is 15.
						float cost = userOil.MaxAmount - userOil.Amount;
						float charge = userOil.price * cost;

						if(GM.Instance.Player.Balance < charge) {
							GM.Instance.Message("message.pitstop_nomoney");
							GM.Instance.Dialog(pitMan, "pitstop", true, 0.1f);
							// Returning here skips the dialog at the end of the case, because it
							// was already shown above.
							return;
						}
						GM.Instance.Message("message.oil_filled");

						userOil.Amount += cost;
						GM.Instance.Player.Balance -= charge;
						GM.Instance.DialogWithParam<string>(pitMan, "pitstop_paidservice", string.Format("{0:F1}", charge));
					} else {
						GM.Instance.Message("message.oil_is_good");
					}
				}
				GM.Instance.Dialog(pitMan, "pitstop", true, 0.1f);
				break;
			}
		}

		/// <summary>
		/// A player who can afford the bet pays it up front and the race is accepted. Otherwise the
		/// bet is cleared and a no-money dialog opens. A bet of 0 goes through whenever the balance
		/// is not negative.
		/// </summary>
		protected void AcceptRace(float newBet) {

			if(GM.Instance.Player.Balance >= newBet) {
				bet = newBet;
				GM.Instance.Player.Balance -= bet;
				GM.Instance.Event(GameEventType.UI, "accept_race");
			} else {
				bet = 0;
				if(mode == Mode.STREETRACE) {
					GM.Instance.Dialog(GM.Instance.Player.Name, "player_nomoney_streetrace", true);
				} else {
					GM.Instance.Dialog(GM.Instance.Player.Name, "player_nomoney", true);
				}
			}
		}

		/// <summary>
		/// Null drivers and drivers without a car are ignored. A driver already in the list gets
		/// its setup applied again but is not added twice.
		/// </summary>
		public void AddDriver(Driver driver) {

			if(driver == null) {
				return;
			}

			if(driver.car == null) {
				return;
			}
			
			if(driver != player) {

				driver.car.Refuel(0);
			}

			// RestartRace restores this temperature snapshot through LoadTemp.
			driver.car.SaveTemp();

			driver.result.Reset(this.name, mode);

			driver.result.numberOfLaps = numberOfLaps;
			driver.result.position = 0;
			if(driver.car != null) {
				driver.result.carName = driver.car.Model;
			}
			CarAI ai = driver.car.GetAI(false);
            driver.AI = AIMode.Stop;

			float difficulty = 0;

			// Skill maps to npcSkill as follows: AMATEUR 0.85, PRO 0.95, and NONE, NOVICE and
			// REVHEAD all 1.
			switch(driver.Skill) {
			case Driver.Skills.NONE:
			case Driver.Skills.NOVICE:
				difficulty = 1f;
				break;

			case Driver.Skills.AMATEUR:
				difficulty = 0.85f;
				break;

			case Driver.Skills.PRO:
				difficulty = 0.95f;
				break;

			case Driver.Skills.REVHEAD:
				difficulty = 1f;
				break;
			}
			ai.npcSkill = difficulty;

			// NPCs follow waypoints. The player uses waypoints2 when it exists.
			if(!driver.isPlayer) {
				ai.SetWaypoints(waypoints);
			} else if(waypoints2 != null) {
				ai.SetWaypoints(waypoints2);
			} else {
				ai.SetWaypoints(waypoints);
			}

			if(driver.car != null) {
				driver.car.gameObject.SetActive(true);
			}

			if(drivers != null && !drivers.Contains(driver)) {
				drivers.Add(driver);
			}
		}

		protected void SetAIMode(AIMode playerMode, AIMode npcMode) {
			for(int i = 0; i < drivers.Count; i++) {
				if(drivers[i] != null) {
					if(drivers[i].isPlayer) {
						drivers[i].AI = playerMode;
					} else {
						drivers[i].AI = npcMode;
					}
				}
			}
		}

		protected bool IsRaceMission() {
			RaceMission rm = MissionControl.Instance.Mission as RaceMission;
			// The name check strips anything from "(" onward. A folder "A" and an object
			// "Hill(Clone)" give "A_Hill".
			if(rm == null || (rm != null && rm.race != string.Format("{0}_{1}", folderName, this.name.Split('(')[0]))) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Works on a sorted copy, so drivers keeps its order. Positions 1 to n are written back
		/// into each result.
		/// </summary>
		public virtual Driver[] GetRaceResult() {

			List<Driver> ls = new List<Driver>(drivers);
			ls.Sort(new PositionComparer());

			for(int pos = 0; pos < ls.Count; pos++) {
				ls[pos].result.position = pos+1;
			}

			return ls.ToArray();
		}

		/// <summary>
		/// Returns the squared XZ distance from (x,y) to the segment. The segment (0,0)-(10,0) and
		/// point (5,3) give param 0.5, nearest (5,0) and a result of 9. A zero-length segment keeps
		/// param at -1 and uses the first endpoint.
		/// </summary>
		private float dist3( float x1, float y1, float x2, float y2, float x, float y ) {

			float A = x - x1;
			float B = y - y1;
			float C = x2 - x1;
			float D = y2 - y1;

			float dot = A * C + B * D;
			float len_sq = C * C + D * D;
			float param = -1;
			if(len_sq != 0) //in case of 0 length line
				param = dot / len_sq;

			float xx, yy;

			if( param < 0 ) {
				xx = x1;
				yy = y1;
			}
			else if( param > 1 ) {
				xx = x2;
				yy = y2;
			}
			else {
				xx = x1 + param * C;
				yy = y1 + param * D;
			}

			float dx = x - xx;
			float dy = y - yy;
			return (dx * dx + dy * dy);
		}

		/// <summary>
		/// NPCs are handed back to GM and the player stays, stopped and with its checkpoint count
		/// reset. The list is emptied either way.
		/// </summary>
		public void RemoveDrivers() {

			if(drivers != null && drivers.Count > 0) {

				foreach(Driver driver in drivers) {
					if(!driver.isPlayer) {
						GM.Instance.RemoveDriver(driver);
					} else {
						driver.checkpointCount = 0;
						driver.AI = AIMode.Stop;
					}
				}
				drivers.Clear();
			}
		}

		public void Clear() {

			RaceCleanup();

			if(minimap != null) {
				minimap.Clear();
				Destroy(minimap.gameObject);
				minimap = null;
			}

			RemoveDrivers();

			running = false;
		}

		/// <summary>
		/// Slots are 1-based and out-of-range positions are ignored. StartPosition is kept so
		/// RestartRace can return the car to the same slot.
		/// </summary>
		public void SetRacePosition( int position, Driver driver ) {
			if( startGrid.Count < position || position < 1 )
				return;

			driver.car.SetPosition(startGrid[position - 1].position, startGrid[position - 1].rotation);

			driver.StartPosition = position;
		}

		public void SetParkingPosition(int position, Driver driver) {

			if(parkingGrid.Count < position || position < 1)
				return;

			// Only NPCs are moved to parking slots. The player's car is never moved here.
			if(!driver.isPlayer)
				driver.SetPosition(parkingGrid[position-1].position, parkingGrid[position-1].rotation);
		}


		public void Kill() {
			destroyThis = true;
		}

		/// <summary>
		/// A zero diff has no sign. A diff of -1.2 gives "-" followed by the formatted 1.2.
		/// </summary>
		protected string TimeDiff2String( float d ) {
			stringBuilder.Clear();
			stringBuilder.AppendTime(Mathf.Abs(d));
			if(d!=0)
				stringBuilder.Insert(0, d < 0 ? "-" : "+" );
			return stringBuilder.ToString();
		}

		/// <summary>
		/// CIRCUIT tracks use the last checkpoint as the start and finish line. Other tracks
		/// start at index 0.
		/// </summary>
		public int GetStartLine() {
			return trackType == JALVIVIK.Vehicle.TrackType.CIRCUIT ? checkpoints.Count - 1 : 0;
		}

		/// <summary>
		/// With 4 checkpoints on a CIRCUIT track, the start line is 3 and the first target is 0. On
		/// open tracks the start is 0 and the first target is 1.
		/// </summary>
		public int GetFirstCheckpoint() {
			return trackType == JALVIVIK.Vehicle.TrackType.CIRCUIT ? 0 : 1;
		}

		/// <summary>
		/// Maps a world position to a distance along Midline. It finds the nearest segment in XZ,
		/// projects the position onto it, and adds the offset to that segment's start distance.
		/// CIRCUIT tracks also test the closing segment from the last point back to the first.
		/// Midline needs at least two points here, otherwise minIndex stays -1.
		/// </summary>
		private float GetPositionOnTrack(Vector3 pos) {

			float min = float.MaxValue;
			int minIndex = -1;

			for(int i = 0; i < Midline.Count-1; i++) {

				Vector3 p1 = Midline[i].position;
				Vector3 p2 = Midline[i+1].position;
				float d = dist3(p1.x, p1.z, p2.x, p2.z, pos.x, pos.z);

				if(d < min) {
					min = d;
					minIndex = i;
				}
			}

			if(trackType == TrackType.CIRCUIT) {
				Vector3 p1 = Midline[Midline.Count-1].position;
				Vector3 p2 = Midline[0].position;
				float d = dist3(p1.x, p1.z, p2.x, p2.z, pos.x, pos.z);

				if(d < min) {
					min = d;
					minIndex = Midline.Count-1;
				}
			}

			Vector3 closestPoint = Vector3.zero;
			Vector3 closestPointLine = Midline[minIndex].position;
			Vector3 nextPointLine = minIndex==Midline.Count-1 ? Midline[0].position : Midline[minIndex+1].position;
			CarLogic.getMidlinePosition(closestPointLine, nextPointLine, pos, ref closestPoint);

			// The result is the segment start's distance plus how far along the segment the
			// projection lies. A start of 120 and an offset of 7.5 give 127.5.
			return Midline[minIndex].distance + Vector2.Distance(
				new Vector2(closestPointLine.x, closestPointLine.z),
				new Vector2(closestPoint.x, closestPoint.z)
			);
		}

		private void CalcMidlinePoints() {

			if(centerLine == null)
				return;

			List<Vector3> pos = new List<Vector3>();
			foreach(Transform child in centerLine.transform) {
				pos.Add(child.position);
			}

			// Shoelace-style sum over XZ. Its sign gives the winding direction of the centre line.
			// CIRCUIT tracks include the closing segment from the last point back to the first,
			// and open tracks do not.
			float direction1 = 0;
			int last = trackType == TrackType.CIRCUIT ? pos.Count : pos.Count - 1;
			for(int i = 0; i < last; i++) {
				int next = (i + 1) % pos.Count;
				direction1 += (pos[next].x - pos[i].x) * (pos[next].z + pos[i].z);
			}
			bool centerLineReversed = direction1 >= 0;

			List<Vector3> wp = new List<Vector3>();
			if(waypoints != null) {
				foreach(Transform child in waypoints.transform) {
					wp.Add(child.position);
				}
			}

			float direction2 = 0;
			int last2 = trackType == TrackType.CIRCUIT ? wp.Count : wp.Count - 1;

			for(int i = 0; i < last2; i++) {
				int next = (i + 1) % wp.Count;
				direction2 += (wp[next].x - wp[i].x) * (wp[next].z + wp[i].z);
			}
			bool waypointsReversed = direction2 >= 0;
			// The centre line is turned to wind the same way as the waypoints, so distances grow
			// in the driving direction.
			if(waypointsReversed != centerLineReversed) {
				pos.Reverse();
			}

			Midline.Clear();

			int insertPoint = -1;
			// With fewer than two points, Midline stays empty.
			if(pos == null || pos.Count < 2)
				return;

			// On CIRCUIT tracks Midline starts at the projection of the last checkpoint (the
			// start line) onto the nearest centre-line segment. It then walks every centre-line
			// point once, wrapping with modulo, and closes back on that projection. Midline
			// therefore holds pos.Count + 2 entries.
			if(trackType == TrackType.CIRCUIT) {

				Vector3 cp = checkpoints[checkpoints.Count-1].transform.position;
				insertPoint = FindNearestLine(ref pos, cp);

				Vector3 dot = pos[insertPoint];
				Vector3 dotNext = insertPoint == pos.Count-1 ? pos[0] : pos[insertPoint+1];

				Vector3 closestPoint = Vector3.zero;
				CarLogic.getMidlinePosition(dot, dotNext, cp, ref closestPoint);
				Midline.Add(new Midpoint(closestPoint, 0f));

				// With 5 points and insertPoint 3, the loop visits points 4, 0, 1, 2 and 3 in that
				// order.
				for(int i = 0; i < pos.Count; i++) {
					Vector3 dot1 = Midline[i].position;
					Vector3 dot2 = pos[(insertPoint+i+1)%pos.Count];

					float distance12 = Midline[i].distance + Vector2.Distance(
						new Vector2(dot1.x, dot1.z),
						new Vector2(dot2.x, dot2.z)
					);
					Midline.Add(new Midpoint(dot2, distance12));
				}

				Midpoint end = Midline[Midline.Count-1];
				Vector2 endpoint = new Vector2(end.position.x, end.position.z);
				// The closing distance back to the start projection makes this the length of one
				// full lap.
				maxPositionOnTrack = end.distance + Vector2.Distance(
					endpoint,
					new Vector2(closestPoint.x, closestPoint.z)
				);

				Midline.Add(new Midpoint(closestPoint, maxPositionOnTrack));
			}
			else {
				// Open tracks run from pos[0] to the last point. The first and last checkpoints
				// are then inserted as extra points with their projected distances.
				Midline.Add(new Midpoint(pos[0], 0f));
				for(int i = 0; i < pos.Count-1; i++) {
					Vector3 dot1 = Midline[i].position;
					Vector3 dot2 = pos[(i+1) % pos.Count];

					float distance12 = Midline[i].distance + Vector2.Distance(
						new Vector2(dot1.x, dot1.z),
						new Vector2(dot2.x, dot2.z)
					);
					Midline.Add(new Midpoint(dot2, distance12));
				}

				Vector3 cp = checkpoints[0].transform.position;
				insertPoint = FindNearestLine(ref pos, cp)+1;
				Midline.Insert(insertPoint, new Midpoint(cp, GetPositionOnTrack(cp)));

				Vector3 cpLast = checkpoints[checkpoints.Count-1].transform.position;
				// The extra +1 allows for the entry just inserted above, which shifts later
				// indices when it sits earlier in the list.
				insertPoint = FindNearestLine(ref pos, cpLast)+2;
				Midline.Insert(insertPoint, new Midpoint(cpLast, GetPositionOnTrack(cpLast)));

			}
		}

		/// <summary>
		/// Returns the index of the segment start nearest to the point in XZ. On CIRCUIT tracks
		/// it includes the wrap segment. It returns -1 if there are fewer than two points.
		/// </summary>
		private int FindNearestLine(ref List<Vector3> points, Vector3 point) {
			float min = float.MaxValue;
			int minIndex = -1;

			int last = trackType == TrackType.CIRCUIT ? points.Count : points.Count - 1;
			for(int i = 0; i < last; i++) {

				Vector3 p1 = points[i];
				Vector3 p2 = i==points.Count-1 ? points[0] : points[i+1];
				float d = dist3(p1.x, p1.z, p2.x, p2.z, point.x, point.z);

				if(d < min) {
					min = d;
					minIndex = i;
				}
			}
			return minIndex;
		}


		/// <summary>
		/// Editor view only: a red sphere marks the Midline start, and green lines join the points
		/// in order.
		/// </summary>
		void OnDrawGizmos() {
			if(Midline.Count == 0) {
				return;
			}

			Gizmos.color = Color.red;
			Gizmos.DrawSphere(Midline[0].position, 0.5f);
			Gizmos.color = Color.green;
			for(int i = 0; i < Midline.Count-1; i++) {
				Gizmos.DrawLine(Midline[i].position, Midline[i+1].position);
			}
		}

	}
}
