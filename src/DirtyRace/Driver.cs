/*
 * Models one racer, either the player or an AI opponent. For the player, name, skill, points,
 * items, owned cars and best results are read from and written to the shared Profile; for an AI,
 * name, skill and configured car come from localization keys under "drivers.<id>". The point and
 * cash properties go to the Profile for either kind of driver. The avatar is loaded lazily from
 * Resources, and the player's cargo and petrol can are created only once that avatar exists,
 * because they are parented under it. Cars are obtained through GM.Instance and tagged with this
 * driver. ApplyLastResult turns the finished race result into cash, points, cars and medals, then
 * stores it as a best result when it beats the old one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
	public class Driver
	{
		public enum CarType
		{
			RACE,
			DRAG,
			OFFROAD
		}
		public enum Skills
		{
			NONE,
			NOVICE,
			AMATEUR,
			PRO,
			REVHEAD
		}

		public bool isPlayer;
		public Job job;

		private string name;
		private string id;

		private JALVIVIK.Avatar.LocoAvatar avatar;
		private GameObject avatarCollider;
		private GameObject avatarObject;
		private Transform avatarTransform;
		/// <summary>
		/// Name of the AI's car for the current carType, read from localization in the constructor;
		/// it stays empty for the player.
		/// </summary>
		private string configCar = string.Empty;

		/// <summary>
		/// Combined with job in Busy.
		/// </summary>
		private bool busy;

		public Driver.CarType carType;
		public CarLogic car;
		public PlayerController controller;

		public RaceResult result;
		public int nextCheckpoint;
		/// <summary>
		/// Game time when the current lap began; Laptime subtracts it from GM.Instance.Time.
		/// </summary>
		public float laptimeStart;

		/// <summary>
		/// Matches one of the profile names TouchControl.SetProfile accepts; "TouchC" is the layout
		/// with automatic acceleration.
		/// </summary>
		public string controlProfile = "TouchC";

		/// <summary>
		/// positionOnTrack and checkpointCount are packed together by dnfPosition to rank drivers
		/// who have not finished.
		/// </summary>
		public float positionOnTrack;
		public int checkpointCount;
		public float distanceFromMidline;
		public Vector3 positionOnMidline;
		public Vector3 nextMidPoint;
		public Vector3 position;
        public Vector3 overtakeNormal;
		public bool canOvertakeLeft;
		public bool canOvertakeRight;
        public bool noOvertake;
        public bool overtakeLeft;
		public bool overtakeRight;
		public bool blockedLeft;
		public bool blockedRight;
		public bool leftCurve;
		public bool rightCurve;

		public Cargo playerCargo;
		public Fuel petrolCan;

		private int startPosition;

		private CarAI ai;

		public List<Transform> waypointList;
		public int activeWaypoint;
		public Midpoint[] Midline;
		public TrackType trackType;

		/// <summary>
		/// id keeps the raw driverName for either kind of driver; only the displayed name differs.
		/// </summary>
		public Driver(string driverName, bool player = false, Driver.CarType car = Driver.CarType.RACE)
		{
			id = driverName;
			// isPlayer has to be set before Name is assigned, because the Name setter chooses
			// between the Profile and the local field based on it.
			isPlayer = player;
			avatar = null;
			job = null;
			carType = car;
			if (isPlayer)
			{
				// This goes through the setter, so constructing a player Driver writes driverName
				// into Profile.Instance.Name.
				Name = driverName;
				configCar = string.Empty;
			}
			else
			{
				// For driverName "X" the keys become "drivers.X.name" and "drivers.X.car_race",
				// "drivers.X.car_drag" or "drivers.X.car_offroad", depending on carType.
				string key = "drivers." + driverName;
				Name = (key + ".name").i18n();
				switch (this.carType)
				{
					case Driver.CarType.RACE:
						configCar = (key + ".car_race").i18n();
						break;
					case Driver.CarType.DRAG:
						configCar = (key + ".car_drag").i18n();
						break;
					case Driver.CarType.OFFROAD:
						configCar = (key + ".car_offroad").i18n();
						break;
				}
			}
			busy = false;
			result = new RaceResult();
			waypointList = new List<Transform>();
		}

		// Max number of cars a player can have
		public int maxNumberOfCars
		{
			get
			{
				return ParkingManager.Instance.MaxNumberOfCars;
			}
		}

		// Player or AI driver's name
		public string Name
		{
			get
			{
				if (isPlayer)
					return Profile.Instance.Name;
				return name;
			}
			set
			{
				if (isPlayer)
				{
					Profile.Instance.Name = value;
				}
				else
				{
					name = value;
				}
			}
		}

		// Player or AI driver's Id
		public string Id
		{
			get
			{
				return id;
			}
		}

		// Player or AI driver's skill level
		public Driver.Skills Skill
		{
			get
			{
				if (isPlayer)
					return Profile.Instance.skill;
				// An AI's skill is looked up on each read from "drivers.<id>.skill" and mapped by
				// GetSkill, so an unknown string gives NONE. The setter ignores AI drivers.
				string key = "drivers." + id;
				return Driver.GetSkill((key + ".skill").i18n());
			}
			set
			{
				if (isPlayer)
					Profile.Instance.skill = value;
			}
		}

		// Player or AI driver's skill points
		public int SkillPoints
		{
			get
			{
				return Profile.Instance.skillpoints;
			}
			set
			{
				Profile.Instance.skillpoints = value;
			}
		}

		// Player or AI driver's race points
		public int RacePoints
		{
			get
			{
				return Profile.Instance.racepoints;
			}
			set
			{
				// Negative values are clamped to 0, and SkillPoints moves by the same delta. For
				// example, with racepoints 5, setting -4 gives val 0 and SkillPoints changes by
				// -5. The car's points change only when val is above 0, so a drop to 0 leaves the
				// car untouched. The Profile value is written last because both deltas are
				// computed from the old value.
				var val = (value<0) ? 0 : value;
				SkillPoints += val - Profile.Instance.racepoints;
				if (car!=null && val>0)
				{
					car.RacePoints += val - Profile.Instance.racepoints;
				}
				Profile.Instance.racepoints = val;
			}
		}

		// Player or AI driver's mechanic points
		public int MechanicPoints
		{
			get
			{
				return Profile.Instance.mechanicpoints;
			}
			set
			{
				// Same clamp and delta rule as RacePoints, without the car update.
				var val = (value<0) ? 0 : value;
				SkillPoints += val - Profile.Instance.mechanicpoints;
				Profile.Instance.mechanicpoints = val;
			}
		}

		// Player or AI driver's dealer points
		public int DealerPoints
		{
			get
			{
				return Profile.Instance.dealerpoints;
			}
			set
			{
				var val = (value<0) ? 0 : value;
				SkillPoints += val - Profile.Instance.dealerpoints;
				Profile.Instance.dealerpoints = val;
			}
		}

		// Player or AI driver's inventory items list
		public string Items
		{
			get
			{
				return (isPlayer) ? Profile.Instance.items : string.Empty;
			}
			set
			{
				if (isPlayer)
				{
					Profile.Instance.items = value;
				}
			}
		}

		// Player or AI driver's cash
		public float Balance
		{
			get
			{
				return Profile.balance;
			}
			set
			{
				// The sound depends on the direction of the change, and an unchanged value plays
				// nothing. SetBalance sets the balance without any sound.
				if (value>Profile.balance)
				{
					AudioManager.Instance.PlaySound("sfx.ui.income");
				}
				else if (value<Profile.balance)
				{
					AudioManager.Instance.PlaySound("sfx.ui.pay");
				}
				
				Profile.balance = value;
				
				// Fires the balance event on every assignment, including one that leaves the value
				// unchanged.
				GM.Instance.Event(GameEventType.GAME, "Balance", Profile.balance.ToString(), 0f);
			}
		}

		// Player or AI avatar visiblity
		public bool VisibleAvatar
		{
			get
			{
				return avatarObject != null && avatarObject.activeSelf;
			}
			set
			{
				// For the player, a missing avatar is created first, which also creates the cargo.
				// For an AI without an avatar, the call does nothing.
				if (avatarObject==null && isPlayer)
				{
					InitPlayerAvatar();
				}
				if (avatarObject!=null)
				{
					avatarObject.SetActive(value);
				}
			}
		}

		// Player or AI avatar
		public JALVIVIK.Avatar.LocoAvatar Avatar
		{
			get
			{
				// Only the player's avatar is created on demand; an AI's avatar exists only after
				// AddAvatar.
				if (avatar==null && isPlayer)
				{
					InitPlayerAvatar();
				}				
				return avatar;
			}
		}
		
		// Avatar's collider
		public GameObject AvatarCollider
		{
			get
			{
				return avatarCollider;
			}
		}

		// True if the player or AI driver is busy
		public bool Busy
		{
			get
			{
				// Setting Busy to false does not clear job, so the driver stays busy while a job
				// is assigned.
				return busy || job != null;
			}
			set
			{
				busy = value;
			}
		}

		// Player's current car or AI driver's configured car
		public string DefaultCar
		{
			get
			{
				if (isPlayer)
				{
					// Assumes the player has an active car; car is dereferenced without a check.
					return car.name;
				}
				return configCar;
			}
		}

		// Number of owned cars
		public int NumberOfCars
		{
			get
			{
				return CarList ==null?0:CarList.Count;
			}
		}

		// List of owned cars
		public List<string> CarList
		{
			get
			{
				return Profile.Instance.CarList;
			}
		}

		// Player or AI driver's automatic gear shifter
		public bool AutoShifter
		{
			get
			{
				return Profile.Instance.autoShifter;
			}
			set
			{
				Profile.Instance.autoShifter = value;
			}
		}

		// Position on track in terms of position and number of checkpoints
		public int dnfPosition
		{
			get
			{
				// Shifting left by 22 multiplies checkpointCount by 4194304, so one more
				// checkpoint outranks any rounded track progress below that value. For example, 3
				// checkpoints and positionOnTrack 12.34 give 12582912 + 1234 = 12584146. The
				// ordering holds while checkpointCount stays below 512.
				return (checkpointCount << 22) + (int)Mathf.Round(positionOnTrack * 100f);
			}
		}

		// AI driver's starting position in the grid
		public int StartPosition
		{
			get
			{
				return this.startPosition;
			}
			set
			{
				this.startPosition = value;
				// Clears the finishing position; ResetResult later copies startPosition into it.
				this.result.position = 0;
			}
		}

		// Current lap time
		public float Laptime
		{
			get
			{
				return GM.Instance.Time - this.laptimeStart;
			}
		}

		// Driver's current AI mode
		public AIMode AI
		{
			get
			{
				// Without a car, the getter reports None and the setter is ignored.
				if (car != null)
				{
					return car.AiMode;
				}
				return AIMode.None;
			}
			set
			{
				if (car != null)
				{
					car.AiMode = value;
				}
			}
		}

		// IsOvertaking flag
		public bool IsOvertaking
		{
			get
			{
				return ai!=null ? ai.IsOvertaking : false;
			}
		}		

		~Driver()
		{
		}

		// Initialize player's Avatar
		void InitPlayerAvatar()
		{
			// The avatar is attached under the scene object named "Humans"; if that object is
			// missing, no avatar is made. CreateCargo runs afterward and returns early when the
			// avatar is still null.
			if (avatar == null)
			{
				GameObject humans = GameObject.Find("Humans");
				if (humans!=null)
				{
					AddAvatar(humans.transform, true);
				}
			}
			if (isPlayer)
			{
				CreateCargo();
			}
		}

		// Return player or AI skill enum type based of the given string (xml)
		public static Driver.Skills GetSkill(string skillName)
		{
			// Matching is exact and case-sensitive, so "pro", null or any other string gives NONE.
			Driver.Skills result;
			if (skillName != null)
			{
				if (skillName == "REVHEAD")
				{
					result = Driver.Skills.REVHEAD;
					return result;
				}
				if (skillName == "PRO")
				{
					result = Driver.Skills.PRO;
					return result;
				}
				if (skillName == "AMATEUR")
				{
					result = Driver.Skills.AMATEUR;
					return result;
				}
				if (skillName == "NOVICE")
				{
					result = Driver.Skills.NOVICE;
					return result;
				}
			}
			result = Driver.Skills.NONE;
			return result;
		}

		// Load player or AI avatar from resources
		public JALVIVIK.Avatar.LocoAvatar AddAvatar(Transform parent, bool isPlayer = false)
		{
			// An existing avatar is returned as is and never reloaded; call RemoveAvatar first to
			// replace it.
			if (this.avatar != null)
			{
				return this.avatar;
			}
			if (parent == null)
			{
				return null;
			}
			this.avatarTransform = null;
			// The player prefab path is "Avatar/Player/Player" followed by the profile gender; an
			// AI's is "Avatar/Racers/<id>".
			string path = "Avatar/";
			if (isPlayer)
			{
				string gender = Profile.gender.ToString();
				path = path + "Player/Player" + gender;
			}
			else
			{
				path = path + "Racers/" + this.id;
			}
			try
			{
				if (this.avatarObject != null)
				{
					// Removes an object left over from an earlier attempt that never produced an
					// avatar component.
					UnityEngine.Object.Destroy(this.avatarObject);
					this.avatarObject = null;
				}
				GameObject prefab = (GameObject)UnityEngine.Resources.Load(path);
				// Any exception in this block is swallowed by the catch below, and the method then
				// returns whatever avatar is set, usually null.
				this.avatarObject = (GameObject)UnityEngine.Object.Instantiate(prefab);
				if (this.avatarObject == null)
				{
					return null;
				}
				this.avatarObject.transform.SetParent(parent, false);
				this.avatar = this.avatarObject.GetComponentInChildren<JALVIVIK.Avatar.LocoAvatar>();
				// Uses Unity's object truth test, so a destroyed component also counts as missing.
				if (!this.avatar)
				{
					UnityEngine.Object.Destroy(this.avatarObject);
					this.avatarObject = null;
					return null;
				}
				this.avatar.name = this.Name; // Remove (Clone)
				Rigidbody rigidbody = this.avatarObject.GetComponentInChildren<Rigidbody>();
				// With no Rigidbody, avatarTransform stays null, so SetPosition will not move the
				// avatar.
				if (rigidbody == null)
				{
					return this.avatar;
				}
				this.avatarTransform = rigidbody.transform;
				this.avatarCollider = rigidbody.gameObject;
			}
			catch (Exception)
			{
			}
			return this.avatar;
		}

		// Init player's cargo
		private void CreateCargo()
		{
			// Both parts are parented under the avatar's transform, so nothing happens until the
			// player avatar exists.
			if (!isPlayer || avatar==null)
			{
				return;
			}

			// load player's cargo
			if (Profile.Instance.playerCargoSerial>0)
			{
				VComp part = VFactory.Instance.Load(Profile.Instance.playerCargoSerial, null);
				if (part!=null && part.Id==VComponent.Cargo)
				{
					playerCargo = (Cargo)part;
				}
			}

			// new cargo
			if (playerCargo==null)
			{
				playerCargo = (Cargo)VFactory.Instance.CreatePart("Cargo", "Cargo", "None");
			}

			// load player's perol can
			if (Profile.Instance.playerPetrolCanSerial>0)
			{
				VComp part = VFactory.Instance.Load(Profile.Instance.playerPetrolCanSerial, null);
				if (part!=null && part.Id==VComponent.Fuel)
				{
					petrolCan = (Fuel)part;
				}
			}

			if (playerCargo!=null)
			{
				playerCargo.transform.SetParent(avatar.transform);
				// Saving and recording the serial makes the next CreateCargo load this same part
				// instead of making another.
				VFactory.Instance.Save(playerCargo, false);
				Profile.Instance.playerCargoSerial = playerCargo.serial;
			}
			
			if (petrolCan==null)
			{
				petrolCan = (Fuel)VFactory.Instance.CreatePart("Fuel", "PetrolCan_5L", "None");
			}
			if (petrolCan!=null)
			{
				petrolCan.transform.SetParent(avatar.transform);
				VFactory.Instance.Save(petrolCan, false);
				Profile.Instance.playerPetrolCanSerial = petrolCan.serial;
			}
		}

		/// <summary>
		/// Persists both carried parts, whichever exist.
		/// </summary>
		public void SaveCargo()
		{
			if (playerCargo!=null)
			{
				VFactory.Instance.Save(playerCargo);
			}
			if (petrolCan!=null)
			{
				VFactory.Instance.Save(petrolCan);
			}
		}

		// Sets player or AI Active Car
		public CarLogic SetActiveCar(string carName = null, bool removeOld = false, Vector3 position = default(Vector3), Quaternion rotation = default(Quaternion), bool applyRideHeight = true)
		{
			string aiCarName = string.Empty;
			// With no name given, the player uses Profile.ActiveCar (returning null if it is
			// empty). An AI uses "<Name>.<configCar>" as the instance name and configCar as the
			// model passed to GM. An explicit carName leaves aiCarName empty.
			if (string.IsNullOrEmpty(carName))
			{
				if (isPlayer)
				{
					if (Profile.Instance.ActiveCar == null || Profile.Instance.ActiveCar.Length==0)
					{
						return null;
					}
					carName = Profile.Instance.ActiveCar;
					aiCarName = carName;
				}
				else
				{
					carName = this.Name + "." + configCar;
					aiCarName = configCar;
				}
			}

			if (removeOld)
			{
				// A default position or rotation means "keep the current car's pose", so a real
				// car is needed here; passing the exact origin is treated the same as passing
				// nothing.
				if (position==default(Vector3))
				{
					position = this.car.transform.position;
				}
				if (rotation==default(Quaternion))
				{
					rotation = this.car.transform.rotation;
				}
				DeleteCar();
				// DeleteCar removed the name from the player's profile, and AddCar registers it
				// again.
				if (isPlayer)
				{
					AddCar(carName, position, rotation, applyRideHeight);
				}
			}
			else if (this.car!=null && this.car.Name!=carName && carName!=Profile.Instance.ActiveCar)
			{
				RemoveCar();
			}
            // Create new car or load based on carName
            this.car = GM.Instance.GetCar(carName, aiCarName, position, rotation);
			// this.car has already been overwritten, so a failed load leaves the driver without a
			// car.
			if (this.car==null)
			{
				return null;
			}

			// Set car's SFX volume
			this.car.SetSFXVolume(AudioManager.Instance.SFXVolume);
			
			// Add car's driver
			this.car.Driver = this;
			// The car starts stopped, whatever AI mode it had, until something sets another mode.
			this.car.AiMode = AIMode.Stop;

			// Clear old waypoints
			if (waypointList!=null)
			{
				waypointList.Clear();
			}

			// Set last selected car to active car.
			if (isPlayer && !CarList.Contains(this.car.name))
			{
				Profile.Instance.ActiveCar = this.car.name;
				Profile.Instance.AddCar(this.car.name);
			}

			// Enable active car
			this.car.UseOutline = false;
			this.car.gameObject.SetActive(true);
			return this.car;
		}

		// Check if player or AI has car based on car's name
		public bool HasCar(string carName)
		{
			// For the player, ownership is decided only by the car list, not by the car currently
			// driven.
			if (isPlayer && carName!=null && CarList!=null)
				return CarList.Contains(carName);
			if (car!=null && car.name==carName)
				return true;
			return false;
		}

		// Add car based on car's name and sets it as active car
		public bool AddCar(string name, Vector3 position = default(Vector3), Quaternion rotation = default(Quaternion), bool applyRideHeight = true)
		{
			// For the player this only registers ownership, returning false if the car is already
			// listed, and spawns nothing. For an AI it spawns the car through SetActiveCar,
			// replacing the current one.
			if (isPlayer)
			{
				if (!CarList.Contains(name))
				{
					return Profile.Instance.AddCar(name);
				}
			}
			else if (SetActiveCar(name, true, position, rotation, applyRideHeight)!=null)
			{
				return true;
			}
			return false;
		}

		// Return player's or AI's car
		public CarLogic GetCar(string name)
		{
			if (this.car != null && this.car.name == name)
			{
				return this.car;
			}
			// An owned car that is not active is fetched from GM with no AI model and a default
			// pose.
			if (this.isPlayer && this.CarList.Contains(name))
			{
				return GM.Instance.GetCar(name, string.Empty, default(Vector3), default(Quaternion));
			}
			return null;
		}

		// Remove all cars and driver's Avatar
		public void RemoveAll()
		{
			this.RemoveCar();
			this.RemoveAvatar();
		}

		// Remove driver's Avatar
		public void RemoveAvatar()
		{
			if (avatarObject!=null)
			{
				UnityEngine.Object.Destroy(avatarObject);
				avatarObject = null;
				avatar = null;
				avatarTransform = null;
			}
		}

		// Remove player's or AI's car
		public void RemoveCar(string carName = "")
		{
			// Unloads a car from the scene but keeps it in the profile, unlike DeleteCar. An empty
			// name means the active car.
			if (this.car == null)
			{
				return;
			}
			if (carName.Length == 0)
			{
				carName = this.car.name;
			}
			GM.Instance.RemoveCar(carName, isPlayer);
			if (this.car.name == carName)
			{
				this.car = null;
			}
		}

		// Delete cars
		public void DeleteCars()
		{
			// Works on a copy because DeleteCar removes names from Profile.CarList while the loop
			// runs.
			List<string> carNames = new List<string>(Profile.Instance.CarList);
			foreach (string carName in carNames)
			{
				this.DeleteCar(carName);
			}
		}

		// Delete player's or AI's car
		public void DeleteCar(string carName = "")
		{
			if (car == null && carName.Length==0)
			{
				return;
			}
			string nameToDelete = (carName.Length > 0) ? carName : car.name;
			// Only the player's ownership and parking are cleared; the scene removal below runs
			// for both kinds of driver.
			if (isPlayer)
			{
				Profile.Instance.DeleteCar(nameToDelete);
				ParkingManager.Instance.RemoveCar(nameToDelete);
			}
			GM.Instance.RemoveCar(nameToDelete, false);
			if (car!=null && nameToDelete == car.name)
			{
				car = null;
			}
		}

		// Remove cars
		public void RemoveCars()
		{
			if (isPlayer)
			{
				// RemoveCar returns at once when there is no active car, so this loop unloads
				// nothing in that case.
				foreach (string carName in CarList)
				{
					this.RemoveCar(carName);
				}
			}
			else if (this.car != null)
			{
				this.RemoveCar();
			}
		}

		// Check is last result new record for player
		public bool IsNewRecord(RaceResult newResult = null)
		{
			if (newResult==null)
			{
				newResult = result;
			}
			RaceResult bestResult = GetRaceResult(newResult.Key);
			// A stored position of 0 loses to any placed result; a lower non-zero position wins;
			// an equal position wins on lower time. For example, best 2nd in 60 s versus new 2nd
			// in 58 s is a record, while a new 0 is a record only against a missing or 0 entry
			// with a higher time.
			if (bestResult == null || (bestResult.position == 0 && newResult.position > 0) || (bestResult.position > newResult.position && newResult.position != 0) || (bestResult.time > newResult.time && bestResult.position == newResult.position))
			{
				return true;
			}
			return false;
		}

		// Add race result to player's profile
		public void AddRaceResult(RaceResult newResult)
		{
			if (!isPlayer || !IsNewRecord(newResult) || !newResult.finished)
			{
				return;
			}
			// Stores a copy, so later changes to the driver's live result do not alter the record.
			RaceResult raceResult = new RaceResult(newResult);
			string key = raceResult.Key;
			if (Profile.Instance.bestResults.ContainsKey(key))
			{
				Profile.Instance.bestResults[key] = raceResult;
				// Improving an existing record does not repeat the unlock message; only the first
				// record for a key can show it.
				return;
			}
			Profile.Instance.bestResults.Add(key, raceResult);
			// These track and race pairs, and every street race, are recorded without an unlock
			// message.
			if (newResult.trackID == "Redland" && newResult.race == "TimeLap" || (newResult.trackID == "BoodjaLake400" && newResult.race == "TimeLap_Drag") || (newResult.trackID == "BoodjaLake800" && newResult.race == "TimeLap_Drag") || (newResult.trackID == "BoodjaLake1600" && newResult.race == "TimeLap_Drag") || (newResult.trackID == "BulletRun" && newResult.race == "HitTheSpeed") || newResult.mode==Race.Mode.STREETRACE)
			{
				return;
			}
			string trackNameId = string.Format("race.{0}.name", newResult.trackID);
			string raceNameId = string.Format("events.{0}_{1}.title", newResult.trackID, newResult.race);
			// The message is sent only when both localized names exist, and it passes the two keys
			// joined by a comma.
			if (I18n.Instance.ContainsKey(trackNameId) && I18n.Instance.ContainsKey(raceNameId))
			{
				GM.Instance.UnlockMessage(trackNameId + "," + raceNameId);
			}
		}

		// Get race result based on result key
		public RaceResult GetRaceResult(string key)
		{
			if (Profile.Instance.bestResults.ContainsKey(key))
			{
				return Profile.Instance.bestResults[key];
			}
			return null;
		}

		// Get all race results or filter by track's Id
		public RaceResult[] GetRaceResults(string trackID = "")
		{
			List<RaceResult> results = new List<RaceResult>();
			foreach (KeyValuePair<string, RaceResult> entry in Profile.Instance.bestResults)
			{
				RaceResult value = entry.Value;
				// An empty trackID returns every stored result.
				if (trackID.Length == 0 || value.trackID == trackID)
				{
					results.Add(value);
				}
			}
			return results.ToArray();
		}

		// Apply player's last result. In bets add car, won or lose money
        public void ApplyLastResult(bool stoprace = false)
        {
            if (!this.isPlayer)
            {
                return;
            }
            // DNF player
            if (!result.finished)
            {
                // An unfinished challenge with no bet costs 3 race points and the current car,
                // unless the player stopped the race.
                if (!stoprace && result.mode == Race.Mode.CHALLENGE && result.bet == 0f)
                {
                    RacePoints -= 3;
                    DeleteCar();
                }
                return;
            }
            string mode = result.race;
            string trackId = result.trackID;
            switch (result.mode)
            {
                case Race.Mode.STREETRACE:
                    // In street races, money moves only when a bet was made. Points still change
                    // by one either way, and the RacePoints setter keeps the total at 0 or above.
                    if (result.bet!=0f)        
                    {
                        Balance += result.money;
                    }
                    if (result.position==1)
                    {
                        AddBeatenUpRacer(result.otherDriver);
                        RacePoints++;
                    }
                    else
                    {
                        RemoveBeatenUpRacer(result.otherDriver);
                        RacePoints--;
                    }
                    break;                    
                case Race.Mode.CHALLENGE:
                    if (result.bet != 0f)
                    {
                        Balance += result.money;
                    }
                    if (result.position == 1)
                    {
                        AddBeatenUpRacer(result.otherDriver);
                        RacePoints += RaceManager.Instance.GetRacePoint(trackId, mode, 1);
                        // A no-bet challenge is played for cars: a win adds the opponent's car to
                        // the profile, the prize list and a parking place; a loss deletes the
                        // player's current car.
                        if (result.bet == 0f)
                        {
                            AddCar(result.otherCar, default(Vector3), default(Quaternion), true);
                            Profile.Instance.prizeCars.Add(result.otherCar);
                            ParkingManager.Instance.MoveCarToNextFreeParkingPlace(result.otherCar, true);
                        }
                    }
                    else
                    {
                        RemoveBeatenUpRacer(result.otherDriver);
                        RacePoints -= RaceManager.Instance.GetRacePoint(trackId, mode, 1);
                        if (result.bet == 0f)
                        {
                            DeleteCar();
                        }
                    }
                    break;

                case Race.Mode.TIME:
                case Race.Mode.RACE:
                    Balance += result.money;
                    // Points come from RaceManager according to the finishing position.
                    RacePoints += RaceManager.Instance.GetRacePoint(trackId, mode, result.position);
                    break;

                case Race.Mode.SPEED:
                    Balance += result.money;
                    // Against an opponent, only a win earns points; without one, points follow the
                    // position. Money is applied in both cases.
                    if (!string.IsNullOrEmpty(result.otherDriver))
                    {
                        if (result.position == 1)
                        {
                            AddBeatenUpRacer(result.otherDriver);
                            RacePoints += RaceManager.Instance.GetRacePoint(trackId, mode, 1);
                        }
                    }
                    else
                    {
                        RacePoints += RaceManager.Instance.GetRacePoint(trackId, mode, result.position);
                    }
                    break;
            }
            // Add medals
            if (result.position == 1)
            {
                Profile.gold++;
            }
            else if (result.mode==Race.Mode.TIME || result.mode==Race.Mode.RACE || result.mode==Race.Mode.SPEED)
            {
                if (result.position == 2)
                {
                    Profile.silver++;
                }
                else if (result.position == 3)
                {
                    Profile.bronze++;
                }
            }

            AddRaceResult(result);
        }

		// Resets last result 
		public void ResetResult()
		{
			// Keeps the race and mode, and puts the position back to the grid slot.
			result.Reset(result.race, result.mode);
			result.position = startPosition;
		}

		// Set race waypoints for player or AI
		public void SetWaypoints(GameObject wpList)
		{
			waypointList.Clear();
			if (wpList != null)
			{
				// Only the direct children are taken, in hierarchy order; a null object leaves the
				// list empty.
				foreach (Transform item in wpList.transform)
				{
					waypointList.Add(item);
				}
			}
			activeWaypoint = 0;
		}

		// Set player or AI position and rotation
		public void SetPosition(Vector3 position, Quaternion rotation, float minRideHeight = 0f)
		{
			// Unity's object truth test: a destroyed car counts as absent.
			if (car)
			{
				this.car.SetPosition(position, rotation, minRideHeight);
			}
			if (avatarTransform)
			{
				// Clears the local offsets first so the world pose below is exact.
				this.avatarTransform.localRotation = Quaternion.identity;
				this.avatarTransform.localPosition = Vector3.zero;
                this.avatarTransform.rotation = rotation;
                this.avatarTransform.position = position;
				if (car)
				{
					
					// Places the avatar beside the car. x lies between -2 and 2; when |x| < 1.5
					// the avatar is pushed 2.5 to 3 forward, otherwise 0 to 3. For example, x =
					// 0.4 gives 2.5 to 3 forward, and x = 1.8 gives 0 to 3. Translate moves along
					// the avatar's own axes.
					float x = UnityEngine.Random.Range(-2f, 2f);
					float forward = 0f;
					if (1.5f > x && x > -1.5f)
					{
						forward = 2.5f;
					}
					forward = UnityEngine.Random.Range(forward, 3f);
					this.avatarTransform.Translate(x, 0f, forward);
				}
			}
		}

		// Set player's balance
		public void SetBalance(float balance)
		{
			// Same as the Balance setter but without the income or pay sound.
			Profile.balance = balance;
			GM.Instance.Event(GameEventType.GAME, "Balance", Profile.balance.ToString(), 0f);
		}

		// Return car's inventory items list based by the given component type
		public VComp[] GetFromInventory(string compId)
		{
			List<VComp> parts = new List<VComp>();
			// Items is a comma-separated list of serials, and entries that do not parse are
			// skipped. For example, "12,abc,40" looks up 12 and 40. An AI's empty Items yields an
			// empty array.
			string[] serials = Items.Split(new char[]
			{
				','
			});
			for (int i = 0; i < serials.Length; i++)
			{
				int serial = 0;
				if (int.TryParse(serials[i], out serial))
				{
					VComp part = VFactory.Instance.GetPart(serial);
					if (part != null)
					{
						// The part's Id is compared by its name as text against compId.
						if (part.Id.ToString() == compId)
						{
							parts.Add(part);
						}
					}
				}
			}
			return parts.ToArray();
		}

		// Add a racer to player's friend list
		public void AddFriend(string racer)
		{
			if (racer != null && racer.Length > 0 && this.isPlayer && !this.IsFriend(racer))
			{
				Profile.Instance.friends.Add(racer);
			}
		}

		// Check is a racer in player's friend list
		public bool IsFriend(string racer)
		{
			return racer != null && racer.Length > 0 && this.isPlayer && Profile.Instance.friends.Contains(racer);
		}

		// Add a racer in player's beaten up racers list
		public void AddBeatenUpRacer(string racer)
		{
			if (racer != null && racer.Length > 0 && this.isPlayer && !this.IsBeatenUp(racer))
			{
				Profile.Instance.beatenUpRacers.Add(racer);
			}
		}

		// Remove a racer in player's beaten up racers list
		public void RemoveBeatenUpRacer(string racer)
		{
			// A loss removes the racer from the list only while the player's skill is REVHEAD; at
			// lower skills, beaten racers stay listed.
			if (racer != null && racer.Length > 0 && this.isPlayer && this.IsBeatenUp(racer) && Profile.Instance.skill == Driver.Skills.REVHEAD)
			{
				Profile.Instance.beatenUpRacers.Remove(racer);
			}
		}

		// Check is a racer in player's beaten up racers list
		public bool IsBeatenUp(string racer)
		{
			return racer != null && racer.Length > 0 && this.isPlayer && Profile.Instance.beatenUpRacers.Contains(racer);
		}

		// Set player's avatar position and rotation
		public void SetAvatarPosition(Vector3 position, Quaternion rotation)
		{
			if (this.avatar == null && this.isPlayer)
			{
				this.InitPlayerAvatar();
			}
			if (this.avatar != null && this.avatar.character != null)
			{
				// Moves the avatar's character rather than avatarTransform. The velocities are
				// cleared so the body does not carry its old motion after the move.
				this.avatar.character.transform.SetPositionAndRotation(position, rotation);
				Rigidbody body = this.avatar.character.GetComponent<Rigidbody>();
				if (body != null)
				{
					body.velocity = Vector3.zero;
					body.angularVelocity = Vector3.zero;
				}
			}
		}
	}
}
