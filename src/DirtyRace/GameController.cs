/*
 * Switches the scene between game modes, each a Game component on its own object, and tunes frame
 * and physics rates from measured frame times. Awake deactivates every assigned mode and hands it
 * this controller; Start chooses the first mode, places the player's car and forces a SwitchMode.
 * SwitchMode exits the running mode, sets player state, car position and camera for the new one,
 * then activates and starts it. Update fills a 100-sample FPS ring buffer that LockFPS reduces to
 * a target frame rate and fixed timestep, and ReleaseFPS clears it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace JALVIVIK.DirtyRace {
	public class GameController : MonoBehaviour {
		public enum Mode { NONE=0, MENU, GARAGE, DRIVE, RACE, PARKING, INTRO, PHOTO, SHOP, HOME };
		public Mode startMode = Mode.DRIVE;

		Mode activeMode = Mode.NONE;

		Mode previousMode = Mode.NONE;

		public Garage  garageMode;						// garage
		public Drive   driveMode;						// main mode
		public Racing  raceMode;
		public ParkingLot parkingMode;
		public ShopMode shopMode;
		public HomeMode homeMode;
		public PhotoMode photoMode;

		public PlayerController player;

		public Cams cams;

		CameraManager CM;

		[SerializeField] Game activeGame;

		string currectScene;


//-- mouse move
		float mouseXPos, mouseYPos;
		float lastMouseMove;
// -- FPS
		static int FPS_MAX_ITEMS = 100;
		float fpsUpdateInterval = 0.01f;			// How often should the number be updated
		float fpsTimeleft = 0f;						// Left time for current interval
		float fpsAccum   = 0f;						// FPS accumulated over the interval
		int   fpsFrames  = 0;						// Frames drawn over the interval
		int   lpsFrames  = 0;						// Logic frame over the interval
		float fps = 0f;
		float lps = 0f;
		float[] fpsList = new float[ FPS_MAX_ITEMS ];
		int fpsListIndex;

//----------------------------
		public Mode ActiveMode 
		{
			get { return activeMode; }
			// Each assignment also stores the mode name in Profile.lastMode and broadcasts
			// ChangeGameMode, including the fallback assignments in SetActiveGame and SwitchMode.
			set 
			{ 
				activeMode = value;
				Profile.lastMode = activeMode.ToString();
				GM.Instance.Event (GameEventType.GAME, "ChangeGameMode", value.ToString ());
			}
		}

		public Mode PreviousMode 
		{
			get { return previousMode; }
		}

		public float FPS 
		{
			get { return fps; }
		}
		
		public float LPS 
		{
			get { return lps; }
		}
//-------
		void Awake () 
		{
			Time.timeScale = 1f;
			AudioManager.Instance.ToggleMuteSFX (false);

			// With NONE as start mode the controller stays inert: no camera manager, mode wiring
			// or FPS setup; the FPS buffer itself is allocated with its field.
			if (startMode == Mode.NONE)
				return;

			CM = CameraManager.Instance;

			// Mode objects start inactive so only the one chosen by SwitchMode runs; the back
			// reference lets each Game call SwitchMode.
			if (driveMode) {
				driveMode.gameObject.SetActive (false);
				driveMode.gameCtrl = this;
			}

			if (raceMode) {
				raceMode.gameObject.SetActive (false);
				raceMode.gameCtrl = this;
			}

			if (garageMode) {
				garageMode.gameObject.SetActive (false);
				garageMode.gameCtrl = this;
			}

			if (parkingMode) {
				parkingMode.gameObject.SetActive (false);
				parkingMode.gameCtrl = this;
			}

			if (photoMode) {
				photoMode.gameObject.SetActive (false);
				photoMode.gameCtrl = this;
			}

			if (shopMode) {
				shopMode.gameObject.SetActive (false);
				shopMode.gameCtrl = this;
			}

			if (homeMode) {
				homeMode.gameObject.SetActive (false);
				homeMode.gameCtrl = this;
			}
			
			GM.Instance.gameController = this;
			CM.SceneCameraSets = cams;

			activeGame = null;

			fpsUpdateInterval = 0.01f; 				// 10 ms
			fpsTimeleft = 0f;						// Left time for current interval
			fpsAccum = 0f;							// FPS accumulated over the interval
			fpsFrames = 0;							// Frames drawn over the interval
			lpsFrames = 0;
			fps = 0f;
			lps = 0f;
			fpsListIndex = 0;
			fpsList = new float[ FPS_MAX_ITEMS ];
		}

		public void OnEnable () 
		{
			GM.OnGameEvent += ProcessGameEvent;
		}

		public void OnDisable () 
		{
			GM.OnGameEvent -= ProcessGameEvent;
		}

		void Start () 
		{
			// A mode requested by GM overrides startMode once and is then reset to NONE so it is
			// not reused.
			if ( GM.Instance.travelToGameMode != Mode.NONE ) {
				startMode = GM.Instance.travelToGameMode;
				GM.Instance.travelToGameMode = Mode.NONE;
			}

			if ( raceMode != null ) 
				RaceManager.Instance.LoadTrack ( raceMode.currentTrackID );

			Scene currentScene = SceneManager.GetActiveScene();

			currectScene = currentScene.name;

			MissionControl.Instance.Init ();

			activeGame = null;
			// For modes without a Game component activeGame stays null, so neither the car is
			// placed nor the switch runs.
			SetActiveGame (startMode);
			if (activeGame != null) {
				GM.Instance.Player.SetActiveCar (Profile.Instance.ActiveCar, true, activeGame.carPosition.position, activeGame.carPosition.rotation);

				// force runs the switch even if activeMode already equals startMode, so the first
				// mode is always started.
				SwitchMode (startMode, true, null, true);
			}
		}

		void Update() 
		{
			// lastMouseMove of 0 treats the first frame as movement; the cursor then hides after
			// more than 10 seconds without movement.
			if ( Input.mousePosition.x != mouseXPos || 
			     Input.mousePosition.y != mouseYPos ||
			     lastMouseMove == 0
			   ) {
				mouseXPos    = Input.mousePosition.x;
				mouseYPos    = Input.mousePosition.y;
				lastMouseMove = Time.time;
				Cursor.visible = true;
			}

			if (lastMouseMove + 10 < Time.time) {
				Cursor.visible = false;
			}

			FpsUpdate();
		}

		void FixedUpdate () 
		{
			//  LOGIC
			lpsFrames++;
		}
		
		/// <summary>
		/// Only picks the component for Start; INTRO leaves activeGame unchanged, and any other
		/// unlisted mode clears it and sets ActiveMode to startMode.
		/// </summary>
		void SetActiveGame (Mode mode) 
		{
			switch (mode) {
				case Mode.GARAGE:    
					activeGame = garageMode;
					break;
				case Mode.DRIVE:
					activeGame = driveMode;
					break;
				case Mode.RACE:
					activeGame = raceMode;
					break;
				case Mode.PARKING:
					activeGame = parkingMode;
					break;
				case Mode.INTRO:
					break;
				case Mode.PHOTO:
					activeGame = photoMode;
					break;
				case Mode.SHOP:
					activeGame = shopMode;
					break;
				case Mode.HOME:
					activeGame = homeMode;
					break;
				default:
					activeGame = null;
					ActiveMode = startMode;
					break;
			}

			GM.Instance.Event(GameEventType.GAME, "Time", GM.Instance.Clock.ToString());
		}

		void DisableAll () 
		{
			if (garageMode && garageMode.gameObject.activeSelf == true) {
				garageMode.gameObject.SetActive (false);
			}

			if (driveMode && driveMode.gameObject.activeSelf == true) {
				driveMode.gameObject.SetActive (false);
			}

			if (raceMode && raceMode.gameObject.activeSelf == true) {
				raceMode.gameObject.SetActive(false);
			}

			if (parkingMode && parkingMode.gameObject.activeSelf == true) {
				parkingMode.gameObject.SetActive(false);
			}

			if (photoMode && photoMode.gameObject.activeSelf == true) {
				photoMode.gameObject.SetActive(false);
			}
			
			if (shopMode && shopMode.gameObject.activeSelf == true) {
				shopMode.gameObject.SetActive(false);
			}

			if (homeMode && homeMode.gameObject.activeSelf == true) {
				homeMode.gameObject.SetActive(false);
			}
		}

		public void SwitchMode (Mode mode, bool repositionCar=true, string data=null, bool force=false) 
		{
			// Repeating the current mode is ignored unless forced; this return and the shop check
			// come before the Loading counter is raised, so they leave it balanced.
			if ( mode == activeMode && !force )
				return ;
			
			if (mode == Mode.SHOP && shopMode != null && data != null) {
				// The shop opens only while the clock is within [open, close): with times 9 and
				// 18, a clock of 18 rejects the switch and nothing changes.
				float[] openTime = shopMode.OpenTimeOfShop(data);
				if (!(GM.Instance.Clock >= openTime[0] && GM.Instance.Clock < openTime[1]))
					return;
			}

			// While Loading is nonzero FpsUpdate stores no samples, so switch stalls do not lower
			// the measured FPS.
			Vehicle.VFactory.Loading++;
			
			// previousMode is taken before the setter broadcasts, and the DRIVE and PARKING
			// branches use it to decide where to place the car or avatar.
			previousMode = ActiveMode;
			ActiveMode = mode;

			// Going to MENU or NONE leaves the current mode object active and running.
			if ( activeGame != null && 
			     mode != Mode.MENU && mode != Mode.NONE && 
			     activeGame.Active == true) {

				activeGame.ExitGame();
				activeGame.gameObject.SetActive(false);

			}

			GM.Instance.Player.VisibleAvatar = false;
			
			switch (mode) {
				case Mode.MENU:
					player.SetState (PlayerController.State.MENU);
					GM.Instance.StopTime ();
					break;
				case Mode.GARAGE:
					Scene scene = SceneManager.GetActiveScene();
					currectScene = scene.name;
					// Outside the Redland scene the level is loaded instead and activeGame keeps
					// its earlier value, so the code after the switch reactivates that earlier
					// mode.
					if (currectScene == "Redland") {
						if (garageMode != null) {
							activeGame = garageMode;
							player.SetState (PlayerController.State.GARAGE);

							if ( repositionCar )
								SetCarPosition(garageMode.carPosition, true);
				
							GM.Instance.Player.Midline = null;

							CM.Init ("Garage", CameraManager.CMMode.Normal, GM.Instance.Player.car);
						}
					} else {
						GM.Instance.LoadLevel("Redland");
					}
					break;
				case Mode.DRIVE:
					if (driveMode != null) {
						activeGame = driveMode;

						// Without a car the player walks, and the avatar is put on the ground at
						// the exit transform of the mode just left; coming from other modes it
						// stays where it is.
						if (GM.Instance.Player.car == null) {
							player.SetState (PlayerController.State.WALK);

							Avatar.LocoAvatar la = GM.Instance.Player.Avatar;
							if (la != null) {
								if (previousMode == Mode.GARAGE) {
									GM.Instance.Player.SetAvatarPosition (TerrainTools.GetGroundPosition (driveMode.carPosition.position), driveMode.carPosition.rotation);

								} else if (previousMode == Mode.PARKING) {
									GM.Instance.Player.SetAvatarPosition (TerrainTools.GetGroundPosition (parkingMode.driveExitPosition.position), parkingMode.driveExitPosition.rotation);

								} else if (previousMode == Mode.SHOP) {
									GM.Instance.Player.SetAvatarPosition (TerrainTools.GetGroundPosition (shopMode.carPosition.position), shopMode.carPosition.rotation);

								} else if (previousMode == Mode.HOME) {
									GM.Instance.Player.SetAvatarPosition (TerrainTools.GetGroundPosition (homeMode.carPosition.position), homeMode.carPosition.rotation);

								}
							}

							GM.Instance.Player.AI = Vehicle.AIMode.Player;
							GM.Instance.Player.Midline = null;

							CM.Init ("Walk", CameraManager.CMMode.Walk, null);

						} else {
							player.SetState (PlayerController.State.DRIVE);

							if (repositionCar) {
								// A requested spawn point is matched by transform name among the
								// alternatives and then cleared even when no name matched; without
								// one, the car moves only when leaving the garage.
								if (!string.IsNullOrEmpty (GM.Instance.travelToCarPosition)) {

									foreach (Transform cp in driveMode.alternativeCarPositions) {
										if (GM.Instance.travelToCarPosition == cp.name) {
											SetCarPosition (cp);
											break;
										}
									}

									GM.Instance.travelToCarPosition = null;
								} else if (previousMode == Mode.GARAGE) {
										SetCarPosition (driveMode.carPosition);
								}
							}

							GM.Instance.Player.AI = Vehicle.AIMode.Player;
							GM.Instance.Player.Midline = null;

							CM.Init ("Race", CameraManager.CMMode.Drive, GM.Instance.Player.car);

							GM.Instance.Player.car.DashCanvas = true;
						}
					}
					break;

				case Mode.RACE:
					if (raceMode != null) {

						RaceManager.Instance.LoadTrack (raceMode.currentTrackID);

						activeGame = raceMode;
						player.SetState (PlayerController.State.DRIVE);

						if ( repositionCar )
							SetCarPosition(raceMode.carPosition);
					
						CM.Init (raceMode.lobbyCamera, CameraManager.CMMode.Normal, GM.Instance.Player.car);
					}
					break;

				case Mode.PARKING:
					if (parkingMode != null) {
						activeGame = parkingMode;
						player.SetState (PlayerController.State.PARKING);

						// The car is moved into the lot, with ignition off and brakes locked, only
						// when arriving from DRIVE.
						if (previousMode == Mode.DRIVE && repositionCar ) 
							SetCarPosition(parkingMode.carPosition, true);

						CM.Init ("Parking", CameraManager.CMMode.Normal, GM.Instance.Player.car);
					}
					break;

				case Mode.PHOTO:
					if (photoMode != null) {
						activeGame = photoMode;

						CM.Init("Photo", CameraManager.CMMode.Normal, GM.Instance.Player.car);
					}
					break;

				case Mode.SHOP:
					if (shopMode != null) {
						if (data != null) {
							shopMode.shopID = data;
						}
						activeGame = shopMode;
						CM.Init("Shop", CameraManager.CMMode.Normal, GM.Instance.Player.car);
					}
					break;

				case Mode.HOME:
					if (homeMode != null) {
						if (data != null) {
							homeMode.homeID = data;
						}
						activeGame = homeMode;
						player.SetState (PlayerController.State.HOME);

						CM.Init ("Home", CameraManager.CMMode.Normal, GM.Instance.Player.car);
					}
					break;
				// NONE and INTRO end here; with activeGame null nothing is activated below.
				default:
					activeGame = null;
					ActiveMode = Mode.NONE;
					break;
			}
			
			GM.Instance.Event (GameEventType.GAME, "GameModeChanged", string.Empty);
			
			if ( activeGame != null &&
			     mode != Mode.MENU &&  mode != Mode.NONE ) {
				
				activeGame.gameObject.SetActive (true);

				// A mode still active, reached after a MENU detour without an exit, is not started
				// a second time.
				if (!activeGame.Active) {
					activeGame.StartGame ();                      // initialization
				}
			}

			MissionControl.Instance.InitMission ();
			Vehicle.VFactory.Loading--;
			GM.Instance.ResetFPS();					// delay LockFPS to next 3 sec
		}

		/// <summary>
		/// stopFlag true switches the ignition off and locks the brakes; false only releases the
		/// brake lock. Without a car nothing happens.
		/// </summary>
		public void SetCarPosition (Transform newPosition, bool stopFlag=false) 
		{
			if (GM.Instance.Player.car != null) {
				if (stopFlag) {
					GM.Instance.Player.car.Ignition = false;
					GM.Instance.Player.car.brakeLock = true;
				} else {
					GM.Instance.Player.car.brakeLock = false;
				}
				GM.Instance.Player.car.SetPosition (newPosition.position, newPosition.rotation, 0f);
        	}
		}

		public void ProcessGameEvent (string eventName, string data) 
		{
			switch (eventName)
			{
				case "StopTime":
					GM.Instance.StopTime ();
				break;
				// Unlocking first lets the frame rate run free, and the LockFPS event posted with
				// time 3 then measures it.
				case "ResetFPS":			// delay LockFPS
					ReleaseFPS();
					GM.Instance.Event(GameEventType.GAME, "LockFPS", "", 3);
					break;
				case "LockFPS":
					LockFPS();
					break;
			}
		}

		/// <summary>
		/// With vSync on the rates are fixed at 80 frames and 50 logic steps. Otherwise, for a
		/// measured 45: floor and clamp give 45, lps is Lerp(20, 50, 0.75) = 42.5, fixedDeltaTime
		/// is about 0.0235 and maximumDeltaTime about 0.094. A measured 10 is raised to 20 and gets
		/// lps 30.
		/// </summary>
		public void LockFPS () 
		{
			if (Profile.VisualQualitySettings.vSyncToggle > 0) {
				fps = 80f;
				lps = 50f;
				Application.targetFrameRate = (int)fps;
				Time.maximumDeltaTime = (4f / lps);
				Time.maximumParticleDeltaTime = (4f / lps);
				Time.fixedDeltaTime = (1f / lps);               // Logic Frames per second
				return;
			}

			// auto detect
			fps = GetCalculatedFPS();

			// GetCalculatedFPS returns 0 when the buffer holds no positive samples, so a forced
			// LockFPS is posted again with time 3.
			if (fps == 0f) {
				// no measurement yet - try again later
				GM.Instance.Event(GameEventType.GAME, "LockFPS", "forced", 3);
				return;
			}

			if (fps < 60f) {
				// limit FPS to 20 - 60 !!!
				fps = Mathf.Clamp( Mathf.Floor(fps), 20f, 60f );			// 20 - 60
				lps = Mathf.Lerp (20f, 50f, (fps / 60f));
			} else {
				fps = 60f;
				lps = 50f;
			}
				
			Application.targetFrameRate = (int)fps;
			Time.maximumDeltaTime = (4f / lps);
			Time.maximumParticleDeltaTime = (4f / lps);
			Time.fixedDeltaTime = (1f / lps);               // Logic Frames per second
		}

		/// <summary>
		/// Clearing the buffer makes the next LockFPS measure only frames rendered after the
		/// release.
		/// </summary>
		public void ReleaseFPS () 
		{
			if (Profile.VisualQualitySettings.vSyncToggle > 0) {
				Application.targetFrameRate = 60;
				Time.fixedDeltaTime = (1f / 60);
			} else {
				Application.targetFrameRate = 80;
				Time.fixedDeltaTime = (1f / 80);
			}

			Time.maximumDeltaTime = 0.33333334f;
			Time.maximumParticleDeltaTime = 0.33333334f;

			for (int i=0; i<FPS_MAX_ITEMS; i++) {
				fpsList[i] = 0;
			}
		}

		/// <summary>
		/// The 0.01 s interval is shorter than most frames, so nearly every frame closes an
		/// interval: a 0.02 s frame gives 1 / 0.02 = 50. The index advances only when a sample is
		/// stored, and the buffer wraps after 100 samples.
		/// </summary>
		private void FpsUpdate () 
		{
			fpsTimeleft -= Time.deltaTime;
			fpsAccum += Time.deltaTime;
			fpsFrames++;

			if ( fpsTimeleft <= 0.0 ) {
				// being a bit dumb, but it works ;)
				float currentFps = fpsFrames / fpsAccum;
				lps = lpsFrames / fpsAccum;					// logic fps

				if (fpsListIndex >= FPS_MAX_ITEMS)
					fpsListIndex = 0;

				if (Vehicle.VFactory.Loading == 0)
					fpsList[ fpsListIndex++ ] = currentFps;				// exclude loading times

				fpsTimeleft = fpsUpdateInterval;
				fpsAccum = 0.0f;
				fpsFrames = 0;
				lpsFrames = 0;
			}
		}

		/// <summary>
		/// The first pass zeroes every sample that is a new running maximum or minimum, so the
		/// buffer itself changes. For samples 50, 60, 55: 50 is both and is zeroed, 60 is zeroed as
		/// the new maximum, and 55 is kept; the average 55 is under 60, so 55 × 0.85 = 46.75 is
		/// returned.
		/// </summary>
		public float GetCalculatedFPS ()
		{
			float maxValue = 0f;
			float minValue = float.MaxValue;
			float avgValue = 0f;
			int   count = 0;
			float sumValue = 0f;

			for (int i=0; i<FPS_MAX_ITEMS; i++) {
				avgValue = fpsList[i];
				if (avgValue > 0) {
					sumValue += avgValue;
					count++;
					if (avgValue >= maxValue) {
						maxValue = avgValue;
						fpsList[i] = 0f;			// exclude in final calculation
					}
					if (avgValue <= minValue) {
						minValue = avgValue;
						fpsList[i] = 0f;			// exclude in final calculation
					}
				}
			}

			// Only when every sample has the same value, which is then used directly; with no
			// samples min and max differ and the result becomes 0.
			if (minValue == maxValue) {					// no fps change
				avgValue = maxValue;
			} else {
				int total = count;
				avgValue = 0;
				count = 0;
				// исключены max и min - что бы не влиялил на результат
				for (int i=0; i<FPS_MAX_ITEMS; i++) {
					if (fpsList[i] != 0) {
						avgValue += fpsList[i];
						count++;
					}
				}

				// If every sample was zeroed as an extreme, the plain average of all samples from
				// the first pass is used.
				if (count > 0)
					avgValue /= count;
				else
					avgValue = (total > 0) ? sumValue / total : 0;
			}

			if (avgValue < 60f && avgValue > 13) {
				avgValue -= avgValue * 0.15f;							// reduce  
			}

			return avgValue;
		}
	}
}
