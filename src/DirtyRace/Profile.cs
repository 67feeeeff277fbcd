/*
 * Keeps one player profile in memory and moves it between the save store and the running game.
 * LoadProfile resets every field, reads the stored ".version" number and calls the matching
 * LoadVersionN reader. Older profiles then go through Updater, which runs each UpdateVersionN step
 * in order up to 7 and re-saves the profile as version 8. Apply pushes the loaded values into
 * input, display, audio, the player's car and the race manager, so it must run after a load. Every
 * per-profile key starts with "p<index>.", while "build.version", "language" and "selectedIndex"
 * are shared by all profiles. Many settings are static fields, so only one profile is live at a
 * time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Rewired;
using JALVIVIK;
using JALVIVIK.Vehicle;
using JALVIVIK.DirtyRace;

namespace JALVIVIK.DirtyRace
{
	/// <summary>
	/// Player profile:
	/// settings and save
	/// </summary>
	public sealed class Profile
	{
		#region static
		/// <summary>
		/// Built when the type is first used. The constructor creates the SaveManager and
		/// initialises VFactory with it, so the first access to Profile also sets up the part
		/// factory.
		/// </summary>
		static readonly Profile instance = new Profile();
		
		/// <summary>
		/// ResetToDefaults sets this to "Cockpit", so the "Hood" initialiser only holds until the
		/// first reset or load.
		/// </summary>
		public static string driveCamera = "Hood";
		/// <summary>
		/// Saved under ".lastMode" and read back by the loaders for version 4 and above. Older
		/// profiles keep the empty value set by the reset.
		/// </summary>
		public static string lastMode = string.Empty;

		/// <summary>
		/// The four volume fields are written into AudioManager only by Apply. ResetToDefaults sets
		/// AudioManager directly and leaves these fields at their current values.
		/// </summary>
		public static float volume = 1f;
		public static float sfxVolume = 1f;
		public static float menuMusicVolume = 1f;
		public static float raceMusicVolume = 1f;

		/// <summary>
		/// Static even though it is saved per profile, so it holds the values of the last profile
		/// that was loaded or reset.
		/// </summary>
		public static Gender gender = Gender.Male;

		/// <summary>
		/// Medal counts. ResetToDefaults sets all three to zero in one chained assignment.
		/// </summary>
		public static int gold = 0;
		public static int silver = 0;
		public static int bronze = 0;

		public static float normalOilPrice = 6f;
		public static float sportOilPrice = 15f;
		public static float racingOilPrice = 25f;

		/// <summary>
		/// Loaded from version 3 onward. Version 1 and 2 profiles keep the 0 set by the reset, and
		/// Save writes it under ".time".
		/// </summary>
		public static float time = 0f;
		#endregion

		#region constructors, initialization and etc
		/// <summary>
		/// Static display settings. They are filled by ResetToDefaults, by the loaders or by
		/// UpdateVersion2, and are applied to the engine by Apply.
		/// </summary>
		public class VisualQualitySettings
		{
			public static int currentQualityLevel;
			public static int currentAntialiasLevel = 0;
			public static int vSyncToggle;
			public static int fullscreenToggle;
			public static float drawDistance;
			/// <summary>
			/// A width or height of 0 means no resolution is stored, and Apply then leaves the
			/// current screen size alone.
			/// </summary>
			public static int currentScreenWidth;
			public static int currentScreenHeight;

			/// <summary>
			/// Sets fullscreen, the stored resolution, vsync and the quality level in that order,
			/// then refreshes the camera post-processing so it matches the new quality level.
			/// </summary>
			public static void Apply()
			{
				Screen.fullScreen = fullscreenToggle > 0;

				// A zero width or height skips the resolution change entirely. The display mode
				// then stays as it is apart from the fullscreen flag.
				if (currentScreenWidth != 0 && currentScreenHeight != 0)
				{
					Resolution[] resolutions = Screen.resolutions;
					// Only a resolution that the display reports and that IsResolutionSupported
					// accepts is set. For example, a stored 800x600 matches nothing and changes
					// nothing. A size listed more than once, such as at several refresh rates,
					// calls SetResolution once per match.
					foreach (Resolution resolution in resolutions)
					{
						if (Profile.IsResolutionSupported(resolution))
						{
							if (currentScreenWidth == resolution.width && currentScreenHeight == resolution.height)
							{
								Screen.SetResolution(resolution.width, resolution.height, fullscreenToggle > 0);
							}
						}
					}
				}

				// Copied straight into Unity's vSyncCount, so 0 turns vsync off and 1 syncs every
				// vertical blank.
				QualitySettings.vSyncCount = vSyncToggle;
				// The second argument asks Unity to apply the expensive changes, such as
				// anti-aliasing, immediately.
				QualitySettings.SetQualityLevel(currentQualityLevel, true);
				CameraManager.Instance.UpdatePostProcessingStack();

				// Fullscreen is set again after SetResolution, which has taken its own fullscreen
				// argument in the meantime.
				Screen.fullScreen = fullscreenToggle > 0;
			}
		}

		/// <summary>
		/// Steering curve values for keyboard and joystick. Only the keyboard pair is copied into
		/// the global Steering values on reset and load. The joystick pair is only stored and saved
		/// here.
		/// </summary>
		static float keyboardSensitivity = 1.4f;
		static float keyboardGamma = 0.5f;
		static float joystickSensitivity = 1.4f;
		static float joystickGamma = 0.5f;

		/// <summary>
		/// Backing field for UseHShift. Set it through the property so that VFactory.useAutoClutch
		/// stays in step with it.
		/// </summary>
		static bool useHShift = false;

		/// <summary>
		/// The player's money. ResetToDefaults starts a new profile with 5000.
		/// </summary>
		public static float balance;
		/// <summary>
		/// Kept locally, unlike the other input values that live in the Rewired input behaviour, so
		/// its getter works even before player input exists.
		/// </summary>
		private static float joystickDeadzone;
		/// <summary>
		/// Null until ResetToDefaults or a loader assigns a list. AddCar and DeleteCar read it
		/// without a null check, so they need a reset or load first.
		/// </summary>
		List<string> carList;

		/// <summary>
		/// Private, so the static instance is the only Profile. With debugMode false both load and
		/// save are enabled. Setting UseHShift to false also switches VFactory's auto clutch on.
		/// </summary>
		private Profile() 
		{ 
			saveManager = new Vehicle.SaveManager();
			debugMode = false;
			saveManager.disableLoad = debugMode;
			saveManager.disableSave = debugMode;

			VFactory.Instance.Init(saveManager);

			items = string.Empty;
			UseHShift = false;
		}
		#endregion

		#region save stuff
		/// <summary>
		/// When true, ResetToDefaults keeps load and save disabled, EnableSave is ignored and Apply
		/// skips the race unlocks.
		/// </summary>
		bool debugMode;
		public Vehicle.SaveManager saveManager;
		/// <summary>
		/// Result keys read from ".results" by the loaders. UpdateVersion4 uses them to find text
		/// records and versions 5 to 8 use them to rebuild bestResults. ResetToDefaults sets it to
		/// null, so an empty ".results" leaves it null.
		/// </summary>
		string[] raceList;

		public int showedRevision;
		string activeCar;
		int garageCounter;
		public string items;
		int cameraIndex;
		public int skillpoints;
		public int racepoints;
		public int dealerpoints;
		public int mechanicpoints;
		public bool autoShifter;
		public float petrolInCan;
		/// <summary>
		/// Serials of the player's cargo part and petrol can. UpdateVersion3 uses playerCargoSerial
		/// to find the cargo record to migrate.
		/// </summary>
		public int playerCargoSerial;
		public int playerPetrolCanSerial;
		int profileIndex = 1;
		/// <summary>
		/// Written to ".version" by Save. LoadProfile reads that number, and only the value 8 skips
		/// migration. Raising it needs a new loader case and a new update step.
		/// </summary>
		int saveVersion = 8;
		/// <summary>
		/// IsProfileExists tests whether ".name" is non-empty, so a profile saved with an empty
		/// name counts as missing.
		/// </summary>
		string name = string.Empty;
		public Driver.Skills skill = Driver.Skills.NOVICE;
		public float canVolume = 20f;
		public List<string> friends = new List<string>();
		public List<string> prizeCars = new List<string>();
		public List<string> beatenUpRacers = new List<string>();
		public List<string> places = new List<string>();
		/// <summary>
		/// Keyed by RaceResult.Key. Dictionary.Add throws on a second result with the same key, and
		/// every loader and converter here uses Add.
		/// </summary>
		public Dictionary<string, RaceResult> bestResults = new Dictionary<string, RaceResult>();
		/// <summary>
		/// NONE means the language has not been read yet, and the currentLang getter then loads it
		/// from the store.
		/// </summary>
		public Language m_currentLang = Language.NONE;
		#endregion

		#region properties
		public static Profile Instance 
		{
			get { return instance; }
		}

		/// <summary>
		/// Reads the global "build.version" key. A missing value leaves the store alone, and a
		/// value starting with "0.9" wipes the whole store through DeleteAll. For example, "0.9.4"
		/// is wiped and "1.0" is kept. It returns true on every path.
		/// </summary>
		public bool CheckBuildVersion()
		{
			string version = this.saveManager.GetString("build.version", string.Empty);
			
			if (version.Length == 0)
			{
				return true;
			}

			if (version.StartsWith("0.9"))
			{
				DeleteAll();
			}

			return true;
		}

		public bool DebugMode
		{
			get 
			{
				return debugMode;
			}
			set 
			{
				debugMode = false;
			}
		}

		/// <summary>
		/// Write-only. It switches load and save together, and only when debug mode is off and a
		/// SaveManager exists. In debug mode both stay disabled.
		/// </summary>
		public bool EnableSave
		{
			set
			{
				if (!debugMode && saveManager != null)
				{
					saveManager.disableLoad = !value;
					saveManager.disableSave = !value;
				}
			}
		}

		/// <summary>
		/// The profile held in memory. savedIndex instead reads the "selectedIndex" key that Save
		/// writes, which falls back to 1 when missing.
		/// </summary>
		public int Index
		{
			get { return profileIndex; }
			set { profileIndex = value; }
		}

		public int savedIndex
		{
			get { return this.saveManager.GetInt("selectedIndex", 1); }
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		/// <summary>
		/// Reads and writes Rewired input behaviour 0 of the player controller maps. While player
		/// input, its controllers or its maps are missing, the getter returns 1 and the setter does
		/// nothing. Setting it also sets digital axis gravity to 1.25 times the value, so 4 gives a
		/// gravity of 5. Set DigitalAxisGravity afterwards to choose another gravity.
		/// </summary>
		public static float DigitalAxisSensitivity
		{
			get
			{
				if (PlayerController.playerInput != null &&
					PlayerController.playerInput.controllers != null &&
					PlayerController.playerInput.controllers.maps != null)
				{
					InputBehavior ib = PlayerController.playerInput.controllers.maps.GetInputBehavior(0);
					return (ib != null) ? ib.digitalAxisSensitivity : 1f;
				}
				return 1f;
			}
			set
			{
				if (PlayerController.playerInput != null &&
					PlayerController.playerInput.controllers != null &&
					PlayerController.playerInput.controllers.maps != null)
				{
					InputBehavior ib = PlayerController.playerInput.controllers.maps.GetInputBehavior(0);
					if (ib != null)
					{
						ib.digitalAxisSensitivity = value;
						ib.digitalAxisGravity = value * 1.25f;
					}
				}
			}
		}

		/// <summary>
		/// Stored as the button dead zone of input behaviour 0. Like the other Rewired-backed
		/// values, the getter returns 1 when no behaviour can be reached.
		/// </summary>
		public static float KeyboardDeadzone
		{
			get
			{
				if (PlayerController.playerInput != null &&
					PlayerController.playerInput.controllers != null &&
					PlayerController.playerInput.controllers.maps != null)
				{
					InputBehavior ib = PlayerController.playerInput.controllers.maps.GetInputBehavior(0);
					return (ib != null) ? ib.buttonDeadZone : 1f;
				}
				return 1f;
			}
			set
			{
				if (PlayerController.playerInput != null &&
					PlayerController.playerInput.controllers != null &&
					PlayerController.playerInput.controllers.maps != null)
				{
					InputBehavior ib = PlayerController.playerInput.controllers.maps.GetInputBehavior(0);
					if (ib != null)
					{
						ib.buttonDeadZone = value;
					}
				}
			}
		}

		public static float JoystickDeadzone
		{
			get
			{
				return joystickDeadzone;
			}
			// The new value is stored before SetJoystickDeadzone is called, so that call runs with
			// the new value already in place.
			set
			{
				joystickDeadzone = value;
				PlayerController.SetJoystickDeadzone();
			}
		}

		/// <summary>
		/// Overwrites the gravity that the DigitalAxisSensitivity setter derives. LoadVersion2
		/// relies on this to restore the stored ".d_gravity".
		/// </summary>
		public static float DigitalAxisGravity
		{
			get
			{
				if (PlayerController.playerInput != null &&
					PlayerController.playerInput.controllers != null &&
					PlayerController.playerInput.controllers.maps != null)
				{
					InputBehavior ib = PlayerController.playerInput.controllers.maps.GetInputBehavior(0);
					return (ib != null) ? ib.digitalAxisGravity : 1f;
				}
				return 1f;
			}
			set
			{
				if (PlayerController.playerInput != null &&
					PlayerController.playerInput.controllers != null &&
					PlayerController.playerInput.controllers.maps != null)
				{
					InputBehavior ib = PlayerController.playerInput.controllers.maps.GetInputBehavior(0);
					if (ib != null)
					{
						ib.digitalAxisGravity = value;
					}
				}
			}
		}

		public static float JoystickAxisSensitivity
		{
			get
			{
				if (PlayerController.playerInput != null &&
					PlayerController.playerInput.controllers != null &&
					PlayerController.playerInput.controllers.maps != null)
				{
					InputBehavior ib = PlayerController.playerInput.controllers.maps.GetInputBehavior(0);
					return (ib != null) ? ib.joystickAxisSensitivity : 1f;
				}
				return 1f;
			}
			set
			{
				if (PlayerController.playerInput != null &&
					PlayerController.playerInput.controllers != null &&
					PlayerController.playerInput.controllers.maps != null)
				{
					InputBehavior ib = PlayerController.playerInput.controllers.maps.GetInputBehavior(0);
					if (ib != null)
					{
						ib.joystickAxisSensitivity = value;
					}
				}
			}
		}

		/// <summary>
		/// A global on Steering rather than per profile. The loaders and ResetControlsValues set it
		/// from the keyboard sensitivity.
		/// </summary>
		public static float SteeringSensitivity
		{
			get { return Steering.globalSensitivity; }
			set { Steering.globalSensitivity = value; }
		}

		public static float SteeringGamma
		{
			get { return Steering.globalGamma; }
			// Clamped to the range 0 to 1, so 1.3 is stored as 1 and -0.2 as 0. The keyboardGamma
			// field itself is not clamped.
			set { Steering.globalGamma = Mathf.Clamp01(value); }
		}

		public static float KeyboardSensitivity
		{
			get { return keyboardSensitivity; }
			set { keyboardSensitivity = value; }
		}

		public static float KeyboardGamma
		{
			get { return keyboardGamma; }
			set { keyboardGamma = value; }
		}

		public static float JoystickSensitivity
		{
			get { return joystickSensitivity; }
			set { joystickSensitivity = value; }
		}

		public static float JoystickGamma
		{
			get { return joystickGamma; }
			set { joystickGamma = value; }
		}

		public static bool DirectSteering
		{
			get { return Steering.directSteering; }
			set { Steering.directSteering = value; }
		}

		public static bool UseHShift
		{
			get { return useHShift; }
			// Turning the H-shifter on turns VFactory's auto clutch off, and turning it off turns
			// the auto clutch on.
			set
			{
				useHShift = value;
				VFactory.useAutoClutch = !value;
			}
		}


		/// <summary>
		/// Returns the live list, not a copy, so changes made by callers land in what Save writes.
		/// It is null before a reset.
		/// </summary>
		public List<string> CarList
		{
			get { return carList; }
		}

		public string ActiveCar
		{
			get { return activeCar; }
			set { activeCar = value; }
		}

		public int NumberOfCars
		{
			get { return carList != null ? carList.Count : 0; }
		}

		public int GarageCounter
		{
			get { return garageCounter; }
			set { garageCounter = value; }
		}
		#endregion

		/// <summary>
		/// Loaded lazily. On first use it defaults to AUS and then parses the global "language" key
		/// by enum name. An unknown name makes Enum.Parse throw, and the exception is logged and
		/// AUS kept. Save reads this property, so saving also triggers the load.
		/// </summary>
		public Language currentLang
		{
			get
			{
				if (m_currentLang == Language.NONE)
				{
					m_currentLang = Language.AUS;
					string defaultLang = saveManager.GetString("language", string.Empty);
					try
					{
						if (!string.IsNullOrEmpty(defaultLang))
						{
							// Enum.Parse also accepts numeric text, so a stored "3" becomes
							// (Language)3 even if no member has that value.
							m_currentLang = (Language)Enum.Parse(typeof(Language), defaultLang);
						}
					}
					catch (Exception e)
					{
						Debug.LogException(e);
						m_currentLang = Language.AUS;
					}
				}
				return m_currentLang;
			}
			set
			{
				m_currentLang = value;
			}
		}

		#region load and save
		/// <summary>
		/// Puts the in-memory profile into new-profile state and clears related state in
		/// MissionControl, VFactory and ParkingManager. LoadProfile calls it before any loader, so
		/// fields that an older version never stored keep these values. Keys a loader does read but
		/// finds missing take that loader's own fallback instead, usually 0 or empty.
		/// </summary>
		private void ResetToDefaults(int index)
		{
			profileIndex = index;
			ResetControlsToDefault();
			// A new profile starts as having seen the current revision. UpdateVersion2 sets this
			// back to 0 for migrated profiles.
			showedRevision = GM.CurrentRevision;
			gender = Gender.Male;
			garageCounter = 0;
			this.Name = string.Empty;
			driveCamera = "Cockpit";
			skill = Driver.Skills.NOVICE;
			skillpoints = 0;
			racepoints = 0;
			mechanicpoints = 0;
			dealerpoints = 0;
			gold = silver = bronze = 0;
			cameraIndex = 0;
			balance = 5000f;
			time = 0f;
			MissionControl.Instance.MissionName = string.Empty;
			MissionControl.Instance.MissionData = null;
			// Sets AudioManager directly. The static volume fields stay unchanged until a loader
			// overwrites them.
			AudioManager.Instance.Volume = 1f;
			AudioManager.Instance.SFXVolume = 0.5f;
			AudioManager.Instance.MenuMusicVolume = 0.3f;
			AudioManager.Instance.RaceMusicVolume = 0.3f;
			VisualQualitySettings.drawDistance = -1; // use default
			petrolInCan = 10f;

			friends.Clear();
			beatenUpRacers.Clear();
			places.Clear();

			// Takes the resolution and quality settings that are running now, so an Apply after a
			// reset keeps the current display.
			VisualQualitySettings.currentScreenWidth = Screen.width;
			VisualQualitySettings.currentScreenHeight = Screen.height;
			VisualQualitySettings.currentQualityLevel = QualitySettings.GetQualityLevel();
			VisualQualitySettings.currentAntialiasLevel = QualitySettings.antiAliasing > 0 ? 1 : 0;
			VisualQualitySettings.vSyncToggle = 0;
			VisualQualitySettings.fullscreenToggle = 1;

			// VFactory is reset first and then bound to this profile's id, which uses the
			// profileIndex assigned at the top of this method.
			VFactory.Instance.Reset();
			VFactory.Instance.Profile = GetProfileID();
			// New list instances rather than Clear, so a caller still holding the old CarList
			// reference keeps the old contents. friends, beatenUpRacers and places are instead
			// cleared in place.
			carList = new List<string>();
			prizeCars = new List<string>();
			playerCargoSerial = 0;
			playerPetrolCanSerial = 0;

			lastMode = string.Empty;

			ParkingManager.Instance.Reset();

			raceList = null;
			items = string.Empty;
			bestResults.Clear();
			MissionControl.Instance.completedMissions.Clear();

			// Both flags are reset to match debugMode, so any earlier EnableSave = false is undone
			// by a reset.
			saveManager.disableLoad = debugMode;
			saveManager.disableSave = debugMode;
		}

		/// <summary>
		/// Also clears the stored keymap string and restores direct steering with the auto clutch
		/// on. It then sets the numeric values through ResetControlsValues.
		/// </summary>
		public void ResetControlsToDefault()
		{
			PlayerController.KeymapSettings = string.Empty;
			autoShifter = false;
			DirectSteering = true;
			UseHShift = false;
			ResetControlsValues();
		}

		private void ResetControlsValues()
		{
			// Setting DigitalAxisSensitivity to 4 also sets digital axis gravity to 5.
			DigitalAxisSensitivity = 4;
			JoystickDeadzone = 0.12f;
			KeyboardDeadzone = 0.03f;
			JoystickAxisSensitivity = 1;

			// These are the values used for the reset button.
			keyboardSensitivity = 0.56f;
			keyboardGamma = 0.5f;
			joystickSensitivity = 0.2f;
			joystickGamma = 0.4f;
			// The global steering values take the keyboard pair, 0.56 and 0.5. The joystick pair
			// of 0.2 and 0.4 is only stored.
			SteeringSensitivity = keyboardSensitivity;
			SteeringGamma = keyboardGamma;
		}

		/// <summary>
		/// -1 means the current profileIndex. Index 3 gives "p3", which is the prefix of keys such
		/// as "p3.name".
		/// </summary>
		public string GetProfileID(int index = -1)
		{
			if (index == -1)
			{
				index = profileIndex;
			}
			return "p" + index;
		}

		/// <summary>
		/// A profile exists only if its ".name" value is non-empty. CreateProfile saves an empty
		/// name, so a new profile counts as missing until it is given a name and saved again.
		/// </summary>
		public bool IsProfileExists(int index)
		{
			string name = this.saveManager.GetString(GetProfileID(index) + ".name", string.Empty);
			return !string.IsNullOrEmpty(name);
		}

		/// <summary>
		/// Resets first, then loads only if the profile exists. Versions 1 to 7 are read with their
		/// own loader and then migrated by Updater. Version 8 is read directly. Any other number,
		/// including the 0 returned when ".version" is missing, deletes the profile. Exceptions are
		/// logged and swallowed, leaving whatever was loaded so far.
		/// </summary>
		public void LoadProfile(int index)
		{
			try
			{
				ResetToDefaults(index);
				if (IsProfileExists(index))
				{
					string id = GetProfileID(index);
					
					switch (this.saveManager.GetInt(id + ".version", 0))
					{
						case 1:
							LoadVersion1(id);
							Updater(1, id);
							break;
						case 2:
							LoadVersion2(id);
							Updater(2, id);
							break;
						case 3:
							LoadVersion3(id);
							Updater(3, id);
							break;
						case 4:
							LoadVersion4(id);
							Updater(4, id);
							break;
						case 5:
							LoadVersion5(id);
							Updater(5, id);
							break;
						case 6:
							LoadVersion6(id);
							Updater(6, id);
							break;
						case 7:
							LoadVersion7(id);
							Updater(7, id);
							break;
						case 8:
							LoadVersion8(id);
							break;
						default:
							Delete(index);
							break;
					}
				}
				
				// Assigned again after loading because every loader calls VFactory.Instance.Reset
				// after ResetToDefaults had already set the profile id.
				VFactory.Instance.Profile = GetProfileID(index);
				this.profileIndex = index; 
				
			} 
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		/// <summary>
		/// Pushes the loaded profile into the running game: input, display, headlight options,
		/// audio, the player's car and races. Call it after LoadProfile, since it reads the values
		/// that loading sets.
		/// </summary>
		public void Apply()
		{
			PlayerController.ApplySaveData();
			VisualQualitySettings.Apply();

			// Both flags depend on the position of the quality level in Unity's list. With six
			// levels (0 to 5), levels 4 and 5 get headlight shadows and levels 0 to 4 get the
			// headlight optimisation. Only level 5 has shadows without the optimisation.
			VFactory.Instance.headLightShadows = VisualQualitySettings.currentQualityLevel >= QualitySettings.names.Length - 2;
			VFactory.Instance.headLightOptim = VisualQualitySettings.currentQualityLevel < QualitySettings.names.Length - 1;
			
			AudioManager.Instance.Volume   = volume;
			AudioManager.Instance.SFXVolume = sfxVolume;
			AudioManager.Instance.MenuMusicVolume = menuMusicVolume;
			AudioManager.Instance.RaceMusicVolume = raceMusicVolume;
			
			GM.Instance.Player.RemoveCar(string.Empty);
			
			// The active car is only set when the profile owns cars. ActiveCar may still be empty
			// here.
			if (this.carList != null && this.carList.Count > 0)
			{
				GM.Instance.Player.SetActiveCar(this.ActiveCar, false, default(Vector3), default(Quaternion), true);
			}

			// The race manager is initialised with the player before the unlock calls below run
			// against it.
			RaceManager.Instance.Init(GM.Instance.Player);

			// Debug mode skips the unlocks. Otherwise four time races and one speed race are
			// unlocked on every Apply.
			if (!debugMode)
			{
				RaceManager.Instance.UnlockRace(Race.Mode.TIME, "Redland", "TimeLap");
				RaceManager.Instance.UnlockRace(Race.Mode.TIME, "BoodjaLake400", "TimeLap_Drag");
				RaceManager.Instance.UnlockRace(Race.Mode.TIME, "BoodjaLake800", "TimeLap_Drag");
				RaceManager.Instance.UnlockRace(Race.Mode.TIME, "BoodjaLake1600", "TimeLap_Drag");
				RaceManager.Instance.UnlockRace(Race.Mode.SPEED, "BulletRun", "HitTheSpeed");   // bullet run only available after HitTheSpeed from mission completed
			}
		}

		/// <summary>
		/// Writes a fresh version-8 record for the index. Save returns early while the player is
		/// busy, in which case nothing is stored.
		/// </summary>
		public void CreateProfile(int index)
		{
			ResetToDefaults(index);
			Save(index);
		}

		/// <summary>
		/// Removes the saved cars and items before their keys are deleted, because both read the
		/// stored lists. Named keys are deleted next, then each result listed in ".results", and
		/// then the prefix sweep catches the rest. The store is flushed and the in-memory profile
		/// reset to match.
		/// </summary>
		public void Delete(int index)
		{
			string id = GetProfileID(index);

			// Must run while ".carlist" still exists, since it rebuilds carList from that key to
			// know which cars to delete.
			RemoveSavedCars(index);
			// Each id in ".items" is itself a full store key and is deleted as such.
			RemoveSavedItems(index, "items");
			
			this.saveManager.DeleteKey(id + ".version");
		    this.saveManager.DeleteKey(id + ".name");
		    this.saveManager.DeleteKey(id + ".gender");
		    this.saveManager.DeleteKey(id + ".garageCounter");
		    this.saveManager.DeleteKey(id + ".maxNumberOfCars");
		    this.saveManager.DeleteKey(id + ".driveCamera");
			this.saveManager.DeleteKey(id + ".skill");
			this.saveManager.DeleteKey(id + ".skillpoints");
			this.saveManager.DeleteKey(id + ".racepoints");
			this.saveManager.DeleteKey(id + ".mechanicpoints");
			this.saveManager.DeleteKey(id + ".dealerpoints");
			this.saveManager.DeleteKey(id + ".gold");
			this.saveManager.DeleteKey(id + ".silver");
			this.saveManager.DeleteKey(id + ".bronze");
			this.saveManager.DeleteKey(id + ".cameraIndex");
			this.saveManager.DeleteKey(id + ".volume");
			this.saveManager.DeleteKey(id + ".sfxvolume");
			this.saveManager.DeleteKey(id + ".menumusicvolume");
			this.saveManager.DeleteKey(id + ".racemusicvolume");
			this.saveManager.DeleteKey(id + ".drawDistance");
			this.saveManager.DeleteKey(id + ".balance");
			this.saveManager.DeleteKey(id + ".petrolInCan");
			this.saveManager.DeleteKey(id + ".friends");
			this.saveManager.DeleteKey(id + ".beatenUpRacers");
			this.saveManager.DeleteKey(id + ".places");
			this.saveManager.DeleteKey(id + ".shifter");
			this.saveManager.DeleteKey(id + ".d_sensitivity");
			this.saveManager.DeleteKey(id + ".d_gravity");
			this.saveManager.DeleteKey(id + ".k_deadzone");
			this.saveManager.DeleteKey(id + ".j_deadzone");
			this.saveManager.DeleteKey(id + ".j_sensitivity");
			this.saveManager.DeleteKey(id + ".steering_sensitivity");
			this.saveManager.DeleteKey(id + ".steering_gamma");
			this.saveManager.DeleteKey(id + ".joystick_steering_sensitivity");
			this.saveManager.DeleteKey(id + ".joystick_steering_gamma");
			this.saveManager.DeleteKey(id + ".carlist");
			this.saveManager.DeleteKey(id + ".prizeCars");
			this.saveManager.DeleteKey(id + ".activecar");
			this.saveManager.DeleteKey(id + ".items");
			this.saveManager.DeleteKey(id + ".missionName");
			this.saveManager.DeleteKey(id + ".missionData");
			this.saveManager.DeleteKey(id + ".freeSerials");
			this.saveManager.DeleteKey(id + ".serialCounter");
			this.saveManager.DeleteKey(id + ".factoryVersion");

			this.saveManager.DeleteKey(id + ".currentQualityLevel");
			this.saveManager.DeleteKey(id + ".currentResolutionWidth");
			this.saveManager.DeleteKey(id + ".currentResolutionHeight");
			this.saveManager.DeleteKey(id + ".currentAntialiasLevel");
			this.saveManager.DeleteKey(id + ".vSyncToggle");

			this.saveManager.DeleteKey(id + ".keymaps");
			this.saveManager.DeleteKey(id + ".useHShift");
			this.saveManager.DeleteKey(id + ".directSteering");

	    	this.saveManager.DeleteKey(id + ".parkingExpansion");

			this.saveManager.DeleteKey(id + ".showedRevision");

			string carList = this.saveManager.GetString(id + ".carlist", string.Empty);

			if (carList != null && carList.Length > 0)
			{
				string[] cars = carList.Split(',');
				if (cars != null && cars.Length > 0)
				{
					foreach (string car in cars)
					{
						VFactory.Instance.DeleteCar(car);
					}
				}
			}

			// Result keys are listed in ".results", and each one is stored as "<id>.<key>", so
			// each must be deleted separately.
			string results = this.saveManager.GetString(id + ".results", string.Empty);

			if (results != null && results.Length > 0)
			{
				string[] keys = results.Split(',');
				if (keys != null && keys.Length > 0)
				{
					foreach (string key in keys)
					{
						this.saveManager.DeleteKey(id + "." + key);
					}
				}
			}
			
			this.saveManager.DeleteKey(id + ".results");

			// Removes the remaining profile keys, such as part records "p3.17" or parking entries.
			// The trailing dot keeps "p3." from matching "p30." keys.
			this.saveManager.DeleteAllWithPrefix(id + ".");
			this.saveManager.Save();

			// Resets after the flush so memory matches the now empty profile.
			ResetToDefaults(index);
		}

		/// <summary>
		/// Wipes the entire store, including shared keys, selects profile 1 and resets it. "EMPTY"
		/// is only set in memory here and is not saved.
		/// </summary>
		public void DeleteAll()
		{
			this.saveManager.DeleteAll();
			this.profileIndex = 1;
			ResetToDefaults(this.profileIndex);
			Name = "EMPTY";
		}

		public void Load()
		{
			LoadProfile(this.profileIndex);
		}

		/// <summary>
		/// Backs up the store with suffix ".v&lt;from&gt;" (for example ".v3") before anything
		/// changes. It binds VFactory to this profile so parts created during migration get its
		/// serials. Every step from "from" to 7 runs in order because each reads the format the
		/// previous step wrote. For example, UpdateVersion4 turns text records into byte arrays
		/// that steps 5 and 6 read back.
		/// </summary>
		private void Updater(int from, string id)
		{
			this.saveManager.Backup(string.Format(".v{0}", from), from);
			VFactory.Instance.Profile = id;
			
			switch (from)
			{
				case 1:
					UpdateVersion1(id);	
					UpdateVersion2(id);
					UpdateVersion3(id);
					UpdateVersion4(id);
					UpdateVersion5(id);
					UpdateVersion6(id);
					UpdateVersion7(id);
					break;
				case 2:
					UpdateVersion2(id);
					UpdateVersion3(id);
					UpdateVersion4(id);
					UpdateVersion5(id);	
					UpdateVersion6(id);	
					UpdateVersion7(id);	
					break;
				case 3:
					UpdateVersion3(id);
					UpdateVersion4(id);
					UpdateVersion5(id);	
					UpdateVersion6(id);	
					UpdateVersion7(id);		
					break;
				case 4:
					UpdateVersion4(id);
					UpdateVersion5(id);
					UpdateVersion6(id);	
					UpdateVersion7(id);		
					break;
				case 5:
					UpdateVersion5(id);
					UpdateVersion6(id);
					UpdateVersion7(id);
					break;
				case 6:
					UpdateVersion6(id);
					UpdateVersion7(id);
					break;
				case 7:
					UpdateVersion7(id);
					break;
			}
			
			// Store on new version
			Save(-1);
		}

		/// <summary>
		/// Rebuilds carList from the stored ".carlist" so that DeleteCar, which only acts on names
		/// in carList, finds each car. Afterwards carList is empty, or null if nothing was stored.
		/// </summary>
		private void RemoveSavedCars(int index)
		{
			string profileID = GetProfileID(index);

			this.carList = null;

			string carlistStr = this.saveManager.GetString(profileID + ".carlist", string.Empty);

			if (carlistStr != null && carlistStr.Length > 0)
			{
				this.carList = new List<string>(carlistStr.Split(','));
			}

			if (this.carList != null)
			{			
				// Runs backwards because DeleteCar removes entries from carList during the loop.
				// With [a, b, c] it deletes c, then b, then a, whereas a forward loop would skip
				// entries.
				for (int i = this.carList.Count - 1; i >= 0; --i)
				{
					string carId = this.carList[i];
					DeleteCar(carId);
					GM.Instance.RemoveCar(carId, false);
				}	
			}

			this.saveManager.DeleteKey(profileID + ".carlist");
			this.saveManager.DeleteKey(profileID + ".activecar");
		}

		/// <summary>
		/// Reads a comma list stored under "&lt;profile&gt;.&lt;name&gt;" and deletes each entry as
		/// a raw key. It then deletes the list itself.
		/// </summary>
		private void RemoveSavedItems(int index, string name)
		{
			string profileID = GetProfileID(index);

			string itemsStr = this.saveManager.GetString(profileID + "." + name, string.Empty);

			if (itemsStr.Length > 0)
			{
				string[] items = itemsStr.Split(',');

				if (items != null && items.Length > 0)
				{
					foreach (string itemId in items)
					{
						this.saveManager.DeleteKey(itemId);
					}
				}
			}

			this.saveManager.DeleteKey(profileID + "." + name);
		}

		/// <summary>
		/// Refuses duplicates and returns false if the name is already present. Needs a non-null
		/// carList.
		/// </summary>
		public bool AddCar(string name)
		{
			if (!carList.Contains(name))
			{
				carList.Add(name);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Adds the place only once, so places stays free of duplicates as long as only this method
		/// adds to it.
		/// </summary>
		public void Discover(string place)
		{
			if (!places.Contains(place))
			{
				places.Add(place);
			}
		}

		public bool IsDiscovered(string place)
		{
			return places.Contains(place);
		}

		/// <summary>
		/// The finally block removes the car from the list and clears ActiveCar even if
		/// VFactory.DeleteCar throws. The exception still reaches the caller. Names not in carList
		/// are ignored, so VFactory is not called for them.
		/// </summary>
		public void DeleteCar(string name)
		{
			if (carList.Contains(name))
			{
				try
				{
					VFactory.Instance.DeleteCar(name);
				}
				finally
				{
					carList.Remove(name);
					if (this.ActiveCar == name)
					{
						this.ActiveCar = string.Empty;
					}
				}
			}
		}

		/// <summary>
		/// Accepts any width of 1280 or more, whatever the height, and also exactly 1024x768. So
		/// 1280x720 passes and 1152x864 fails.
		/// </summary>
		public static bool IsResolutionSupported(Resolution r)
		{
			if (r.width >= 1280 || (r.width == 1024 && r.height == 768))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Deletes the stored record of each serial listed in VFactory's free-serial list. Entries
		/// that do not parse as integers are skipped. For example, ",12,x" deletes "p1.12" only,
		/// because the empty first entry and "x" fail TryParse.
		/// </summary>
		public void CleanupSerials()
		{
			string serialsStr = VFactory.Instance.FreeSerials;
			if (serialsStr.Length > 0)
			{
				string[] serials = serialsStr.Split(',');
				foreach (string str in serials)
				{
					int serial = 0;
					if (int.TryParse(str, out serial))
					{
						string profileId = string.Format("{0}.{1}", GetProfileID(), serial);
						if (this.saveManager.HasKey(profileId))
						{
							this.saveManager.DeleteKey(profileId);
						}
					}
				}
			}
		}


		#endregion

		#region Versions
		/// <summary>
		/// Needs GM.Instance.Player. Without it the method returns and the reset defaults stay,
		/// although LoadProfile still runs Updater afterwards. This format has no time, prize cars,
		/// screen size, fullscreen or steering curve values, so those keep reset values. Missing
		/// numeric keys read as 0, so a missing ".volume" mutes the sound.
		/// </summary>
		private void LoadVersion1(string id)
		{
			Driver p = GM.Instance.Player;
			if (p == null)
			{
				return;
			}

			VFactory.Instance.Reset();

			Name = this.saveManager.GetString(id + ".name", string.Empty);
			driveCamera = this.saveManager.GetString(id + ".driveCamera", string.Empty);
			gender = (Gender)this.saveManager.GetInt(id + ".gender", 0);
			skill = (Driver.Skills)this.saveManager.GetInt(id + ".skill", 0);
			skillpoints = this.saveManager.GetInt(id + ".skillpoints", 0);
			racepoints = this.saveManager.GetInt(id + ".racepoints", 0);
			mechanicpoints = this.saveManager.GetInt(id + ".mechanicpoints", 0);
			dealerpoints = this.saveManager.GetInt(id + ".dealerpoints", 0);
			gold = this.saveManager.GetInt(id + ".gold", 0);
			silver = this.saveManager.GetInt(id + ".silver", 0);
			bronze = this.saveManager.GetInt(id + ".bronze", 0);
			cameraIndex = this.saveManager.GetInt(id + ".cameraIndex", 0);
			volume = this.saveManager.GetFloat(id + ".volume", 0);
			sfxVolume = this.saveManager.GetFloat(id + ".sfxvolume", 0);
			menuMusicVolume = this.saveManager.GetFloat(id + ".menumusicvolume", 0);
			raceMusicVolume = this.saveManager.GetFloat(id + ".racemusicvolume", 0);

			balance = this.saveManager.GetFloat(id + ".balance", 0);
			// Only a stored 1 counts as true, and any other number turns the auto shifter off.
			autoShifter = this.saveManager.GetInt(id + ".shifter", 0) == 1 ? true : false;
			petrolInCan = this.saveManager.GetFloat(id + ".petrolInCan", 0f);
			
			friends.Clear();
			string friendsStr = this.saveManager.GetString(id + ".friends", string.Empty);
			if (!string.IsNullOrEmpty(friendsStr))
			{
				// Clear empties the old list and a new list then replaces the reference. An empty
				// stored string leaves the cleared list.
				friends = new List<string>(friendsStr.Split(','));
			}

			beatenUpRacers.Clear();
			string beatenUpRacersStr = this.saveManager.GetString(id + ".beatenUpRacers", string.Empty);
			if (!string.IsNullOrEmpty(beatenUpRacersStr))
			{
				beatenUpRacers = new List<string>(beatenUpRacersStr.Split(','));
			}

			places.Clear();
			string placesStr = this.saveManager.GetString(id + ".places", string.Empty);
			if (!string.IsNullOrEmpty(placesStr))
			{
				places = new List<string>(placesStr.Split(','));
			}

			// The player's current cars are dropped before the car list is read. Apply later
			// selects the active car from the new list.
			p.RemoveCars();

			PlayerController.KeymapSettings = this.saveManager.GetString(id + ".keymaps", string.Empty);
			VisualQualitySettings.currentQualityLevel = this.saveManager.GetInt(id + ".currentQualityLevel", 0);
			VisualQualitySettings.currentAntialiasLevel = this.saveManager.GetInt(id + ".currentAntialiasLevel", 0);
			VisualQualitySettings.vSyncToggle = this.saveManager.GetInt(id + ".vSyncToggle", 0);
			VisualQualitySettings.drawDistance = this.saveManager.GetFloat(id + ".drawDistance", 0);

			KeyboardDeadzone = this.saveManager.GetFloat(id + ".k_deadzone", 0);
			JoystickDeadzone = this.saveManager.GetFloat(id + ".j_deadzone", 0);
			JoystickAxisSensitivity = this.saveManager.GetFloat(id + ".j_sensitivity", 0);

			string carListStr = this.saveManager.GetString(id + ".carlist", string.Empty);
			if (carListStr != null && carListStr.Length > 0)
			{
				// When ".carlist" is empty, carList stays the empty list created by
				// ResetToDefaults.
				carList = new List<string>(carListStr.Split(','));
			}
			
			ActiveCar = this.saveManager.GetString(id + ".activecar", string.Empty);
			items = this.saveManager.GetString(id + ".items", string.Empty);

			MissionControl.Instance.MissionName = this.saveManager.GetString(id + ".missionName", string.Empty);
			UseHShift = this.saveManager.GetInt(id + ".useHShift", 0) == 1 ? true : false; 
			DirectSteering = this.saveManager.GetInt(id + ".directSteering", 0) == 1 ? true : false;

			VFactory.Instance.FreeSerials = this.saveManager.GetString(id + ".freeSerials", string.Empty);
			VFactory.Instance.SerialCounter = this.saveManager.GetInt(id + ".serialCounter", 0);
			VFactory.Instance.Version = this.saveManager.GetInt(id + ".factoryVersion", 0);

			garageCounter = this.saveManager.GetInt(id + ".garageCounter", 0);

			// Only the key list is kept for this version. bestResults stays empty until
			// UpdateVersion4 converts each text result and adds it.
			string resultsStr = this.saveManager.GetString(id + ".results", string.Empty);
			if (resultsStr != null && resultsStr.Length > 0)
			{
				raceList = resultsStr.Split(',');
			}

			bestResults.Clear();
		}

		/// <summary>
		/// Walks every serial from 1 to ".serialCounter" inclusive and rewrites the brand of the
		/// listed part names from None to a named brand. Each UpdateVComp call gets the text
		/// originally read, so if more than one rule matched the same record, the last write would
		/// win. A profile without a serial counter has no parts and is left alone.
		/// </summary>
		private void UpdateVersion1(string id)
		{
			if (this.saveManager.HasKey(id + ".serialCounter"))
			{
				int last = this.saveManager.GetInt(id + ".serialCounter", 0);
				for (int i = 1; i < last + 1; i++)
				{
					string itemID = string.Format("{0}.{1}", id, i.ToString());
					if (this.saveManager.HasKey(itemID))
					{
						string data = this.saveManager.GetString(itemID, string.Empty);
						UpdateVComp(itemID, data, new string[] { "brand=None", "name=Supercharger_low" }, "brand=None", "brand=Euroa1");
						UpdateVComp(itemID, data, new string[] { "brand=None", "name=Supercharger_normal" }, "brand=None", "brand=Euroa1");
						UpdateVComp(itemID, data, new string[] { "brand=None", "name=Supercharger_tower" }, "brand=None", "brand=Euroa2");

						UpdateVComp(itemID, data, new string[] { "brand=None", "name=Dashboard_Racing" }, "brand=None", "brand=Euroa1");
						UpdateVComp(itemID, data, new string[] { "brand=None", "name=AirFilter_Racing" }, "brand=None", "brand=Euroa2");
						UpdateVComp(itemID, data, new string[] { "brand=None", "name=BatteryCharge_Gauge_Racing" }, "brand=None", "brand=Euroa1");
						UpdateVComp(itemID, data, new string[] { "brand=None", "name=BatteryLevel_Gauge_Racing" }, "brand=None", "brand=Euroa1");
						UpdateVComp(itemID, data, new string[] { "brand=None", "name=FuelLevel_Gauge_Racing" }, "brand=None", "brand=Euroa1");
						UpdateVComp(itemID, data, new string[] { "brand=None", "name=OilTemp_Gauge_Racing" }, "brand=None", "brand=Euroa1");
						UpdateVComp(itemID, data, new string[] { "brand=None", "name=RPM_Gauge_Racing" }, "brand=None", "brand=Euroa1");
						UpdateVComp(itemID, data, new string[] { "brand=None", "name=Speedometer_Gauge_Racing" }, "brand=None", "brand=Euroa1");
						UpdateVComp(itemID, data, new string[] { "brand=None", "name=WaterTemp_Gauge_Racing" }, "brand=None", "brand=Euroa1");
					}
				}
			}
			else
			{
				// no parts saved
				return;
			}
		}

		/// <summary>
		/// Rewrites the record only when every string in matching occurs in it. The replacement
		/// uses String.Replace, which changes every occurrence of replaceFrom. The checks are
		/// substring tests, so "name=X" also matches "name=X_long".
		/// </summary>
		void UpdateVComp(string idx, string vcomp, string[] matching, string replaceFrom, string replaceTo)
		{
			for (int i = 0; i < matching.Length; i++)
			{
				if (!vcomp.Contains(matching[i]))
				{
					return;
				}
			}
			this.saveManager.SetString(idx, vcomp.Replace(replaceFrom, replaceTo));
		}

		/// <summary>
		/// Same as LoadVersion1, with two additions: it reads ".prizeCars" and restores digital
		/// axis gravity from ".d_gravity".
		/// </summary>
		private void LoadVersion2(string id)
		{
			Driver p = GM.Instance.Player;
			if (p == null)
			{
				return;
			}

			VFactory.Instance.Reset();

			Name = this.saveManager.GetString(id + ".name", string.Empty);
			driveCamera = this.saveManager.GetString(id + ".driveCamera", string.Empty);
			gender = (Gender)this.saveManager.GetInt(id + ".gender", 0);
			skill = (Driver.Skills)this.saveManager.GetInt(id + ".skill", 0);
			skillpoints = this.saveManager.GetInt(id + ".skillpoints", 0);
			racepoints = this.saveManager.GetInt(id + ".racepoints", 0);
			mechanicpoints = this.saveManager.GetInt(id + ".mechanicpoints", 0);
			dealerpoints = this.saveManager.GetInt(id + ".dealerpoints", 0);
			gold = this.saveManager.GetInt(id + ".gold", 0);
			silver = this.saveManager.GetInt(id + ".silver", 0);
			bronze = this.saveManager.GetInt(id + ".bronze", 0);
			cameraIndex = this.saveManager.GetInt(id + ".cameraIndex", 0);
			volume = this.saveManager.GetFloat(id + ".volume", 0);
			sfxVolume = this.saveManager.GetFloat(id + ".sfxvolume", 0);
			menuMusicVolume = this.saveManager.GetFloat(id + ".menumusicvolume", 0);
			raceMusicVolume = this.saveManager.GetFloat(id + ".racemusicvolume", 0);

			balance = this.saveManager.GetFloat(id + ".balance", 0);
			autoShifter = this.saveManager.GetInt(id + ".shifter", 0) == 1 ? true : false;
			petrolInCan = this.saveManager.GetFloat(id + ".petrolInCan", 0f);
			
			friends.Clear();
			string friendsStr = this.saveManager.GetString(id + ".friends", string.Empty);
			if (!string.IsNullOrEmpty(friendsStr))
			{
				friends = new List<string>(friendsStr.Split(','));
			}

			beatenUpRacers.Clear();
			string beatenUpRacersStr = this.saveManager.GetString(id + ".beatenUpRacers", string.Empty);
			if (!string.IsNullOrEmpty(beatenUpRacersStr))
			{
				beatenUpRacers = new List<string>(beatenUpRacersStr.Split(','));
			}

			prizeCars.Clear();
			string prizeCarsStr = this.saveManager.GetString(id + ".prizeCars", string.Empty);
			if (!string.IsNullOrEmpty(prizeCarsStr))
			{
				prizeCars = new List<string>(prizeCarsStr.Split(','));
			}

			places.Clear();
			string placesStr = this.saveManager.GetString(id + ".places", string.Empty);
			if (!string.IsNullOrEmpty(placesStr))
			{
				places = new List<string>(placesStr.Split(','));
			}

			p.RemoveCars();

			PlayerController.KeymapSettings = this.saveManager.GetString(id + ".keymaps", string.Empty);
			VisualQualitySettings.currentQualityLevel = this.saveManager.GetInt(id + ".currentQualityLevel", 0);
			VisualQualitySettings.currentAntialiasLevel = this.saveManager.GetInt(id + ".currentAntialiasLevel", 0);
			VisualQualitySettings.vSyncToggle = this.saveManager.GetInt(id + ".vSyncToggle", 0);
			VisualQualitySettings.drawDistance = this.saveManager.GetFloat(id + ".drawDistance", 0);

			DigitalAxisGravity = this.saveManager.GetFloat(id + ".d_gravity", 0);
			KeyboardDeadzone = this.saveManager.GetFloat(id + ".k_deadzone", 0);
			JoystickDeadzone = this.saveManager.GetFloat(id + ".j_deadzone", 0);
			JoystickAxisSensitivity = this.saveManager.GetFloat(id + ".j_sensitivity", 0);

			string carListStr = this.saveManager.GetString(id + ".carlist", string.Empty);
			if (carListStr != null && carListStr.Length > 0)
			{
				carList = new List<string>(carListStr.Split(','));
			}
			
			ActiveCar = this.saveManager.GetString(id + ".activecar", string.Empty);
			items = this.saveManager.GetString(id + ".items", string.Empty);

			MissionControl.Instance.MissionName = this.saveManager.GetString(id + ".missionName", string.Empty);

			UseHShift = this.saveManager.GetInt(id + ".useHShift", 0) == 1 ? true : false; 
			DirectSteering = this.saveManager.GetInt(id + ".directSteering", 0) == 1 ? true : false;
			
			VFactory.Instance.FreeSerials = this.saveManager.GetString(id + ".freeSerials", string.Empty);
			VFactory.Instance.SerialCounter = this.saveManager.GetInt(id + ".serialCounter", 0);
			VFactory.Instance.Version = this.saveManager.GetInt(id + ".factoryVersion", 0);

			garageCounter = this.saveManager.GetInt(id + ".garageCounter", 0);

			string resultsStr = this.saveManager.GetString(id + ".results", string.Empty);
			if (resultsStr != null && resultsStr.Length > 0)
			{
				raceList = resultsStr.Split(',');
			}

			bestResults.Clear();
		}

		/// <summary>
		/// Resets showedRevision to 0 and sets the control values to their defaults, replacing the
		/// deadzones that LoadVersion1 or LoadVersion2 read. It then turns the old resolution index
		/// into a width and height, and turns display names in beatenUpRacers into lowercase ids.
		/// </summary>
		private void UpdateVersion2(string id)
		{
			showedRevision = 0;
			ResetControlsValues();

			int resolutionNumber = this.saveManager.GetInt(id + ".currentResolutionNumber", 0);
			Resolution[] resolutions = Screen.resolutions;
			int r = 0;
			// Only supported resolutions whose width is not 1024 and whose height is not 768 are
			// counted. With 1024x768, 1280x720 and 1920x1080, index 0 selects 1280x720 and index 1
			// selects 1920x1080. An index past the end keeps the screen size taken by the reset.
			foreach (Resolution resolution in resolutions)
			{
				if (IsResolutionSupported(resolution))
				{
					if (resolution.width != 1024 && resolution.height != 768)
					{
						if (r == resolutionNumber)
						{
							VisualQualitySettings.currentScreenWidth = resolution.width;
							VisualQualitySettings.currentScreenHeight = resolution.height;
							break;
						}
						r++;
					}
				}
			}
			this.saveManager.DeleteKey(id + ".currentResolutionNumber");

			// Known display names are replaced by their ids in place. Names without a case keep
			// their text because v stays empty.
			for (r = 0; r < beatenUpRacers.Count; r++)
			{
				string k = beatenUpRacers[r];
				string v = string.Empty;
				switch (k)
				{
					case "Keith H.":
						v = "keith";
						break;
					case "Ruby":
						v = "ruby";
						break;
					case "Kai":
						v = "kai";
						break;
					case "Zara":
						v = "zara";
						break;
					case "Hunter":
						v = "hunter";
						break;
					case "Connor":
						v = "connor";
						break;
					case "Lucy":
						v = "lucy";
						break;
					case "Maya":
						v = "maya";
						break;
					case "Chloe":
						v = "chloe";
						break;
					case "Weeksy":
						v = "weeksy";
						break;
					case "Henry":
						v = "henry";
						break;
					case "Yuki":
						v = "yuki";
						break;
					case "Jay":
						v = "jay";
						break;
					case "Max":
						v = "max";
						break;
					case "Miki":
						v = "miki";
						break;
					case "Jordan":
						v = "jordan";
						break;
					case "Uwan":
						v = "uwan";
						break;
					case "Bega":
						v = "bega";
						break;
					case "Cooper":
						v = "cooper";
						break;
					case "Amelia":
						v = "amelia";
						break;
					case "Tim":
						v = "tim";
						break;
					case "Sonja":
						v = "sonja";
						break;
					case "Barbara":
						v = "barbara";
						break;
					case "William":
						v = "will";
						break;
					case "Takada":
						v = "takada";
						break;
					case "Grace":
						v = "grace";
						break;
					case "Jack":
						v = "jack";
						break;
					case "Joe":
						v = "joe";
						break;
					case "Hannah":
						v = "hannah";
						break;
					case "Dave":
						v = "dave";
						break;
					case "Oliver":
						v = "oliver";
						break;
					case "Noah":
						v = "noah";
						break;
					case "Gelar":
						v = "gelar";
						break;
					case "Apari":
						v = "apari";
						break;
					case "Logan":
						v = "logan";
						break;
					case "Mason":
						v = "mason";
						break;
					case "Harry":
						v = "harry";
						break;	
					case "Mia":
						v = "mia";
						break;	
					case "Chris":
						v = "chris";
						break;	
					case "Greg":
						v = "greg";
						break;	
					case "Billy":
						v = "billy";
						break;	
					case "Frankie":
						v = "frankie";
						break;	
					case "Eva":
						v = "eva";
						break;	
					case "Jackson":
						v = "jackson";
						break;	
					case "Flynn":
						v = "flynn";
						break;	
					case "Hudson":
						v = "hudson";
						break;	
					case "Violet":
						v = "violet";
						break;	
					case "Savannah":
						v = "savannah";
						break;	
					case "Isabella":
						v = "isabella";
						break;	
					case "Layla":
						v = "layla";
						break;	
					case "Archer":
						v = "archer";
						break;	
					case "Riley":
						v = "riley";
						break;	
				}
				if (!string.IsNullOrEmpty(v))
				{
					beatenUpRacers[r] = v;
				}
			}
		}

		/// <summary>
		/// First format with a stored screen size, fullscreen flag, play time, revision, cargo and
		/// petrol can serials, and steering curves. ".items" is not read here, because
		/// UpdateVersion3 moves it into the garage.
		/// </summary>
		private void LoadVersion3(string id)
		{
			Driver p = GM.Instance.Player;
			if (p == null)
			{
				return;
			}

			VFactory.Instance.Reset();

			Name = this.saveManager.GetString(id + ".name", string.Empty);
			driveCamera = this.saveManager.GetString(id + ".driveCamera", string.Empty);
			gender = (Gender)this.saveManager.GetInt(id + ".gender", 0);
			skill = (Driver.Skills)this.saveManager.GetInt(id + ".skill", 0);
			skillpoints = this.saveManager.GetInt(id + ".skillpoints", 0);
			racepoints = this.saveManager.GetInt(id + ".racepoints", 0);
			mechanicpoints = this.saveManager.GetInt(id + ".mechanicpoints", 0);
			dealerpoints = this.saveManager.GetInt(id + ".dealerpoints", 0);
			gold = this.saveManager.GetInt(id + ".gold", 0);
			silver = this.saveManager.GetInt(id + ".silver", 0);
			bronze = this.saveManager.GetInt(id + ".bronze", 0);
			time = this.saveManager.GetFloat(id + ".time", 0);
			cameraIndex = this.saveManager.GetInt(id + ".cameraIndex", 0);
			volume = this.saveManager.GetFloat(id + ".volume", 0);
			sfxVolume = this.saveManager.GetFloat(id + ".sfxvolume", 0);
			menuMusicVolume = this.saveManager.GetFloat(id + ".menumusicvolume", 0);
			raceMusicVolume = this.saveManager.GetFloat(id + ".racemusicvolume", 0);

			balance = this.saveManager.GetFloat(id + ".balance", 0);
			autoShifter = this.saveManager.GetInt(id + ".shifter", 0) == 1 ? true : false;
			showedRevision = this.saveManager.GetInt(id + ".showedRevision", 0);
			VisualQualitySettings.fullscreenToggle = this.saveManager.GetInt(id + ".fullscreen", 1);
			
			playerCargoSerial = this.saveManager.GetInt(id + ".playerCargoSerial", 0);
			playerPetrolCanSerial = this.saveManager.GetInt(id + ".playerPetrolCanSerial", 0);
			
			friends.Clear();
			string friendsStr = this.saveManager.GetString(id + ".friends", string.Empty);
			if (!string.IsNullOrEmpty(friendsStr))
			{
				friends = new List<string>(friendsStr.Split(','));
			}

			beatenUpRacers.Clear();
			string beatenUpRacersStr = this.saveManager.GetString(id + ".beatenUpRacers", string.Empty);
			if (!string.IsNullOrEmpty(beatenUpRacersStr))
			{
				beatenUpRacers = new List<string>(beatenUpRacersStr.Split(','));
			}

			prizeCars.Clear();
			string prizeCarsStr = this.saveManager.GetString(id + ".prizeCars", string.Empty);
			if (!string.IsNullOrEmpty(prizeCarsStr))
			{
				prizeCars = new List<string>(prizeCarsStr.Split(','));
			}

			places.Clear();
			string placesStr = this.saveManager.GetString(id + ".places", string.Empty);
			if (!string.IsNullOrEmpty(placesStr))
			{
				places = new List<string>(placesStr.Split(','));
			}

			p.RemoveCars();

			PlayerController.KeymapSettings = this.saveManager.GetString(id + ".keymaps", string.Empty);
			VisualQualitySettings.currentQualityLevel = this.saveManager.GetInt(id + ".currentQualityLevel", 0);
			VisualQualitySettings.currentScreenWidth = this.saveManager.GetInt(id + ".currentResolutionWidth", 0);
			VisualQualitySettings.currentScreenHeight = this.saveManager.GetInt(id + ".currentResolutionHeight", 0);
			VisualQualitySettings.currentAntialiasLevel = this.saveManager.GetInt(id + ".currentAntialiasLevel", 0);
			VisualQualitySettings.vSyncToggle = this.saveManager.GetInt(id + ".vSyncToggle", 0);
			VisualQualitySettings.drawDistance = this.saveManager.GetFloat(id + ".drawDistance", 0);

			KeyboardDeadzone = this.saveManager.GetFloat(id + ".k_deadzone", 0);
			JoystickDeadzone = this.saveManager.GetFloat(id + ".j_deadzone", 0);	
			JoystickAxisSensitivity = this.saveManager.GetFloat(id + ".j_sensitivity", 0);

			keyboardSensitivity = this.saveManager.GetFloat(id + ".steering_sensitivity", 0);
			keyboardGamma = this.saveManager.GetFloat(id + ".steering_gamma", 0);

			// A missing joystick value falls back to the keyboard value just read. For example, a
			// keyboard sensitivity of 0.7 with no joystick key gives a joystick sensitivity of
			// 0.7.
			joystickSensitivity = this.saveManager.GetFloat(id + ".joystick_steering_sensitivity", keyboardSensitivity);
			joystickGamma = this.saveManager.GetFloat(id + ".joystick_steering_gamma", keyboardGamma);

			SteeringSensitivity = keyboardSensitivity;
			SteeringGamma = keyboardGamma;

			string carListStr = this.saveManager.GetString(id + ".carlist", string.Empty);
			if (carListStr != null && carListStr.Length > 0)
			{
				carList = new List<string>(carListStr.Split(','));
			}
			
			ActiveCar = this.saveManager.GetString(id + ".activecar", string.Empty);

			MissionControl.Instance.MissionName = this.saveManager.GetString(id + ".missionName", string.Empty);

			UseHShift = this.saveManager.GetInt(id + ".useHShift", 0) == 1 ? true : false; 
			DirectSteering = this.saveManager.GetInt(id + ".directSteering", 0) == 1 ? true : false;
			
			VFactory.Instance.FreeSerials = this.saveManager.GetString(id + ".freeSerials", string.Empty);
			VFactory.Instance.SerialCounter = this.saveManager.GetInt(id + ".serialCounter", 0);
			VFactory.Instance.Version = this.saveManager.GetInt(id + ".factoryVersion", 0);

			garageCounter = this.saveManager.GetInt(id + ".garageCounter", 0);

			string resultsStr = this.saveManager.GetString(id + ".results", string.Empty);
			if (resultsStr != null && resultsStr.Length > 0)
			{
				raceList = resultsStr.Split(',');
			}

			bestResults.Clear();
		}

		/// <summary>
		/// Moves the profile-level petrol and item list into the "garage" parking house. It also
		/// replaces shop product ids with real part serials in three places: the garage's pending
		/// storage, the player's cargo and each car body's cargo. The garage house must exist,
		/// since h is used without a check.
		/// </summary>
		private void UpdateVersion3(string id)
		{
			ParkingHouse h = ParkingManager.Instance.GetParkingHouse("garage");
			bool save = false;
			string storagePending = string.Empty;

			// The old garage record is still text here. Only its storagePending value is needed.
			if (this.saveManager.HasKey(id + ".parking.garage"))
			{
				string parkingProperies = this.saveManager.GetString(id + ".parking.garage", string.Empty);
				if (parkingProperies.Length > 0)
				{
					Dictionary<string, string> props = PropsFromString(parkingProperies);
					if (props.ContainsKey("storagePending"))
					{
						storagePending = props["storagePending"];
					}
				}
			}

			if (this.saveManager.HasKey(id + ".petrolInCan"))
			{
				h.petrolInCan = this.saveManager.GetFloat(id + ".petrolInCan", 0f);
				save = true;
				this.saveManager.DeleteKey(id + ".petrolInCan");
			}

			// Items are appended to the existing storage with a comma. Storage "5,6" and items "9"
			// give "5,6,9", and the old key is removed.
			if (this.saveManager.HasKey(id + ".items"))
			{
				string items = this.saveManager.GetString(id + ".items", string.Empty);
				if (string.IsNullOrEmpty(h.storage))
				{
					h.storage = items;
				}
				else
				{
					h.storage = h.storage + "," + items;
				}
				save = true;
				this.saveManager.DeleteKey(id + ".items");
			}

			// Each pending product becomes a list of part serials through LoadFromShop, which is
			// appended the same way.
			if (!string.IsNullOrEmpty(storagePending))
			{
				string[] items = storagePending.Split(',');
				foreach (string productId in items)
				{
					string itemId = LoadFromShop(productId);
					if (string.IsNullOrEmpty(h.storage))
					{
						h.storage = itemId;
					}
					else
					{
						h.storage = h.storage + "," + itemId;
					}
				}
				save = true;
			}

			// Written back as text through VProp.ToString. UpdateVersion4 later reads this with
			// PropsFromString and stores it as a byte array.
			if (save)
			{
				VProp prop = h.GetProp();
				this.saveManager.SetString(id + ".parking.garage", prop.ToString());
			}

			// A cargo serial of 0 means there is no player cargo record to convert.
			if (playerCargoSerial != 0)
			{
				string playerPartId = id + "." + playerCargoSerial.ToString();
				if (this.saveManager.HasKey(playerPartId))
				{
					string playerVPropStr = this.saveManager.GetString(playerPartId, string.Empty);
					Dictionary<string, string> props = PropsFromString(playerVPropStr);

					string items = string.Empty;
					if (props.ContainsKey("cargoContent"))
					{
						items = props["cargoContent"];
					}

					if (!string.IsNullOrEmpty(items))
					{
						string[] itemsArray = items.Split(',');
						items = string.Empty;
						foreach (string productId in itemsArray)
						{
							string itemId = LoadFromShop(productId);
							if (string.IsNullOrEmpty(items))
							{
								items = itemId;
							}
							else
							{
								items = items + "," + itemId;
							}
						}
						
						props["cargoContent"] = items;
						string updatedCargo = ConvertDictionaryToVPropString(ref props);
						this.saveManager.SetString(playerPartId, updatedCargo);
					}
				}
			}

			// A car's record is a comma list. Its first entry is skipped, a "0" marks a removed
			// part, and the scan stops at the first part with no data. Only the first part whose
			// id is "Body" has its cargo converted.
			string carList = this.saveManager.GetString(id + ".carlist", string.Empty);
			if (!string.IsNullOrEmpty(carList))
			{
				string[] carIds = carList.Split(',');
				foreach (string car in carIds)
				{
					string carKey = string.Format("{0}.{1}", id, car);
					string carValue = this.saveManager.GetString(carKey, string.Empty);
					if (string.IsNullOrEmpty(carValue))
					{
						continue;
					}

					// search for a body array item
					bool bodyFound = false;
					string[] carKeys = carValue.Split(',');
					for (int i = 1; i < carKeys.Length && !bodyFound; ++i)
					{
						string key = carKeys[i];
						if (key == "0")
						{
							// ignore removed parts
							continue;
						}

						string partId = string.Format("{0}.{1}", id, key);
						string data = this.saveManager.GetString(partId, string.Empty);
						if (data.Length == 0)
						{
							// missing part data
							break;
						}

						Dictionary<string, string> props = PropsFromString(data);
						if (props.ContainsKey("id") && props["id"] == "Body")
						{
							bodyFound = true;
							string items = string.Empty;
							if (props.ContainsKey("cargoContent"))
							{
								items = props["cargoContent"];
							}

							if (!string.IsNullOrEmpty(items))
							{
								string[] itemsArray = items.Split(',');
								items = string.Empty;
								foreach (string productId in itemsArray)
								{
									string itemId = LoadFromShop(productId);
									if (string.IsNullOrEmpty(items))
									{
										items = itemId;
									}
									else
									{
										items = items + "," + itemId;
									}
								}
								
								props["cargoContent"] = items;
								string updatedBody = ConvertDictionaryToVPropString(ref props);
								this.saveManager.SetString(partId, updatedBody);
							}
						}	
					}
				}
			}
		}

		/// <summary>
		/// Only an 8-character id that does not start with a digit is treated as a shop product, so
		/// "123" or "7ABCDEFG" come back unchanged. Otherwise the part is built from a blueprint or
		/// from type, name and brand, and saved through VFactory. The serials of its non-null Parts
		/// are then returned as a comma list. A part that fails to build returns "".
		/// </summary>
		private string LoadFromShop(string productId)
		{
			string serials = string.Empty;
			if (productId.Length != 8 || char.IsDigit(productId[0]))
			{
				return productId;
			}
			
			ShopItem item = GM.Instance.Shop.GetItem(productId);
			VComp part = null;
			
			string name = item.name;
			if (item.blueprint)
			{
				part = VFactory.Instance.LoadFromBlueprint(name);
			}
			else
			{
				string brand = item.brand.ToString();
				string id = item.type.ToString();
				part = VFactory.Instance.CreatePart(id, name, brand);
			}
			
			if (part != null)
			{
				foreach (VComp vpart in part.Parts)
				{
					if (vpart != null)
					{
						if (serials.Length == 0)
						{
							serials = vpart.serial.ToString();
						}
						else
						{
							serials = serials + "," + vpart.serial;
						}
					}
				}
				
				VFactory.Instance.Save(part, true);
				// The part object is only needed to create and save its records, so its GameObject
				// is destroyed right after saving.
				GameObject.Destroy(part.gameObject);
			}			

			return serials;
		}

		/// <summary>
		/// Writes one "key=value" line per entry, which PropsFromString can read back. For example,
		/// {id: Body, cargoContent: "3,4"} becomes "id=Body\ncargoContent=3,4\n". Values containing
		/// "=" or a newline do not survive that round trip.
		/// </summary>
		private string ConvertDictionaryToVPropString(ref Dictionary<string, string> props)
		{
			string val = string.Empty;
			foreach (KeyValuePair<string, string> pair in props)
			{
				val += pair.Key + "=" + pair.Value + "\n";
			}
			return val;
		}

		/// <summary>
		/// Same as LoadVersion3, with one addition: it reads ".lastMode".
		/// </summary>
		private void LoadVersion4(string id)
		{
			Driver p = GM.Instance.Player;
			if (p == null)
			{
				return;
			}

			VFactory.Instance.Reset();

			Name = this.saveManager.GetString(id + ".name", string.Empty);
			driveCamera = this.saveManager.GetString(id + ".driveCamera", string.Empty);
			gender = (Gender)this.saveManager.GetInt(id + ".gender", 0);
			skill = (Driver.Skills)this.saveManager.GetInt(id + ".skill", 0);
			skillpoints = this.saveManager.GetInt(id + ".skillpoints", 0);
			racepoints = this.saveManager.GetInt(id + ".racepoints", 0);
			mechanicpoints = this.saveManager.GetInt(id + ".mechanicpoints", 0);
			dealerpoints = this.saveManager.GetInt(id + ".dealerpoints", 0);
			gold = this.saveManager.GetInt(id + ".gold", 0);
			silver = this.saveManager.GetInt(id + ".silver", 0);
			bronze = this.saveManager.GetInt(id + ".bronze", 0);
			time = this.saveManager.GetFloat(id + ".time", 0);
			cameraIndex = this.saveManager.GetInt(id + ".cameraIndex", 0);
			volume = this.saveManager.GetFloat(id + ".volume", 0);
			sfxVolume = this.saveManager.GetFloat(id + ".sfxvolume", 0);
			menuMusicVolume = this.saveManager.GetFloat(id + ".menumusicvolume", 0);
			raceMusicVolume = this.saveManager.GetFloat(id + ".racemusicvolume", 0);

			balance = this.saveManager.GetFloat(id + ".balance", 0);
			autoShifter = this.saveManager.GetInt(id + ".shifter", 0) == 1 ? true : false;
			showedRevision = this.saveManager.GetInt(id + ".showedRevision", 0);
			VisualQualitySettings.fullscreenToggle = this.saveManager.GetInt(id + ".fullscreen", 1);
			
			playerCargoSerial = this.saveManager.GetInt(id + ".playerCargoSerial", 0);
			playerPetrolCanSerial = this.saveManager.GetInt(id + ".playerPetrolCanSerial", 0);
			
			lastMode = this.saveManager.GetString(id + ".lastMode", string.Empty);
			
			friends.Clear();
			string friendsStr = this.saveManager.GetString(id + ".friends", string.Empty);
			if (!string.IsNullOrEmpty(friendsStr))
			{
				friends = new List<string>(friendsStr.Split(','));
			}

			beatenUpRacers.Clear();
			string beatenUpRacersStr = this.saveManager.GetString(id + ".beatenUpRacers", string.Empty);
			if (!string.IsNullOrEmpty(beatenUpRacersStr))
			{
				beatenUpRacers = new List<string>(beatenUpRacersStr.Split(','));
			}

			prizeCars.Clear();
			string prizeCarsStr = this.saveManager.GetString(id + ".prizeCars", string.Empty);
			if (!string.IsNullOrEmpty(prizeCarsStr))
			{
				prizeCars = new List<string>(prizeCarsStr.Split(','));
			}

			places.Clear();
			string placesStr = this.saveManager.GetString(id + ".places", string.Empty);
			if (!string.IsNullOrEmpty(placesStr))
			{
				places = new List<string>(placesStr.Split(','));
			}

			p.RemoveCars();

			PlayerController.KeymapSettings = this.saveManager.GetString(id + ".keymaps", string.Empty);
			VisualQualitySettings.currentQualityLevel = this.saveManager.GetInt(id + ".currentQualityLevel", 0);
			VisualQualitySettings.currentScreenWidth = this.saveManager.GetInt(id + ".currentResolutionWidth", 0);
			VisualQualitySettings.currentScreenHeight = this.saveManager.GetInt(id + ".currentResolutionHeight", 0);
			VisualQualitySettings.currentAntialiasLevel = this.saveManager.GetInt(id + ".currentAntialiasLevel", 0);
			VisualQualitySettings.vSyncToggle = this.saveManager.GetInt(id + ".vSyncToggle", 0);
			VisualQualitySettings.drawDistance = this.saveManager.GetFloat(id + ".drawDistance", 0);

			KeyboardDeadzone = this.saveManager.GetFloat(id + ".k_deadzone", 0);
			JoystickDeadzone = this.saveManager.GetFloat(id + ".j_deadzone", 0);	
			JoystickAxisSensitivity = this.saveManager.GetFloat(id + ".j_sensitivity", 0);

			keyboardSensitivity = this.saveManager.GetFloat(id + ".steering_sensitivity", 0);
			keyboardGamma = this.saveManager.GetFloat(id + ".steering_gamma", 0);

			joystickSensitivity = this.saveManager.GetFloat(id + ".joystick_steering_sensitivity", keyboardSensitivity);
			joystickGamma = this.saveManager.GetFloat(id + ".joystick_steering_gamma", keyboardGamma);

			SteeringSensitivity = keyboardSensitivity;
			SteeringGamma = keyboardGamma;

			string carListStr = this.saveManager.GetString(id + ".carlist", string.Empty);
			if (carListStr != null && carListStr.Length > 0)
			{
				carList = new List<string>(carListStr.Split(','));
			}
			
			ActiveCar = this.saveManager.GetString(id + ".activecar", string.Empty);

			MissionControl.Instance.MissionName = this.saveManager.GetString(id + ".missionName", string.Empty);

			UseHShift = this.saveManager.GetInt(id + ".useHShift", 0) == 1 ? true : false; 
			DirectSteering = this.saveManager.GetInt(id + ".directSteering", 0) == 1 ? true : false;
			
			VFactory.Instance.FreeSerials = this.saveManager.GetString(id + ".freeSerials", string.Empty);
			VFactory.Instance.SerialCounter = this.saveManager.GetInt(id + ".serialCounter", 0);
			VFactory.Instance.Version = this.saveManager.GetInt(id + ".factoryVersion", 0);

			garageCounter = this.saveManager.GetInt(id + ".garageCounter", 0);

			string resultsStr = this.saveManager.GetString(id + ".results", string.Empty);
			if (resultsStr != null && resultsStr.Length > 0)
			{
				raceList = resultsStr.Split(',');
			}

			bestResults.Clear();
		}

		/// <summary>
		/// Converts the remaining text records into binary VProp byte arrays. This covers part
		/// records for serials 1 to ".serialCounter", parking houses and their places, mission data
		/// and race results. Parts without an "id", or with an id not listed below, stay as text.
		/// </summary>
		private void UpdateVersion4(string profileId)
		{
			string itemId;

			// parts
			if (this.saveManager.HasKey(profileId + ".serialCounter"))
			{
				int last = this.saveManager.GetInt(profileId + ".serialCounter", 0);
				for (int i = 1; i <= last; i++)
				{
					itemId = string.Format("{0}.{1}", profileId, i.ToString());
					if (this.saveManager.HasKey(itemId))
					{
						// Records that are already byte arrays are skipped, so a part converted
						// earlier is not parsed as text.
						if (this.saveManager.GetTypeOfKey(itemId) == BinaryTypes.ByteArray)
						{
							// only VProp based upgrade, ignore binary data
							continue;
						}

						string data = this.saveManager.GetString(itemId, string.Empty);
						Dictionary<string, string> props = PropsFromString(data);
						if (!props.ContainsKey("id"))
						{
							continue;
						}
						string partId = props["id"];
						byte[] partData = null;
						// Plain parts keep only the common fields. The cases that follow add one
						// named float, or call a converter written for that part's extra fields.
						switch (partId)
						{
							case "Frame":
							case "AirFilter":
							case "AntiRollBar":
							case "Brake":
							case "Bumper":
							case "Clutch":
							case "DifferentialBox":
							case "DriveShaft":
							case "Exhaust":
							case "Fan":
							case "GearBox":
							case "Generator":
							case "Hub":
							case "Mirror":
							case "Motor":
							case "Numberplate":
							case "OilFilter":
							case "Radiator":
							case "Starter":
							case "Steering":
							case "Suspension":
							case "Thermostat":
							case "WaterPump":
							case "Wing":
							case "HeadLight":
							case "TailLight":
							case "Horn":
							case "DriveBelt":
							case "Sparks":
							case "SwayBar":
							case "Dashboard":
							case "RpmGauge":
							case "Speedometer":
							case "WaterTempGauge":
							case "OilTempGauge":
							case "FuelLevelGauge":
							case "BatteryChargeGauge":
							case "BatteryLevelGauge":
							case "Supercharger":
							case "HalfAxle":
								partData = ConvertSimpleVComp(ref props);
								break;

							case "Battery":
								partData = ConvertSimpleVCompWithOneFloat(ref props, "chargeLevel");
								break;
							
							case "Body":
								partData = ConvertBody(ref props);
								break;

							case "Carburetor":
								partData = ConvertSimpleVCompWithOneFloat(ref props, "sensitivity");
								break;

							case "Ignition":
								partData = ConvertSimpleVCompWithOneFloat(ref props, "timing");
								break;

							case "Oil":
								partData = ConvertSimpleVCompWithOneFloat(ref props, "amount");
								break;
								
							case "Tire":
								partData = ConvertSimpleVCompWithOneFloat(ref props, "pressure");
								break;
							
							case "Water":
								partData = ConvertSimpleVCompWithOneFloat(ref props, "amount");
								break;

							case "Rim":
								partData = ConvertRim(ref props);
								break;
							
							case "Window":
								partData = ConvertWindow(ref props);
								break;

							case "Fusebox":
								partData = ConvertFusebox(ref props);
								break;

							case "Fuel":
								partData = ConvertFuel(ref props);
								break;
							
							case "Cover":
								partData = ConvertCover(ref props);
								break;
							
							case "Stats":
								partData = ConvertStats(ref props);
								break;
							
							case "Cargo":
								partData = ConvertCargo(ref props);
								break;

							default:
								break;
						}

						if (partData != null)
						{
							this.saveManager.SetByteArray(itemId, partData);
						}
					}
				}
			}

			// parking houses
			string[] houses = new string[] 
			{
				"garage",
				"medium_a",
				"large_a",
				"small_a",
				"medium_b",
				"small_b",
				"large_b",
				"motel"
			};

			// Parallel to houses, with index i pairing a house with its place count. The first
			// house has its places at "<profile>.place.garage_0" through "garage_10".
			int[] placeCounts = new int[]
			{
				11,
				4,
				6,
				2,
				4,
				2,
				6,
				1
			};

			for (int i = 0; i < houses.Length; ++i)
			{
				string houseId = houses[i];
				itemId = string.Format("{0}.parking.{1}", profileId, houseId);

				if (this.saveManager.HasKey(itemId))
				{
					string data = this.saveManager.GetString(itemId, string.Empty);
					Dictionary<string, string> props = PropsFromString(data);
					VProp vData = new VProp();
					ConvertString(ref vData, ref props, "id");
					ConvertFloat(ref vData, ref props, "price");
					ConvertBool(ref vData, ref props, "available");
					ConvertFloat(ref vData, ref props, "petrolInCan");
					ConvertFloat(ref vData, ref props, "canVolume");
					ConvertString(ref vData, ref props, "storage");

					byte[] vPropData = vData.Serialize();
					if (vPropData != null)
					{
						this.saveManager.SetByteArray(itemId, vPropData);
					}
				}

				for (int p = 0; p < placeCounts[i]; ++p)
				{
					itemId = string.Format("{0}.place.{1}_{2}", profileId, houseId, p);

					if (this.saveManager.HasKey(itemId))
					{
						string data = this.saveManager.GetString(itemId, string.Empty);
						Dictionary<string, string> props = PropsFromString(data);
						VProp vData = new VProp();
						ConvertString(ref vData, ref props, "id");
						
						if (props.ContainsKey("placeType"))
						{
							// The old place type is numeric text and is stored as the enum name.
							// The text is read as a float and then truncated, so "2" and "2.0"
							// both become PlaceType value 2. Convert.ToSingle uses the current
							// culture.
							int placeIndex = (int)Convert.ToSingle(props["placeType"]);
							PlaceType place = (PlaceType)placeIndex;
							vData.SetString("placeType", place.ToString());
						}
						
						ConvertBool(ref vData, ref props, "available");
						ConvertString(ref vData, ref props, "car");
						ConvertString(ref vData, ref props, "lastCar");
						
						byte[] vPropData = vData.Serialize();
						if (vPropData != null)
						{
							this.saveManager.SetByteArray(itemId, vPropData);
						}
					}
				}
			}
			// Reloads parking only after all houses and places are binary, so the manager reads
			// the converted records.
			ParkingManager.Instance.Load(profileId);
			
			// mission
			itemId = profileId + ".missionData";
			if (this.saveManager.HasKey(itemId))
			{
				string data = this.saveManager.GetString(itemId, string.Empty);
				Dictionary<string, string> props = PropsFromString(data);
				VProp vData = new VProp();
				ConvertString(ref vData, ref props, "name");
				ConvertFloat(ref vData, ref props, "startTime");
				ConvertFloat(ref vData, ref props, "endTime");
				ConvertString(ref vData, ref props, "lastDialogId");
				ConvertString(ref vData, ref props, "lastUIButton");
				ConvertString(ref vData, ref props, "lastUIButtonAction");
				ConvertInt(ref vData, ref props, "stateId");

				byte[] vPropData = vData.Serialize();
				if (vPropData != null)
				{
					this.saveManager.SetByteArray(itemId, vPropData);
				}
			}

			// race results
			if (raceList != null)
			{
				foreach (string resultId in raceList)
				{
					itemId = profileId + "." + resultId;
					string data = this.saveManager.GetString(itemId, string.Empty);
					if (data.Length > 0)
					{
						ConvertRaceResults(data, itemId);
					}
				}
			}
		}

		/// <summary>
		/// Builds a VProp from the fields that every part shares and returns its serialized bytes.
		/// </summary>
		private byte[] ConvertSimpleVComp(ref Dictionary<string, string> props)
		{
			VProp vData = new VProp();
			ConvertCommonProps(ref props, ref vData);
			return vData.Serialize();
		}

		/// <summary>
		/// The common fields plus one float field named by param, such as "pressure" for a tire.
		/// </summary>
		private byte[] ConvertSimpleVCompWithOneFloat(ref Dictionary<string, string> props, string param)
		{
			VProp vData = new VProp();
			ConvertCommonProps(ref props, ref vData);
			ConvertFloat(ref vData, ref props, param);
			
			return vData.Serialize();
		}

		/// <summary>
		/// The stripe type and random seed are read as floats and truncated to int, so "3.0" and
		/// "3.9" both become 3. Convert.ToInt32 would throw on "3.0".
		/// </summary>
		private byte[] ConvertBody(ref Dictionary<string, string> props)
		{
			VProp vData = new VProp();
			ConvertCommonProps(ref props, ref vData);
			ConvertColor(ref vData, ref props, "Paintcolor");
			ConvertColor(ref vData, ref props, "Stripecolor");
			ConvertColor(ref vData, ref props, "Dirtcolor");
			
			if (props.ContainsKey("Stripetype"))
			{
				int v = (int)Convert.ToSingle(props["Stripetype"]);
				vData.SetInt("Stripetype", v);
			}

			if (props.ContainsKey("Randomseed"))
			{
				int v = (int)Convert.ToSingle(props["Randomseed"]);
				vData.SetInt("Randomseed", v);
			}

			ConvertFloat(ref vData, ref props, "ChromeMetallic");
			ConvertFloat(ref vData, ref props, "ChromeRoughness");
			ConvertFloat(ref vData, ref props, "Wear");
			ConvertFloat(ref vData, ref props, "Dirt");
			ConvertFloat(ref vData, ref props, "Rust");
			
			ConvertString(ref vData, ref props, "cargoContent");
			ConvertFloat(ref vData, ref props, "cargoMass");
			ConvertFloat(ref vData, ref props, "cargoSpaceUsed");

			return vData.Serialize();
		}

		private byte[] ConvertRim(ref Dictionary<string, string> props)
		{
			VProp vData = new VProp();
			ConvertCommonProps(ref props, ref vData);	
			ConvertColor(ref vData, ref props, "Rimcolor");
			ConvertFloat(ref vData, ref props, "Metallic");
			ConvertFloat(ref vData, ref props, "Roughness");
			ConvertColor(ref vData, ref props, "Dirtcolor");
			ConvertFloat(ref vData, ref props, "Dirt");
			ConvertFloat(ref vData, ref props, "Rust");
			return vData.Serialize();
		}

		private byte[] ConvertWindow(ref Dictionary<string, string> props)
		{
			VProp vData = new VProp();
			ConvertCommonProps(ref props, ref vData);	
			ConvertColor(ref vData, ref props, "Windowcolor");
			ConvertFloat(ref vData, ref props, "Metallic");
			ConvertFloat(ref vData, ref props, "Damage");
			return vData.Serialize();
		}

		private byte[] ConvertFusebox(ref Dictionary<string, string> props)
		{
			VProp vData = new VProp();
			ConvertCommonProps(ref props, ref vData);	
			ConvertBool(ref vData, ref props, "headLightFuse");
			ConvertBool(ref vData, ref props, "tailLightFuse");
			ConvertBool(ref vData, ref props, "brakeLightFuse");
			ConvertBool(ref vData, ref props, "reverseLightFuse");
			ConvertBool(ref vData, ref props, "hornFuse");
			ConvertBool(ref vData, ref props, "fanFuse");
			ConvertBool(ref vData, ref props, "dashFuse");
			return vData.Serialize();
		}

		private byte[] ConvertFuel(ref Dictionary<string, string> props)
		{
			VProp vData = new VProp();
			ConvertCommonProps(ref props, ref vData);	
			ConvertFloat(ref vData, ref props, "amount");
			ConvertFloat(ref vData, ref props, "maxAmount");
			return vData.Serialize();
		}

		private byte[] ConvertCover(ref Dictionary<string, string> props)
		{
			VProp vData = new VProp();
			ConvertCommonProps(ref props, ref vData);	
			ConvertColor(ref vData, ref props, "Paintcolor");
			ConvertColor(ref vData, ref props, "Dirtcolor");
			ConvertFloat(ref vData, ref props, "Dirt");
			ConvertFloat(ref vData, ref props, "Wear");
			return vData.Serialize();
		}

		private byte[] ConvertStats(ref Dictionary<string, string> props)
		{
			VProp vData = new VProp();
			ConvertCommonProps(ref props, ref vData);	
			if (props.ContainsKey("modelYear"))
			{
				int v = (int)Convert.ToSingle(props["modelYear"]);
				vData.SetInt("modelYear", v);
			}

			ConvertString(ref vData, ref props, "numberPlate");
			ConvertFloat(ref vData, ref props, "mileage");
			ConvertFloat(ref vData, ref props, "topSpeed");
			ConvertFloat(ref vData, ref props, "priceFactor");
			ConvertFloat(ref vData, ref props, "racePoints");
			ConvertFloat(ref vData, ref props, "dirt");
			ConvertFloat(ref vData, ref props, "wear");
			return vData.Serialize();
		}

		private byte[] ConvertCargo(ref Dictionary<string, string> props)
		{
			VProp vData = new VProp();
			ConvertCommonProps(ref props, ref vData);	
			ConvertString(ref vData, ref props, "cargoContent");
			ConvertFloat(ref vData, ref props, "cargoMass");
			ConvertFloat(ref vData, ref props, "cargoSpaceUsed");
			return vData.Serialize();
		}

		/// <summary>
		/// Only the text "1" becomes true, so "true" or "1.0" become false. A missing key writes
		/// nothing.
		/// </summary>
		private void ConvertBool(ref VProp vProp, ref Dictionary<string, string> props, string param)
		{
			if (props.ContainsKey(param))
			{
				string val = props[param] as string;
				bool v = val == "1" ? true : false;
				vProp.SetBool(param, v);
			}
		}

		/// <summary>
		/// Convert.ToSingle uses the current culture and throws FormatException on non-numeric
		/// text. That exception leaves the update and is logged by LoadProfile.
		/// </summary>
		private void ConvertFloat(ref VProp vProp, ref Dictionary<string, string> props, string param)
		{
			if (props.ContainsKey(param))
			{
				vProp.SetFloat(param, Convert.ToSingle(props[param]));
			}
		}

		private void ConvertString(ref VProp vProp, ref Dictionary<string, string> props, string param)
		{
			if (props.ContainsKey(param))
			{
				vProp.SetString(param, props[param]);
			}
		}

		/// <summary>
		/// Convert.ToInt32 throws on text such as "2.0". It is used for serials and state ids,
		/// which are plain integers in the old text.
		/// </summary>
		private void ConvertInt(ref VProp vProp, ref Dictionary<string, string> props, string param)
		{
			if (props.ContainsKey(param))
			{
				vProp.SetInt(param, Convert.ToInt32(props[param]));
			}
		}

		/// <summary>
		/// The colour text is parsed by VProp.GetColorFromString and stored as a colour value.
		/// </summary>
		private void ConvertColor(ref VProp vProp, ref Dictionary<string, string> props, string param)
		{
			if (props.ContainsKey(param))
			{
				Color c = VProp.GetColorFromString(props[param] as string);
				vProp.SetColor(param, c);
			}
		}

		/// <summary>
		/// Copies the identity and mounting fields that every part has. "damages" is copied as raw
		/// text without being parsed.
		/// </summary>
		private void ConvertCommonProps(ref Dictionary<string, string> props, ref VProp vProp)
		{
			ConvertString(ref vProp, ref props, "name");
			ConvertString(ref vProp, ref props, "id");
			ConvertString(ref vProp, ref props, "brand");
			ConvertInt(ref vProp, ref props, "serial");
			ConvertInt(ref vProp, ref props, "parentSerial");
			ConvertString(ref vProp, ref props, "mountPoint");
			ConvertString(ref vProp, ref props, "mountRoot");
			ConvertFloat(ref vProp, ref props, "modifier");

			if (props.ContainsKey("damages"))
			{
				string str = props["damages"];
				vProp.SetString("damages", str);
			}
		}

		/// <summary>
		/// Parses "key=value" lines into a dictionary. Empty lines and lines starting with "//" or
		/// ";" are skipped. Only the first two pieces of a split are used, so "a=b=c" gives a -&gt;
		/// b. A line without "=" yields an empty key and is dropped. Keys and values are trimmed,
		/// which also removes a trailing "\r". A repeated key keeps its last value.
		/// </summary>
		private Dictionary<string, string> PropsFromString(string props)
		{
			Dictionary<string, string> words = new Dictionary<string, string>();
			string[] lines = props.Split(new char[] { '\n' });
			foreach (string line in lines)
			{
				if (line.Length == 0 || line.StartsWith("//") || line.StartsWith(";"))
				{
					continue;
				}

				string[] words2 = line.Split(new char[] { '=' });
				string key = string.Empty;
				string val = string.Empty;

				if (words2.Length == 0)
				{
					continue;
				}

				if (words2.Length > 1)
				{
					key = words2[0].Trim();
					val = words2[1].Trim();
				}
				if (words.ContainsKey(key))
				{
					words[key] = val;
				}
				else if (key.Length > 0)
				{
					words.Add(key, val);
				}
			}

			return words;
		}

		/// <summary>
		/// A 12-field record is the newer text format and an 11-field record the older one. Records
		/// with any other field count are left as text and are not added to bestResults. The
		/// converted result replaces the text record under the same key.
		/// </summary>
		public void ConvertRaceResults(string data, string key)
		{
			string[] fields = data.Split(new char[] { ',' });
			if (fields.Length == 12)
			{
				RaceResult result = new RaceResult();

				int i = 0;
				result.trackID = fields[i++];
				result.driver = fields[i++];
				result.race = fields[i++];
				result.mode = fields[i++].ToEnum<Race.Mode>();
				result.date = Convert.ToSingle(fields[i++]);
				result.time = Convert.ToSingle(fields[i++]);
				result.position = Convert.ToInt32(fields[i++]);
				result.money = Convert.ToSingle(fields[i++]);
				result.carName = fields[i++];
				result.otherCar = fields[i++];
				result.otherDriver = fields[i++];
				result.numberOfLaps = Convert.ToInt32(fields[i++]);
				// Dictionary.Add throws if two results share the same Key. That exception leaves
				// this method and is caught and logged by LoadProfile.
				bestResults.Add(result.Key, result);

				this.saveManager.SetByteArray(key, result.GetProp().Serialize());
			}
			else if (fields.Length == 11)
			{
				ConvertOldRaceResults(fields, key);
			}
		}

		/// <summary>
		/// Old records have no race-name field. The third field is a mode name that sets the race
		/// name and is also passed to ToEnum, because i is only advanced on the ToEnum line. For
		/// example, "TIME" gives race "TimeLap" and mode text "TIME". "STREETRACE" leaves the race
		/// name empty.
		/// </summary>
		public void ConvertOldRaceResults(string[] list, string key)
		{
			RaceResult result = new RaceResult();

			int i = 0;
			result.trackID = list[i++];
			result.driver = list[i++];
			result.race = string.Empty;
			if (list[i] == "TIME")
			{
				result.race = "TimeLap";
			}
			else if (list[i] == "RACE")
			{
				result.race = "RaceLap";
			}
			else if (list[i] == "CHALLENGE")
			{
				result.race = "Challenge";
			}
			else if (list[i] == "STREETRACE")
			{
				// shame, they don't have these kind of races any more...
				// more then that, we don't have `trackID` here to recover them
			}

			result.mode = list[i++].ToEnum<Race.Mode>();
			result.date = Convert.ToSingle(list[i++]);
			result.time = Convert.ToSingle(list[i++]);
			result.position = Convert.ToInt32(list[i++]);
			result.money = Convert.ToSingle(list[i++]);
			result.carName = list[i++];
			result.otherCar = list[i++];
			result.otherDriver = list[i++];
			result.numberOfLaps = Convert.ToInt32(list[i++]);
			bestResults.Add(result.Key, result);

			this.saveManager.SetByteArray(key, result.GetProp().Serialize());
		}

		/// <summary>
		/// Adds to LoadVersion4 by reading binary mission data, loading parking houses and
		/// rebuilding bestResults from the binary result records. Two results with the same Key
		/// make Add throw, which ends the load in LoadProfile's catch.
		/// </summary>
		private void LoadVersion5(string id)
		{
			Driver p = GM.Instance.Player;
			if (p == null)
			{
				return;
			}

			VFactory.Instance.Reset();

			Name = this.saveManager.GetString(id + ".name", string.Empty);
			driveCamera = this.saveManager.GetString(id + ".driveCamera", string.Empty);
			gender = (Gender)this.saveManager.GetInt(id + ".gender", 0);
			skill = (Driver.Skills)this.saveManager.GetInt(id + ".skill", 0);
			skillpoints = this.saveManager.GetInt(id + ".skillpoints", 0);
			racepoints = this.saveManager.GetInt(id + ".racepoints", 0);
			mechanicpoints = this.saveManager.GetInt(id + ".mechanicpoints", 0);
			dealerpoints = this.saveManager.GetInt(id + ".dealerpoints", 0);
			gold = this.saveManager.GetInt(id + ".gold", 0);
			silver = this.saveManager.GetInt(id + ".silver", 0);
			bronze = this.saveManager.GetInt(id + ".bronze", 0);
			time = this.saveManager.GetFloat(id + ".time", 0);
			cameraIndex = this.saveManager.GetInt(id + ".cameraIndex", 0);
			volume = this.saveManager.GetFloat(id + ".volume", 0);
			sfxVolume = this.saveManager.GetFloat(id + ".sfxvolume", 0);
			menuMusicVolume = this.saveManager.GetFloat(id + ".menumusicvolume", 0);
			raceMusicVolume = this.saveManager.GetFloat(id + ".racemusicvolume", 0);

			balance = this.saveManager.GetFloat(id + ".balance", 0);
			autoShifter = this.saveManager.GetInt(id + ".shifter", 0) == 1 ? true : false;
			showedRevision = this.saveManager.GetInt(id + ".showedRevision", 0);
			VisualQualitySettings.fullscreenToggle = this.saveManager.GetInt(id + ".fullscreen", 1);
			
			playerCargoSerial = this.saveManager.GetInt(id + ".playerCargoSerial", 0);
			playerPetrolCanSerial = this.saveManager.GetInt(id + ".playerPetrolCanSerial", 0);
			
			lastMode = this.saveManager.GetString(id + ".lastMode", string.Empty);
			
			friends.Clear();
			string friendsStr = this.saveManager.GetString(id + ".friends", string.Empty);
			if (!string.IsNullOrEmpty(friendsStr))
			{
				friends = new List<string>(friendsStr.Split(','));
			}

			beatenUpRacers.Clear();
			string beatenUpRacersStr = this.saveManager.GetString(id + ".beatenUpRacers", string.Empty);
			if (!string.IsNullOrEmpty(beatenUpRacersStr))
			{
				beatenUpRacers = new List<string>(beatenUpRacersStr.Split(','));
			}

			prizeCars.Clear();
			string prizeCarsStr = this.saveManager.GetString(id + ".prizeCars", string.Empty);
			if (!string.IsNullOrEmpty(prizeCarsStr))
			{
				prizeCars = new List<string>(prizeCarsStr.Split(','));
			}

			places.Clear();
			string placesStr = this.saveManager.GetString(id + ".places", string.Empty);
			if (!string.IsNullOrEmpty(placesStr))
			{
				places = new List<string>(placesStr.Split(','));
			}

			p.RemoveCars();

			PlayerController.KeymapSettings = this.saveManager.GetString(id + ".keymaps", string.Empty);
			VisualQualitySettings.currentQualityLevel = this.saveManager.GetInt(id + ".currentQualityLevel", 0);
			VisualQualitySettings.currentScreenWidth = this.saveManager.GetInt(id + ".currentResolutionWidth", 0);
			VisualQualitySettings.currentScreenHeight = this.saveManager.GetInt(id + ".currentResolutionHeight", 0);
			VisualQualitySettings.currentAntialiasLevel = this.saveManager.GetInt(id + ".currentAntialiasLevel", 0);
			VisualQualitySettings.vSyncToggle = this.saveManager.GetInt(id + ".vSyncToggle", 0);
			VisualQualitySettings.drawDistance = this.saveManager.GetFloat(id + ".drawDistance", 0);

			KeyboardDeadzone = this.saveManager.GetFloat(id + ".k_deadzone", 0);
			JoystickDeadzone = this.saveManager.GetFloat(id + ".j_deadzone", 0);	
			JoystickAxisSensitivity = this.saveManager.GetFloat(id + ".j_sensitivity", 0);

			keyboardSensitivity = this.saveManager.GetFloat(id + ".steering_sensitivity", 0);
			keyboardGamma = this.saveManager.GetFloat(id + ".steering_gamma", 0);

			joystickSensitivity = this.saveManager.GetFloat(id + ".joystick_steering_sensitivity", keyboardSensitivity);
			joystickGamma = this.saveManager.GetFloat(id + ".joystick_steering_gamma", keyboardGamma);

			SteeringSensitivity = keyboardSensitivity;
			SteeringGamma = keyboardGamma;

			string carListStr = this.saveManager.GetString(id + ".carlist", string.Empty);
			if (carListStr != null && carListStr.Length > 0)
			{
				carList = new List<string>(carListStr.Split(','));
			}
			
			ActiveCar = this.saveManager.GetString(id + ".activecar", string.Empty);

			MissionControl.Instance.MissionName = this.saveManager.GetString(id + ".missionName", string.Empty);
			MissionControl.Instance.MissionData = this.saveManager.GetByteArray(id + ".missionData", null);

			UseHShift = this.saveManager.GetInt(id + ".useHShift", 0) == 1 ? true : false; 
			DirectSteering = this.saveManager.GetInt(id + ".directSteering", 0) == 1 ? true : false;
			
			VFactory.Instance.FreeSerials = this.saveManager.GetString(id + ".freeSerials", string.Empty);
			VFactory.Instance.SerialCounter = this.saveManager.GetInt(id + ".serialCounter", 0);
			VFactory.Instance.Version = this.saveManager.GetInt(id + ".factoryVersion", 0);

			garageCounter = this.saveManager.GetInt(id + ".garageCounter", 0);

			ParkingManager.Instance.Load(id);

			string resultsStr = this.saveManager.GetString(id + ".results", string.Empty);
			if (resultsStr != null && resultsStr.Length > 0)
			{
				raceList = resultsStr.Split(',');
			}

			bestResults.Clear();

			if (raceList != null)
			{
				foreach (string r in raceList)
				{
					byte[] rData = this.saveManager.GetByteArray(id + "." + r, null);
					if (rData != null && rData.Length > 0)
					{
						VProp rProp = new VProp();
						rProp.Deserialize(rData);

						RaceResult result = new RaceResult();
						result.SetProp(rProp);
						bestResults.Add(result.Key, result);
					}
				}	
			}
		}

		/// <summary>
		/// Adds a steering wheel to each car that lacks one. The wheel takes the brand of the car's
		/// Steering part and is parented to its Body, and its serial is appended to the car's list.
		/// A car only gets one if it has no wheel, its steering brand is known and a body was
		/// found.
		/// </summary>
		private void UpdateVersion5(string id)
		{
			string carList = this.saveManager.GetString(id + ".carlist", string.Empty);
			if (string.IsNullOrEmpty(carList))
			{
				return;
			}

			string[] cars = carList.Split(',');
			foreach (string car in cars)
			{
				string carKey = string.Format("{0}.{1}", id, car);
				string carValue = this.saveManager.GetString(carKey, string.Empty);
				if (string.IsNullOrEmpty(carValue))
				{
					continue;
				}

				string[] carKeys = carValue.Split(',');
				if (carKeys.Length > 0)
				{
					int bodyId = 0;
					string brand = string.Empty;
					bool steeringWheelFound = false;
					foreach (string key in carKeys)
					{
						// Skips every entry equal to the first one, not only the first position.
						// The scan stops at the first part with no binary data.
						if (key == carKeys[0])
						{
							continue;
						}

						string partId = string.Format("{0}.{1}", id, key);
						byte[] partData = this.saveManager.GetByteArray(partId, null);
						if (partData == null || partData.Length == 0)
						{
							break;
						}
						
						VProp vData = new VProp();
						vData.Deserialize(partData);
						if (vData.GetString("id", string.Empty) == "Steering")
						{
							brand = vData.GetString("brand", string.Empty);
						}
						else if (vData.GetString("id", string.Empty) == "Body")
						{
							// int.Parse throws if the key is not numeric, which aborts the load
							// through LoadProfile's catch.
							bodyId = int.Parse(key);
						}
						else if (vData.GetString("id", string.Empty) == "SteeringWheel")
						{
							steeringWheelFound = true;
						}
					}
					
					if (!steeringWheelFound && !string.IsNullOrEmpty(brand) && bodyId != 0)
					{
						SteeringWheel sw = (SteeringWheel)VFactory.Instance.CreatePart("SteeringWheel", "SteeringWheel", brand) as SteeringWheel;
						if (sw != null)
						{
							sw.parentSerial = bodyId;
							VProp p = sw.GetProp();
	
							this.saveManager.SetByteArray(string.Format("{0}.{1}", id, sw.serial.ToString()), p.Serialize());
							carValue = string.Format("{0},{1}", carValue, sw.serial.ToString());
							this.saveManager.SetString(carKey, carValue);
							GameObject.Destroy(sw.gameObject);
						}
					}
				}
			}
		}

		/// <summary>
		/// Reads the same keys as LoadVersion5.
		/// </summary>
		private void LoadVersion6(string id)
		{
			Driver p = GM.Instance.Player;
			if (p == null)
			{
				return;
			}

			VFactory.Instance.Reset();

			Name = this.saveManager.GetString(id + ".name", string.Empty);
			driveCamera = this.saveManager.GetString(id + ".driveCamera", string.Empty);
			gender = (Gender)this.saveManager.GetInt(id + ".gender", 0);
			skill = (Driver.Skills)this.saveManager.GetInt(id + ".skill", 0);
			skillpoints = this.saveManager.GetInt(id + ".skillpoints", 0);
			racepoints = this.saveManager.GetInt(id + ".racepoints", 0);
			mechanicpoints = this.saveManager.GetInt(id + ".mechanicpoints", 0);
			dealerpoints = this.saveManager.GetInt(id + ".dealerpoints", 0);
			gold = this.saveManager.GetInt(id + ".gold", 0);
			silver = this.saveManager.GetInt(id + ".silver", 0);
			bronze = this.saveManager.GetInt(id + ".bronze", 0);
			time = this.saveManager.GetFloat(id + ".time", 0);
			cameraIndex = this.saveManager.GetInt(id + ".cameraIndex", 0);
			volume = this.saveManager.GetFloat(id + ".volume", 0);
			sfxVolume = this.saveManager.GetFloat(id + ".sfxvolume", 0);
			menuMusicVolume = this.saveManager.GetFloat(id + ".menumusicvolume", 0);
			raceMusicVolume = this.saveManager.GetFloat(id + ".racemusicvolume", 0);

			balance = this.saveManager.GetFloat(id + ".balance", 0);
			autoShifter = this.saveManager.GetInt(id + ".shifter", 0) == 1 ? true : false;
			showedRevision = this.saveManager.GetInt(id + ".showedRevision", 0);
			VisualQualitySettings.fullscreenToggle = this.saveManager.GetInt(id + ".fullscreen", 1);
			
			playerCargoSerial = this.saveManager.GetInt(id + ".playerCargoSerial", 0);
			playerPetrolCanSerial = this.saveManager.GetInt(id + ".playerPetrolCanSerial", 0);
			
			lastMode = this.saveManager.GetString(id + ".lastMode", string.Empty);
			
			friends.Clear();
			string friendsStr = this.saveManager.GetString(id + ".friends", string.Empty);
			if (!string.IsNullOrEmpty(friendsStr))
			{
				friends = new List<string>(friendsStr.Split(','));
			}

			beatenUpRacers.Clear();
			string beatenUpRacersStr = this.saveManager.GetString(id + ".beatenUpRacers", string.Empty);
			if (!string.IsNullOrEmpty(beatenUpRacersStr))
			{
				beatenUpRacers = new List<string>(beatenUpRacersStr.Split(','));
			}

			prizeCars.Clear();
			string prizeCarsStr = this.saveManager.GetString(id + ".prizeCars", string.Empty);
			if (!string.IsNullOrEmpty(prizeCarsStr))
			{
				prizeCars = new List<string>(prizeCarsStr.Split(','));
			}

			places.Clear();
			string placesStr = this.saveManager.GetString(id + ".places", string.Empty);
			if (!string.IsNullOrEmpty(placesStr))
			{
				places = new List<string>(placesStr.Split(','));
			}

			p.RemoveCars();

			PlayerController.KeymapSettings = this.saveManager.GetString(id + ".keymaps", string.Empty);
			VisualQualitySettings.currentQualityLevel = this.saveManager.GetInt(id + ".currentQualityLevel", 0);
			VisualQualitySettings.currentScreenWidth = this.saveManager.GetInt(id + ".currentResolutionWidth", 0);
			VisualQualitySettings.currentScreenHeight = this.saveManager.GetInt(id + ".currentResolutionHeight", 0);
			VisualQualitySettings.currentAntialiasLevel = this.saveManager.GetInt(id + ".currentAntialiasLevel", 0);
			VisualQualitySettings.vSyncToggle = this.saveManager.GetInt(id + ".vSyncToggle", 0);
			VisualQualitySettings.drawDistance = this.saveManager.GetFloat(id + ".drawDistance", 0);

			KeyboardDeadzone = this.saveManager.GetFloat(id + ".k_deadzone", 0);
			JoystickDeadzone = this.saveManager.GetFloat(id + ".j_deadzone", 0);	
			JoystickAxisSensitivity = this.saveManager.GetFloat(id + ".j_sensitivity", 0);

			keyboardSensitivity = this.saveManager.GetFloat(id + ".steering_sensitivity", 0);
			keyboardGamma = this.saveManager.GetFloat(id + ".steering_gamma", 0);

			joystickSensitivity = this.saveManager.GetFloat(id + ".joystick_steering_sensitivity", keyboardSensitivity);
			joystickGamma = this.saveManager.GetFloat(id + ".joystick_steering_gamma", keyboardGamma);

			SteeringSensitivity = keyboardSensitivity;
			SteeringGamma = keyboardGamma;

			string carListStr = this.saveManager.GetString(id + ".carlist", string.Empty);
			if (carListStr != null && carListStr.Length > 0)
			{
				carList = new List<string>(carListStr.Split(','));
			}
			
			ActiveCar = this.saveManager.GetString(id + ".activecar", string.Empty);

			MissionControl.Instance.MissionName = this.saveManager.GetString(id + ".missionName", string.Empty);
			MissionControl.Instance.MissionData = this.saveManager.GetByteArray(id + ".missionData", null);

			UseHShift = this.saveManager.GetInt(id + ".useHShift", 0) == 1 ? true : false; 
			DirectSteering = this.saveManager.GetInt(id + ".directSteering", 0) == 1 ? true : false;
			
			VFactory.Instance.FreeSerials = this.saveManager.GetString(id + ".freeSerials", string.Empty);
			VFactory.Instance.SerialCounter = this.saveManager.GetInt(id + ".serialCounter", 0);
			VFactory.Instance.Version = this.saveManager.GetInt(id + ".factoryVersion", 0);

			garageCounter = this.saveManager.GetInt(id + ".garageCounter", 0);

			ParkingManager.Instance.Load(id);
	
			string resultsStr = this.saveManager.GetString(id + ".results", string.Empty);
			if (resultsStr != null && resultsStr.Length > 0)
			{
				raceList = resultsStr.Split(',');
			}

			bestResults.Clear();

			if (raceList != null)
			{
				foreach (string r in raceList)
				{
					byte[] rData = this.saveManager.GetByteArray(id + "." + r, null);
					if (rData != null && rData.Length > 0)
					{
						VProp rProp = new VProp();
						rProp.Deserialize(rData);

						RaceResult result = new RaceResult();
						result.SetProp(rProp);
						bestResults.Add(result.Key, result);
					}
				}	
			}
		}

		/// <summary>
		/// Replaces each car's single Exhaust part with an exhaust manifold on the motor, a midpipe
		/// on the body and a muffler on the midpipe. The engine name and body brand decide which
		/// ones. Exhausts carried as body cargo or kept in garage storage become loose mufflers
		/// with parentSerial 0. Their old serials are appended to the stored free-serial list.
		/// </summary>
		private void UpdateVersion6(string id)
		{
			string carList = this.saveManager.GetString(id + ".carlist", string.Empty);
			if (string.IsNullOrEmpty(carList))
			{
				return;
			}

			List<string> keysToRemove = new List<string>();
			List<string> keysToAdd = new List<string>();

			// convert cars
			string[] cars = carList.Split(',');
			foreach (string car in cars)
			{
				List<string> carKeysToRemove = new List<string>();
				List<string> carKeysToAdd = new List<string>();

				string carKey = string.Format("{0}.{1}", id, car);
				string carValue = this.saveManager.GetString(carKey, string.Empty);
				if (string.IsNullOrEmpty(carValue))
				{
					continue;
				}
				
				string[] carKeys = carValue.Split(',');
				if (carKeys.Length > 0)
				{
					int bodyId = 0;
					string bodyBrand = string.Empty;
					string motorBrand = string.Empty;
					Motor.Distributions distribution = Motor.Distributions.L4;
					int motorId = 0;
					bool hasMotor = false;
					bool hasExhaust = false;
					bool convertedFromOldFormat = false;
					string autoClutch = string.Empty;
					string carburetorName = string.Empty;
					string midpipeBrand = string.Empty;
					string midpipeName = string.Empty;
					string baseMufflerName = string.Empty;
					string serials = string.Empty;
					
					foreach (string key in carKeys)
					{
						if (key == carKeys[0])
						{
							continue;
						}

						string partId = string.Format("{0}.{1}", id, key);
						byte[] partData = this.saveManager.GetByteArray(partId, null);
						if (partData == null || partData.Length == 0)
						{
							break;
						}
						
						VProp vData = new VProp();
						vData.Deserialize(partData);
						if (vData.GetString("id", string.Empty) == "Exhaust")
						{
							hasExhaust = true;
							// An exhaust whose name contains "_SE" later selects the SE muffler
							// variants.
							convertedFromOldFormat = vData.GetString("name", string.Empty).Contains("_SE");
							serials = key;
							
							carKeysToRemove.Add(key);
							this.saveManager.DeleteKey(partId);
						}
						else if (vData.GetString("id", string.Empty) == "Motor")
						{
							hasMotor = true;
							motorBrand = vData.GetString("brand", string.Empty);
							string name = vData.GetString("name", string.Empty);
							motorId = int.Parse(key);

							// The engine name sets the manifold name, the manifold brand (held in
							// autoClutch) and the cylinder layout. An unlisted engine keeps an
							// empty name and brand with layout L4.
							switch (name)
							{
								case "Engine_LX4":
									autoClutch = "Kanji";
									carburetorName = "ExhaustManifold_L4";
									distribution = Motor.Distributions.L4;
									break;
								case "Engine_SLX4":
									autoClutch = "Panania";
									carburetorName = "ExhaustManifold_L4";
									distribution = Motor.Distributions.L4;
									break;
								case "Engine_SL4":
									autoClutch = "Walea";
									carburetorName = "ExhaustManifold_L4";
									distribution = Motor.Distributions.L4;
									break;
								case "Engine_XL6":
									autoClutch = "Wanja";
									carburetorName = "ExhaustManifold_L6";
									distribution = Motor.Distributions.L6;
									break;
								case "Engine_SL6":
									autoClutch = "Camira";
									carburetorName = "ExhaustManifold_L6";
									distribution = Motor.Distributions.L6;
									break;
								case "Engine_LX6":
									autoClutch = "Kanji";
									carburetorName = "ExhaustManifold_L6";
									distribution = Motor.Distributions.L6;
									break;
								case "Engine_SV6":
									autoClutch = "Walea";
									carburetorName = "ExhaustManifold_V6";
									distribution = Motor.Distributions.V6;
									break;
								case "Engine_SVX6":
									autoClutch = "Panania";
									carburetorName = "ExhaustManifold_V6";
									distribution = Motor.Distributions.V6;
									break;
								case "Engine_XV6":
									autoClutch = "Euroa1";
									carburetorName = "ExhaustManifold_V6";
									distribution = Motor.Distributions.V6;
									break;	
								case "Engine_GTV6":
									autoClutch = "Camira";
									carburetorName = "ExhaustManifold_V6";
									distribution = Motor.Distributions.V6;
									break;	
								case "Engine_CV8":
									autoClutch = "Jingu";
									carburetorName = "ExhaustManifold_V8";
									distribution = Motor.Distributions.V8;
									break;	
								case "Engine_GTOV8":
									autoClutch = "Buthanbang";
									carburetorName = "ExhaustManifold_V8";
									distribution = Motor.Distributions.V8;
									break;	
								case "Engine_GV8":
									autoClutch = "Buthanbang";
									carburetorName = "ExhaustManifold_V8";
									distribution = Motor.Distributions.V8;
									break;	
								case "Engine_NXV8":
									autoClutch = "Narnoo";
									carburetorName = "ExhaustManifold_V8";
									distribution = Motor.Distributions.V8;
									break;	
								case "Engine_NRXV8":
									autoClutch = "Narnoo";
									carburetorName = "ExhaustManifold_V8";
									distribution = Motor.Distributions.V8;
									break;	
								case "Engine_RXV8":
									autoClutch = "Euroa1";
									carburetorName = "ExhaustManifold_V8";
									distribution = Motor.Distributions.V8;
									break;
								case "Engine_WGT8":
									autoClutch = "Wanja";
									carburetorName = "ExhaustManifold_V8";
									distribution = Motor.Distributions.V8;
									break;	
								case "Engine_XGTV8":
									if (motorBrand == "Magura")
									{
										autoClutch = "Magura";
									}
									else
									{
										autoClutch = "Euroa1";
									}
									carburetorName = "ExhaustManifold_V8";
									distribution = Motor.Distributions.V8;
									break;
								default:
									break;
							}

							hasMotor = true;
						}
						else if (vData.GetString("id", string.Empty) == "Body")
						{
							bodyId = int.Parse(key);
							bodyBrand = vData.GetString("brand", string.Empty);
							
							string cargoContent = vData.GetString("cargoContent", string.Empty);
							if (cargoContent.Length > 0)
							{
								// The shared lists are cleared for each body so ids from an
								// earlier car are not reused.
								keysToRemove.Clear();
								keysToAdd.Clear();
								
								List<string> bodyArray = new List<string>(cargoContent.Split(','));
								foreach (string bodyCargoKey in bodyArray)
								{
									string bodyCargoPartId = string.Format("{0}.{1}", id, bodyCargoKey);
									byte[] bodyCargoPartData = this.saveManager.GetByteArray(bodyCargoPartId, null);
									if (bodyCargoPartData == null || bodyCargoPartData.Length == 0)
									{
										break;
									}

									VProp bodyCargoItem = new VProp();
									bodyCargoItem.Deserialize(bodyCargoPartData);
									if (bodyCargoItem.GetString("id", string.Empty) == "Exhaust")
									{
										keysToRemove.Add(bodyCargoKey);
										this.saveManager.DeleteKey(bodyCargoPartId);
										
										string bCargoBrand = bodyCargoItem.GetString("brand", string.Empty);
										// The three listed brands take skirt-mounted mufflers and
										// all others take rear-mounted ones.
										bool skirt = bCargoBrand == "Camira" ||
											bCargoBrand == "Buthanbang" || 
											bCargoBrand == "Narnoo";
										string newData = string.Empty;
										if (skirt)
										{
											newData = vData.GetString("name", string.Empty).Contains("_SE") ? "Muffler_SE_skirt" : "Muffler_skirt";
										}
										else
										{
											newData = vData.GetString("name", string.Empty).Contains("_SE") ? "Muffler_SE_rear" : "Muffler_rear";
										}
										Muffler muffler = VFactory.Instance.CreatePart("Muffler", newData, bCargoBrand) as Muffler;
										muffler.parentSerial = 0;
										VProp dummyMufflerProp = muffler.GetProp();
										this.saveManager.SetByteArray(string.Format("{0}.{1}", id, muffler.serial.ToString()), dummyMufflerProp.Serialize());
										
										keysToAdd.Add(muffler.serial.ToString());
										
										GameObject.Destroy(muffler.gameObject);
									}
								}
								
								if (keysToRemove.Count > 0)
								{
									// Each removed serial is appended as "{0},{1}". An empty list
									// plus 17 gives ",17", and CleanupSerials later skips the
									// empty first entry.
									string newFreeSerials = this.saveManager.GetString(string.Format("{0}.{1}", id, "freeSerials"), string.Empty);
									foreach (string keyToRemove in keysToRemove)
									{
										bodyArray.Remove(keyToRemove);
										newFreeSerials = string.Format("{0},{1}", newFreeSerials, keyToRemove);
									}
									this.saveManager.SetString(string.Format("{0}.{1}", id, "freeSerials"), newFreeSerials);
									
									foreach (string keyToAdd in keysToAdd)
									{
										bodyArray.Add(keyToAdd);
									}
									string newCargoContent = string.Join(",", bodyArray.ToArray());
									vData.SetString("cargoContent", newCargoContent);
									this.saveManager.SetByteArray(partId, vData.Serialize());
								}
							}	
						}
					}
					
					// Built from the original record, so only the exhaust removal and the new
					// parts change it. A car without both an exhaust and a body is written back
					// unchanged.
					List<string> newCarKeys = new List<string>(carValue.Split(','));
					if (hasExhaust && bodyId != 0)
					{
						newCarKeys.Remove(serials);

						if (hasMotor && motorId != 0)
						{
							// These six body brands get rear midpipes and mufflers, and every
							// other body brand gets skirt ones.
							bool rear = bodyBrand == Brand.Walea.ToString() ||
								bodyBrand == Brand.Wanja.ToString() ||
								bodyBrand == Brand.Jingu.ToString() ||
								bodyBrand == Brand.Panania.ToString() ||
								bodyBrand == Brand.Kanji.ToString() ||
								bodyBrand == Brand.Magura.ToString();
									
							// Inline engines get the L midpipe and V engines the single V midpipe,
							// both in the body's brand.
							switch (distribution)
							{
								case Motor.Distributions.L4:
								case Motor.Distributions.L6:
									midpipeName = rear ? "ExhaustMidpipe_L_rear" : "ExhaustMidpipe_L_skirt";
									midpipeBrand = bodyBrand;
									break;
								case Motor.Distributions.V6:
								case Motor.Distributions.V8:
									midpipeName = rear ? "ExhaustMidpipe_V_single_rear" : "ExhaustMidpipe_V_single_skirt";
									midpipeBrand = bodyBrand;
									break;
							}
							
							if (convertedFromOldFormat)
							{
								baseMufflerName = rear ? "Muffler_SE_rear" : "Muffler_SE_skirt";
							}
							else
							{
								baseMufflerName = rear ? "Muffler_rear" : "Muffler_skirt";
							}
							
							// The manifold hangs on the motor and is only recorded if it was
							// created.
							ExhaustManifold manifold = VFactory.Instance.CreatePart("ExhaustManifold", carburetorName, autoClutch) as ExhaustManifold;
							if (manifold != null)
							{
								manifold.parentSerial = motorId;
								VProp prop = manifold.GetProp();
								this.saveManager.SetByteArray(string.Format("{0}.{1}", id, manifold.serial.ToString()), prop.Serialize());
								carKeysToAdd.Add(manifold.serial.ToString());
								
								GameObject.Destroy(manifold.gameObject);
							}
							
							// The midpipe hangs on the body. The muffler hangs on the midpipe's
							// serial at mount point "MufflerMountR" and shares the midpipe brand.
							ExhaustMidpipe midpipe = VFactory.Instance.CreatePart("ExhaustMidpipe", midpipeName, midpipeBrand) as ExhaustMidpipe;
							Muffler muffler = VFactory.Instance.CreatePart("Muffler", baseMufflerName, midpipeBrand) as Muffler;
							
							if (midpipe != null)
							{
								midpipe.parentSerial = bodyId;
								VProp mProp = midpipe.GetProp();
								this.saveManager.SetByteArray(string.Format("{0}.{1}", id, midpipe.serial.ToString()), mProp.Serialize());	
								carKeysToAdd.Add(midpipe.serial.ToString());
								
								if (muffler != null)
								{
									muffler.parentSerial = mProp.GetInt("serial", 0);
									muffler.MountPoint = "MufflerMountR";
									VProp mMProp = muffler.GetProp();
									this.saveManager.SetByteArray(string.Format("{0}.{1}", id, muffler.serial.ToString()), mMProp.Serialize());
									carKeysToAdd.Add(muffler.serial.ToString());
								}
								
								GameObject.Destroy(midpipe.gameObject);
								GameObject.Destroy(muffler.gameObject);
							}
							
							foreach (string keyToAdd in carKeysToAdd)
							{
								newCarKeys.Add(keyToAdd);
							}
						}	
					}

					carValue = string.Join(",", newCarKeys.ToArray());
					this.saveManager.SetString(carKey, carValue);
				}	
			}

			// convert stuff in parkings
			{
				// Applies the same exhaust-to-muffler conversion to the garage storage. It needs
				// the garage's binary record that UpdateVersion4 wrote. The scan stops at the
				// first storage entry with no binary data.
				string houseKey = string.Format("{0}.parking.garage", id);
				byte[] houseData = this.saveManager.GetByteArray(houseKey, null);
				
				VProp vData = new VProp();
				vData.Deserialize(houseData);
				
				string houseStorage = vData.GetString("storage", string.Empty);

				keysToRemove.Clear();
				keysToAdd.Clear();
				List<string> storageKeys = new List<string>(houseStorage.Split(','));
				foreach (string sKey in storageKeys)
				{
					string sPartId = string.Format("{0}.{1}", id, sKey);
					byte[] sPartData = this.saveManager.GetByteArray(sPartId, null);
					if (sPartData == null || sPartData.Length == 0)
					{
						break;
					}
					
					VProp sProp = new VProp();
					sProp.Deserialize(sPartData);
					if (sProp.GetString("id", string.Empty) == "Exhaust")
					{
						keysToRemove.Add(sKey);
						this.saveManager.DeleteKey(sPartId);
						
						string sBrand = sProp.GetString("brand", string.Empty);
						bool skirt = sBrand == "Camira" ||
							sBrand == "Buthanbang" || 
							sBrand == "Narnoo";
						string newData = string.Empty;
						if (skirt)
						{
							newData = sProp.GetString("name", string.Empty).Contains("_SE") ? "Muffler_SE_skirt" : "Muffler_skirt";
						}
						else
						{
							newData = sProp.GetString("name", string.Empty).Contains("_SE") ? "Muffler_SE_rear" : "Muffler_rear";
						}
						Muffler muffler = VFactory.Instance.CreatePart("Muffler", newData, sBrand) as Muffler;
						muffler.parentSerial = 0;
						VProp dummyMufflerProp = muffler.GetProp();
						this.saveManager.SetByteArray(string.Format("{0}.{1}", id, muffler.serial.ToString()), dummyMufflerProp.Serialize());
						
						keysToAdd.Add(muffler.serial.ToString());
						
						GameObject.Destroy(muffler.gameObject);
					}
				}
				
				string houseNewFreeSerials = this.saveManager.GetString(string.Format("{0}.{1}", id, "freeSerials"), string.Empty);
				foreach (string keyToRemove in keysToRemove)
				{
					storageKeys.Remove(keyToRemove);
					houseNewFreeSerials = string.Format("{0},{1}", houseNewFreeSerials, keyToRemove);
				}
				this.saveManager.SetString(string.Format("{0}.{1}", id, "freeSerials"), houseNewFreeSerials);
				
				foreach (string key in keysToAdd)
				{
					storageKeys.Add(key);
				}
				string houseNewStorage = string.Join(",", storageKeys.ToArray());
				vData.SetString("storage", houseNewStorage);
				this.saveManager.SetByteArray(houseKey, vData.Serialize());
			}

			// Reloads parking because LoadVersion6 had already loaded the storage as it was before
			// this rewrite.
			ParkingManager.Instance.Load(id);
		}
			
		/// <summary>
		/// Reads the same keys as LoadVersion5 and LoadVersion6.
		/// </summary>
		private void LoadVersion7(string id)
		{
			Driver p = GM.Instance.Player;
			if (p == null)
			{
				return;
			}

			VFactory.Instance.Reset();

			Name = this.saveManager.GetString(id + ".name", string.Empty);
			driveCamera = this.saveManager.GetString(id + ".driveCamera", string.Empty);
			gender = (Gender)this.saveManager.GetInt(id + ".gender", 0);
			skill = (Driver.Skills)this.saveManager.GetInt(id + ".skill", 0);
			skillpoints = this.saveManager.GetInt(id + ".skillpoints", 0);
			racepoints = this.saveManager.GetInt(id + ".racepoints", 0);
			mechanicpoints = this.saveManager.GetInt(id + ".mechanicpoints", 0);
			dealerpoints = this.saveManager.GetInt(id + ".dealerpoints", 0);
			gold = this.saveManager.GetInt(id + ".gold", 0);
			silver = this.saveManager.GetInt(id + ".silver", 0);
			bronze = this.saveManager.GetInt(id + ".bronze", 0);
			time = this.saveManager.GetFloat(id + ".time", 0);
			cameraIndex = this.saveManager.GetInt(id + ".cameraIndex", 0);
			volume = this.saveManager.GetFloat(id + ".volume", 0);
			sfxVolume = this.saveManager.GetFloat(id + ".sfxvolume", 0);
			menuMusicVolume = this.saveManager.GetFloat(id + ".menumusicvolume", 0);
			raceMusicVolume = this.saveManager.GetFloat(id + ".racemusicvolume", 0);

			balance = this.saveManager.GetFloat(id + ".balance", 0);
			autoShifter = this.saveManager.GetInt(id + ".shifter", 0) == 1 ? true : false;
			showedRevision = this.saveManager.GetInt(id + ".showedRevision", 0);
			VisualQualitySettings.fullscreenToggle = this.saveManager.GetInt(id + ".fullscreen", 1);
			
			playerCargoSerial = this.saveManager.GetInt(id + ".playerCargoSerial", 0);
			playerPetrolCanSerial = this.saveManager.GetInt(id + ".playerPetrolCanSerial", 0);
			
			lastMode = this.saveManager.GetString(id + ".lastMode", string.Empty);
			
			friends.Clear();
			string friendsStr = this.saveManager.GetString(id + ".friends", string.Empty);
			if (!string.IsNullOrEmpty(friendsStr))
			{
				friends = new List<string>(friendsStr.Split(','));
			}

			beatenUpRacers.Clear();
			string beatenUpRacersStr = this.saveManager.GetString(id + ".beatenUpRacers", string.Empty);
			if (!string.IsNullOrEmpty(beatenUpRacersStr))
			{
				beatenUpRacers = new List<string>(beatenUpRacersStr.Split(','));
			}

			prizeCars.Clear();
			string prizeCarsStr = this.saveManager.GetString(id + ".prizeCars", string.Empty);
			if (!string.IsNullOrEmpty(prizeCarsStr))
			{
				prizeCars = new List<string>(prizeCarsStr.Split(','));
			}

			places.Clear();
			string placesStr = this.saveManager.GetString(id + ".places", string.Empty);
			if (!string.IsNullOrEmpty(placesStr))
			{
				places = new List<string>(placesStr.Split(','));
			}

			p.RemoveCars();

			PlayerController.KeymapSettings = this.saveManager.GetString(id + ".keymaps", string.Empty);
			VisualQualitySettings.currentQualityLevel = this.saveManager.GetInt(id + ".currentQualityLevel", 0);
			VisualQualitySettings.currentScreenWidth = this.saveManager.GetInt(id + ".currentResolutionWidth", 0);
			VisualQualitySettings.currentScreenHeight = this.saveManager.GetInt(id + ".currentResolutionHeight", 0);
			VisualQualitySettings.currentAntialiasLevel = this.saveManager.GetInt(id + ".currentAntialiasLevel", 0);
			VisualQualitySettings.vSyncToggle = this.saveManager.GetInt(id + ".vSyncToggle", 0);
			VisualQualitySettings.drawDistance = this.saveManager.GetFloat(id + ".drawDistance", 0);

			KeyboardDeadzone = this.saveManager.GetFloat(id + ".k_deadzone", 0);
			JoystickDeadzone = this.saveManager.GetFloat(id + ".j_deadzone", 0);	
			JoystickAxisSensitivity = this.saveManager.GetFloat(id + ".j_sensitivity", 0);

			keyboardSensitivity = this.saveManager.GetFloat(id + ".steering_sensitivity", 0);
			keyboardGamma = this.saveManager.GetFloat(id + ".steering_gamma", 0);

			joystickSensitivity = this.saveManager.GetFloat(id + ".joystick_steering_sensitivity", keyboardSensitivity);
			joystickGamma = this.saveManager.GetFloat(id + ".joystick_steering_gamma", keyboardGamma);

			SteeringSensitivity = keyboardSensitivity;
			SteeringGamma = keyboardGamma;

			string carListStr = this.saveManager.GetString(id + ".carlist", string.Empty);
			if (carListStr != null && carListStr.Length > 0)
			{
				carList = new List<string>(carListStr.Split(','));
			}
			
			ActiveCar = this.saveManager.GetString(id + ".activecar", string.Empty);

			MissionControl.Instance.MissionName = this.saveManager.GetString(id + ".missionName", string.Empty);
			MissionControl.Instance.MissionData = this.saveManager.GetByteArray(id + ".missionData", null);

			UseHShift = this.saveManager.GetInt(id + ".useHShift", 0) == 1 ? true : false; 
			DirectSteering = this.saveManager.GetInt(id + ".directSteering", 0) == 1 ? true : false;
			
			VFactory.Instance.FreeSerials = this.saveManager.GetString(id + ".freeSerials", string.Empty);
			VFactory.Instance.SerialCounter = this.saveManager.GetInt(id + ".serialCounter", 0);
			VFactory.Instance.Version = this.saveManager.GetInt(id + ".factoryVersion", 0);

			garageCounter = this.saveManager.GetInt(id + ".garageCounter", 0);

			ParkingManager.Instance.Load(id);
	
			string resultsStr = this.saveManager.GetString(id + ".results", string.Empty);
			if (resultsStr != null && resultsStr.Length > 0)
			{
				raceList = resultsStr.Split(',');
			}

			bestResults.Clear();

			if (raceList != null)
			{
				foreach (string r in raceList)
				{
					byte[] rData = this.saveManager.GetByteArray(id + "." + r, null);
					if (rData != null && rData.Length > 0)
					{
						VProp rProp = new VProp();
						rProp.Deserialize(rData);

						RaceResult result = new RaceResult();
						result.SetProp(rProp);
						bestResults.Add(result.Key, result);
					}
				}	
			}
		}

		/// <summary>
		/// Only runs for profiles with a non-zero garage counter. It marks Tutorial as completed
		/// and BuyFirstCar as unfinished, except for whichever of them is the current mission.
		/// BuyFirstCar becomes completed when the result stored under
		/// "&lt;Name&gt;.Redland.TimeLap" has a position from 1 to 3. Position 2 completes it,
		/// while 0 or 4 leave it unfinished. Updater's Save(-1) stores these entries.
		/// </summary>
		private void UpdateVersion7(string id)
		{
			MissionControl ctrl = MissionControl.Instance;

			if (Instance.GarageCounter == 0)
			{
				return;
			}
			
			if (ctrl.MissionName != "Tutorial")
			{
				// Mark tutorial as completed.
				Mission.SaveData data = new Mission.SaveData(0, 0, 0, 0, 0f, 0f, Mission.Result.FAILED);
				data.lastResult = Mission.Result.COMPLETED;
				ctrl.completedMissions["Tutorial"] = data;
			}

			if (ctrl.MissionName != "BuyFirstCar")
			{
				Mission.SaveData data = new Mission.SaveData(0, 0, 0, 0, 0f, 0f, Mission.Result.FAILED);
				data.lastResult = Mission.Result.UNFINISHED;
				ctrl.completedMissions["BuyFirstCar"] = data;

				string id1 = Name + ".Redland.TimeLap";
				if (Instance.bestResults.ContainsKey(id1) && Instance.bestResults.ContainsKey(id1))
				{
					RaceResult r1 = Instance.bestResults[id1];
					if (r1.position > 0 && r1.position <= 3)
					{
						// BuyFirstCar mission is completed.
						data.lastResult = Mission.Result.COMPLETED;
						ctrl.completedMissions["BuyFirstCar"] = data;
					}
				}
			}
		}

		/// <summary>
		/// Adds to LoadVersion7 by reading the mission counters, the last mission time and the
		/// completed-mission list. Missing counter keys fall back to the controller's current
		/// values.
		/// </summary>
		private void LoadVersion8(string id)
		{
			Driver p = GM.Instance.Player;
			if (p == null)
			{
				return;
			}

			VFactory.Instance.Reset();

			Name = this.saveManager.GetString(id + ".name", string.Empty);
			driveCamera = this.saveManager.GetString(id + ".driveCamera", string.Empty);
			gender = (Gender)this.saveManager.GetInt(id + ".gender", 0);
			skill = (Driver.Skills)this.saveManager.GetInt(id + ".skill", 0);
			skillpoints = this.saveManager.GetInt(id + ".skillpoints", 0);
			racepoints = this.saveManager.GetInt(id + ".racepoints", 0);
			mechanicpoints = this.saveManager.GetInt(id + ".mechanicpoints", 0);
			dealerpoints = this.saveManager.GetInt(id + ".dealerpoints", 0);
			gold = this.saveManager.GetInt(id + ".gold", 0);
			silver = this.saveManager.GetInt(id + ".silver", 0);
			bronze = this.saveManager.GetInt(id + ".bronze", 0);
			time = this.saveManager.GetFloat(id + ".time", 0);
			cameraIndex = this.saveManager.GetInt(id + ".cameraIndex", 0);
			volume = this.saveManager.GetFloat(id + ".volume", 0);
			sfxVolume = this.saveManager.GetFloat(id + ".sfxvolume", 0);
			menuMusicVolume = this.saveManager.GetFloat(id + ".menumusicvolume", 0);
			raceMusicVolume = this.saveManager.GetFloat(id + ".racemusicvolume", 0);

			balance = this.saveManager.GetFloat(id + ".balance", 0);
			autoShifter = this.saveManager.GetInt(id + ".shifter", 0) == 1 ? true : false;
			showedRevision = this.saveManager.GetInt(id + ".showedRevision", 0);
			VisualQualitySettings.fullscreenToggle = this.saveManager.GetInt(id + ".fullscreen", 1);
			
			playerCargoSerial = this.saveManager.GetInt(id + ".playerCargoSerial", 0);
			playerPetrolCanSerial = this.saveManager.GetInt(id + ".playerPetrolCanSerial", 0);
			
			lastMode = this.saveManager.GetString(id + ".lastMode", string.Empty);
			
			friends.Clear();
			string friendsStr = this.saveManager.GetString(id + ".friends", string.Empty);
			if (!string.IsNullOrEmpty(friendsStr))
			{
				friends = new List<string>(friendsStr.Split(','));
			}

			beatenUpRacers.Clear();
			string beatenUpRacersStr = this.saveManager.GetString(id + ".beatenUpRacers", string.Empty);
			if (!string.IsNullOrEmpty(beatenUpRacersStr))
			{
				beatenUpRacers = new List<string>(beatenUpRacersStr.Split(','));
			}

			prizeCars.Clear();
			string prizeCarsStr = this.saveManager.GetString(id + ".prizeCars", string.Empty);
			if (!string.IsNullOrEmpty(prizeCarsStr))
			{
				prizeCars = new List<string>(prizeCarsStr.Split(','));
			}

			places.Clear();
			string placesStr = this.saveManager.GetString(id + ".places", string.Empty);
			if (!string.IsNullOrEmpty(placesStr))
			{
				places = new List<string>(placesStr.Split(','));
			}

			p.RemoveCars();

			PlayerController.KeymapSettings = this.saveManager.GetString(id + ".keymaps", string.Empty);
			VisualQualitySettings.currentQualityLevel = this.saveManager.GetInt(id + ".currentQualityLevel", 0);
			VisualQualitySettings.currentScreenWidth = this.saveManager.GetInt(id + ".currentResolutionWidth", 0);
			VisualQualitySettings.currentScreenHeight = this.saveManager.GetInt(id + ".currentResolutionHeight", 0);
			VisualQualitySettings.currentAntialiasLevel = this.saveManager.GetInt(id + ".currentAntialiasLevel", 0);
			VisualQualitySettings.vSyncToggle = this.saveManager.GetInt(id + ".vSyncToggle", 0);
			VisualQualitySettings.drawDistance = this.saveManager.GetFloat(id + ".drawDistance", 0);

			KeyboardDeadzone = this.saveManager.GetFloat(id + ".k_deadzone", 0);
			JoystickDeadzone = this.saveManager.GetFloat(id + ".j_deadzone", 0);	
			JoystickAxisSensitivity = this.saveManager.GetFloat(id + ".j_sensitivity", 0);

			keyboardSensitivity = this.saveManager.GetFloat(id + ".steering_sensitivity", 0);
			keyboardGamma = this.saveManager.GetFloat(id + ".steering_gamma", 0);

			joystickSensitivity = this.saveManager.GetFloat(id + ".joystick_steering_sensitivity", keyboardSensitivity);
			joystickGamma = this.saveManager.GetFloat(id + ".joystick_steering_gamma", keyboardGamma);

			SteeringSensitivity = keyboardSensitivity;
			SteeringGamma = keyboardGamma;

			string carListStr = this.saveManager.GetString(id + ".carlist", string.Empty);
			if (carListStr != null && carListStr.Length > 0)
			{
				carList = new List<string>(carListStr.Split(','));
			}
			
			ActiveCar = this.saveManager.GetString(id + ".activecar", string.Empty);

			MissionControl.Instance.MissionName = this.saveManager.GetString(id + ".missionName", string.Empty);
			MissionControl.Instance.MissionData = this.saveManager.GetByteArray(id + ".missionData", null);

			UseHShift = this.saveManager.GetInt(id + ".useHShift", 0) == 1 ? true : false; 
			DirectSteering = this.saveManager.GetInt(id + ".directSteering", 0) == 1 ? true : false;
			
			VFactory.Instance.FreeSerials = this.saveManager.GetString(id + ".freeSerials", string.Empty);
			VFactory.Instance.SerialCounter = this.saveManager.GetInt(id + ".serialCounter", 0);
			VFactory.Instance.Version = this.saveManager.GetInt(id + ".factoryVersion", 0);

			garageCounter = this.saveManager.GetInt(id + ".garageCounter", 0);

			ParkingManager.Instance.Load(id);
	
			string resultsStr = this.saveManager.GetString(id + ".results", string.Empty);
			if (resultsStr != null && resultsStr.Length > 0)
			{
				raceList = resultsStr.Split(',');
			}

			bestResults.Clear();

			if (raceList != null)
			{
				foreach (string r in raceList)
				{
					byte[] rData = this.saveManager.GetByteArray(id + "." + r, null);
					if (rData != null && rData.Length > 0)
					{
						VProp rProp = new VProp();
						rProp.Deserialize(rData);

						RaceResult result = new RaceResult();
						result.SetProp(rProp);
						bestResults.Add(result.Key, result);
					}
				}	
			}

			MissionControl.Instance.raceMissionPoints = saveManager.GetInt(id + ".raceMissionPoints", MissionControl.Instance.raceMissionPoints);
			MissionControl.Instance.triggeredMissions = saveManager.GetInt(id + ".triggeredMissions", MissionControl.Instance.triggeredMissions);
			
			// If lastMissionTime is missing, the mission controller keeps its current value.
			MissionControl.Instance.LastMissionTime = saveManager.GetFloat(id + ".lastMissionTime", MissionControl.Instance.LastMissionTime);

			// Entries are separated by commas. An entry without exactly one ":" is dropped.
			string completedMissions = saveManager.GetString(id + ".completedMissions", string.Empty);
			string[] missionResults = null;
			if (!string.IsNullOrEmpty(completedMissions))
			{
				missionResults = completedMissions.Split(',');
			}

			// Replaces whatever the controller held with the stored entries only.
			MissionControl.Instance.completedMissions.Clear();
			if (missionResults != null)
			{
				foreach (string result in missionResults)
				{
					// Each entry is "<name>:<s;f;sk;to;begin;end;result>". An entry is kept only
					// if all seven fields parse and the result lies between UNFINISHED and TIMEOUT.
					// For example, "Tutorial:1;0;0;0;10.5;80;1" has seven fields.
					string[] savedSegments = result.Split(':');
					int validKeys = 0;
					int totalKeys = 0;

					if (savedSegments.Length == 2)
					{
						string name = savedSegments[0];

						string[] valueArray = savedSegments[1].Split(';');

						Mission.SaveData result2 = new Mission.SaveData(0, 0, 0, 0, 0f, 0f, Mission.Result.FAILED);
						// A value part with any other field count is kept as a skipped mission
						// with skips set to 1. For example, "Old:1;2" becomes SKIPPED with one
						// skip.
						if (valueArray.Length == 7)
						{
							totalKeys++;
							int v = 0;
							if (int.TryParse(valueArray[0], out v))
							{
								result2.successes = v;
								validKeys++;
							}

							totalKeys++;
							if (int.TryParse(valueArray[1], out v))
							{
								result2.fails = v;
								validKeys++;
							}

							totalKeys++;
							if (int.TryParse(valueArray[2], out v))
							{
								result2.skips = v;
								validKeys++;
							}

							totalKeys++;
							if (int.TryParse(valueArray[3], out v))
							{
								result2.timeouts = v;
								validKeys++;
							}

							totalKeys++;
							float f = 0f;
							// Floats are parsed with the invariant culture, which matches the
							// invariant formatting Save uses. For example, "10.5" parses the same
							// under any culture setting.
							if (float.TryParse(valueArray[4], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out f))
							{
								result2.lastBegin = f;
								validKeys++;
							}

							totalKeys++;
							if (float.TryParse(valueArray[5], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out f))
							{
								result2.lastEnd = f;
								validKeys++;
							}

							totalKeys++;
							if (int.TryParse(valueArray[6], out v))
							{
								// A result number outside the UNFINISHED to TIMEOUT range is not
								// counted, so the whole entry is dropped.
								if (v >= (int)Mission.Result.UNFINISHED && v <= (int)Mission.Result.TIMEOUT)
								{
									validKeys++;
									result2.lastResult = (Mission.Result)v;
								}
							}
							else
							{
								// throw away old, incompatible mission save date
							}

							// Only entries where all seven fields parsed are stored. An entry with
							// a bad count, for example, is lost.
							if (validKeys == totalKeys)
							{
								MissionControl.Instance.completedMissions[name] = result2;
							}
						}
						else
						{
							result2.lastResult = Mission.Result.SKIPPED;
							result2.skips = 1;
							MissionControl.Instance.completedMissions[name] = result2;
						}
					}
				}
			}
		}
		
		#endregion

		/// <summary>
		/// Does nothing while the player is busy or without a SaveManager, and needs
		/// GM.Instance.Player. Index -1 means the current profile. It writes the shared keys, the
		/// profile fields, the cars, parking, race results and missions, then flushes everything
		/// once. "selectedIndex" always takes this.Index, even when another index is saved.
		/// </summary>
		public void Save(int index = -1)
		{
			if (GM.Instance.Player.Busy)
			{
				return;
			}

			if (this.saveManager == null)
			{
				return;
			}

			string id = GetProfileID(index);

			// The camera index is forced to 0 before it is written.
			cameraIndex = 0;
			
			// Shared keys without a profile prefix. CheckBuildVersion, currentLang and savedIndex
			// read them.
			this.saveManager.SetString("build.version", GM.VersionNumber);
			this.saveManager.SetString("language", currentLang.ToString());
			this.saveManager.SetInt("selectedIndex", this.Index);

            this.saveManager.SetInt(id + ".showedRevision", showedRevision);
		    // Stamps version 8, so the next LoadProfile reads this profile directly without
		    // migration.
		    this.saveManager.SetInt(id + ".version", this.saveVersion);
		    this.saveManager.SetString(id + ".name", name);
		    this.saveManager.SetString(id + ".driveCamera", Profile.driveCamera);
			this.saveManager.SetInt(id + ".gender", (int)gender);
			this.saveManager.SetInt(id + ".skill", (int)skill);
			this.saveManager.SetInt(id + ".skillpoints", skillpoints);
			this.saveManager.SetInt(id + ".racepoints", racepoints);
			this.saveManager.SetInt(id + ".mechanicpoints", mechanicpoints);
			this.saveManager.SetInt(id + ".dealerpoints", dealerpoints);
			this.saveManager.SetInt(id + ".gold", gold);
            this.saveManager.SetInt(id + ".silver", silver);
			this.saveManager.SetInt(id + ".bronze", bronze);
			this.saveManager.SetFloat(id + ".time", time);
			// Read back only by LoadVersion8. An older loader ignores these keys.
			this.saveManager.SetFloat(id + ".lastMissionTime", MissionControl.Instance.LastMissionTime);
			this.saveManager.SetInt(id + ".raceMissionPoints", MissionControl.Instance.raceMissionPoints);
			this.saveManager.SetInt(id + ".triggeredMissions", MissionControl.Instance.triggeredMissions);
			
			this.saveManager.SetInt(id + ".cameraIndex", cameraIndex);
			this.saveManager.SetFloat(id + ".volume", Profile.volume);
			this.saveManager.SetFloat(id + ".sfxvolume", Profile.sfxVolume);
			this.saveManager.SetFloat(id + ".menumusicvolume", Profile.menuMusicVolume);
			this.saveManager.SetFloat(id + ".racemusicvolume", Profile.raceMusicVolume);
			this.saveManager.SetFloat(id + ".drawDistance", VisualQualitySettings.drawDistance);
			
			this.saveManager.SetFloat(id + ".balance", balance);
			this.saveManager.SetFloat(id + ".petrolInCan", petrolInCan);
			// Lists are joined with commas, so an entry that contains a comma comes back as two
			// entries on load.
			this.saveManager.SetString(id + ".friends", string.Join(",", friends.ToArray()));
			this.saveManager.SetString(id + ".beatenUpRacers", string.Join(",", beatenUpRacers.ToArray()));
			this.saveManager.SetString(id + ".places", string.Join(",", places.ToArray()));
			this.saveManager.SetInt(id + ".shifter", autoShifter ? 1 : 0);
			
			this.saveManager.SetFloat(id + ".k_deadzone", KeyboardDeadzone);
			this.saveManager.SetFloat(id + ".j_deadzone", JoystickDeadzone);
			this.saveManager.SetFloat(id + ".j_sensitivity", JoystickAxisSensitivity);

			this.saveManager.SetFloat(id + ".steering_sensitivity", keyboardSensitivity);
			this.saveManager.SetFloat(id + ".steering_gamma", keyboardGamma);

			this.saveManager.SetFloat(id + ".joystick_steering_sensitivity", joystickSensitivity);
			this.saveManager.SetFloat(id + ".joystick_steering_gamma", joystickGamma);

			this.saveManager.SetString(id + ".missionName", MissionControl.Instance.MissionName);
			this.saveManager.SetByteArray(id + ".missionData", MissionControl.Instance.MissionData);

			this.saveManager.SetString(id + ".freeSerials", VFactory.Instance.FreeSerials);
			this.saveManager.SetInt(id + ".serialCounter", VFactory.Instance.SerialCounter);
			this.saveManager.SetInt(id + ".factoryVersion", VFactory.Instance.Version);
		    this.saveManager.SetInt(id + ".garageCounter", this.garageCounter);
			
			this.saveManager.SetInt(id + ".currentQualityLevel", VisualQualitySettings.currentQualityLevel);
			this.saveManager.SetInt(id + ".currentResolutionWidth", VisualQualitySettings.currentScreenWidth);
			this.saveManager.SetInt(id + ".currentResolutionHeight", VisualQualitySettings.currentScreenHeight);
			this.saveManager.SetInt(id + ".currentAntialiasLevel", VisualQualitySettings.currentAntialiasLevel);
			this.saveManager.SetInt(id + ".vSyncToggle", VisualQualitySettings.vSyncToggle);
			this.saveManager.SetInt(id + ".fullscreen", VisualQualitySettings.fullscreenToggle);
			
			// Keymaps come from PlayerController.CreateSaveData, not from the KeymapSettings
			// string the loaders set.
			this.saveManager.SetString(id + ".keymaps", PlayerController.CreateSaveData());		
			this.saveManager.SetInt(id + ".useHShift", Profile.UseHShift ? 1 : 0);
			this.saveManager.SetInt(id + ".directSteering", Profile.DirectSteering ? 1 : 0);

			this.saveManager.SetInt(id + ".playerCargoSerial", playerCargoSerial);
			this.saveManager.SetInt(id + ".playerPetrolCanSerial", playerPetrolCanSerial);
			
			this.saveManager.SetString(id + ".lastMode", Profile.lastMode);
			
			// Builds the same comma list that string.Join would produce. An empty or null list
			// writes "".
			string prizeCarListStr = string.Empty;
			if (prizeCars != null)
			{
				foreach (string prizeCar in prizeCars)
				{
					prizeCarListStr += (prizeCarListStr.Length == 0 ? prizeCar : "," + prizeCar);
				}
			}
		    this.saveManager.SetString(id + ".prizeCars", prizeCarListStr);
		    
		    string carListStr = string.Empty;
		    if (this.carList != null)
		    {
			    foreach (string car in this.carList)
			    {
				    carListStr += (carListStr.Length == 0 ? car : "," + car);
			    }
		    }
		    // ActiveCar is replaced by the name of the car the player has now, or emptied. A value
		    // set without the player driving that car is therefore not saved.
		    this.ActiveCar = (GM.Instance.Player.car != null) ? GM.Instance.Player.car.Name : string.Empty;
		    this.saveManager.SetString(id + ".carlist", carListStr);
		    this.saveManager.SetString(id + ".activecar", this.ActiveCar);
		    
		    if (GM.Instance.Player.car != null)
		    {
		        // Saves the parts of the car in use through VFactory. Cars that are not in use are
		        // not saved here.
		        VFactory.Instance.Save(GM.Instance.Player.car, false);
		    }

		    ParkingManager.Instance.Save(id);

			string resultsStr = string.Empty;
			// Each result is written under "<id>.<key>" and its key added to the ".results" list.
			// Two results "A" and "B" give ".results" = "A,B", which the loaders use to find them.
			foreach (KeyValuePair<string, RaceResult> pair in bestResults)
			{
				string key = pair.Key;
				RaceResult result = pair.Value;
				this.saveManager.SetByteArray(id + "." + key, result.GetProp().Serialize());
				if (resultsStr.Length > 0)
				{
					resultsStr += ",";
				}
				resultsStr += key;
			}
		    this.saveManager.SetString(id + ".results", resultsStr);

			string completedMissionsStr = string.Empty;
			foreach (KeyValuePair<string, Mission.SaveData> pair in MissionControl.Instance.completedMissions)
			{
				string name = pair.Key;
				Mission.SaveData data = pair.Value;
				if (completedMissionsStr.Length > 0)
				{
					completedMissionsStr += ",";
				}

				// Written with the invariant culture, so 2 successes, 1 fail, no skips or
				// timeouts, a begin of 0.5 and an end of 3 give "2;1;0;0;0.5;3;<result>". The
				// result is the enum's integer value.
				string value = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0};{1};{2};{3};{4};{5};{6}",
					data.successes, 
					data.fails, 
					data.skips, 
					data.timeouts, 
					data.lastBegin, 
					data.lastEnd, 
					(int)data.lastResult);
				completedMissionsStr += string.Format("{0}:{1}", name, value);
			}
			this.saveManager.SetString(id + ".completedMissions", completedMissionsStr);
			
			// Neither ".items" nor ".petrolInCan" remains after a save. UpdateVersion3 moved the
			// item list and the petrol amount into the garage's parking record.
			this.saveManager.DeleteKey(id + ".items");
			this.saveManager.DeleteKey(id + ".petrolInCan");

		    // Save all at once
		    this.saveManager.Save();
		}
	}
}
