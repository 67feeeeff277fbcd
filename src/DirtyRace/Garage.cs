/*
 * Runs the garage game mode: it puts the player's active car on the lift at carPosition, fills a
 * "Storage" child object with the parts held by the garage's parking house, and reacts to string
 * UI, error and car events by switching modes, running repair jobs, buying ads and moving parts
 * between the car and the store. Handlers are subscribed in StartGame and removed in OnDisable.
 * Update runs cursor picking only while the car is in editing mode, and re-aligns the car only
 * while the lift is moving. Changes are persisted through Save, which syncs the parking house's
 * storage list before saving the profile.
 */
using JALVIVIK.Vehicle;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// Garage mode built on Game; player, carPosition and gameCtrl are used here without being
    /// declared, so they come from the base class.
    /// </summary>
    public class Garage : Game
    {
        #region Declaration ***************************************************

        /// <summary>
        /// Passed as the third argument to car.SetPosition every time SetCarPosition places the car
        /// at carPosition.
        /// </summary>
        public float liftHeight = 0.4f;

        /// <summary>
        /// InitGame returns false when this is unassigned, and StartGame, "show_mainicons" and
        /// "garage_small_service" show or hide its game object.
        /// </summary>
        public MainIcons mainIcons;   // Main icons
        /// <summary>
        /// Activated in StartGame and deactivated in ExitGame, so it is visible only while the
        /// garage mode runs.
        /// </summary>
        public GameObject garageMenus;

        //General
        private int numberOfJobs;
        private string newCarName;
        /// <summary>
        /// Key for the garage's parking house. It is used for the parking property, for fuel
        /// transfer and refills, and as the active parking house.
        /// </summary>
        private const string parkingId = "garage";

        /// <summary>
        /// Parent transform for parts held in the store. Detached parts are parented here, and
        /// LoadStore destroys and rebuilds it.
        /// </summary>
        private GameObject storage;  // Storage item dropzone

        //Cursor checking
        private VComp previousComp;
        /// <summary>
        /// Cursor state kept between frames: buttonDown is set on a press over an outlined part,
        /// isDrag once the hit point has moved more than dragLimit since the press, and
        /// buttonDownPosition holds the hit point at press time.
        /// </summary>
        private bool buttonDown;
        private bool isDrag;
        private Vector3 buttonDownPosition;
        /// <summary>
        /// Compared with the world-space distance between raycast hit points. A move of 0.04 from
        /// the press point turns the click into a drag, and a move of 0.02 does not.
        /// </summary>
        private float dragLimit = 0.03f;

        //Visible parts in the cargo dropzone
        List<string> cargoItems;

        //Lift
        private bool isLiftDown;
        /// <summary>
        /// True from a "carlift_moving_*" event until a "carlift_position_*" event. While it is
        /// true, Update calls RePositionCarOnLift every frame.
        /// </summary>
        private bool isLiftMoving = false;
        //Queue of the last jobs
        Queue<int> lastJobs = new Queue<int>();
        #endregion

        #region Properties *********************************************

        /// <summary>
        /// Looked up through ParkingManager on every access rather than cached, so each call works
        /// on whatever house the manager returns for parkingId at that moment.
        /// </summary>
        private ParkingHouse parking {
            get {
                return ParkingManager.Instance.GetParkingHouse(parkingId);
            }
        }

        #endregion


        #region Garage *********************************************

        /// <summary>
        /// Initializes the game
        /// </summary>
        /// <returns></returns>
        public override bool InitGame()
        {
            base.InitGame();
            // mainIcons is required; without it initialisation stops before storage, lift state or
            // buttons are set up.
            if (mainIcons == null)
            {
                return false;
            }

            // Creates the store container only if none exists yet. LoadStore later replaces it
            // with a fresh one when StartGame runs.
            if (storage == null)
            {
                storage = new GameObject("Storage");
                storage.transform.SetParent(this.gameObject.transform, false);
            }

            previousComp = null;

            GM.Instance.Event(GameEventType.GAME, "Balance", string.Empty, 0);

            // The lift starts down and at rest. FinishJob depends on isLiftDown being true before
            // a job can be handed in.
            isLiftDown = true;
            isLiftMoving = false;

            // Buttons are set up before the car is placed; SetCarPosition does nothing while no
            // car or carPosition exists.
            InitButtons();
            SetCarPosition();
            return true;
        }


        /// <summary>
        /// Starts the game
        /// </summary>
        public override void StartGame()
        {
            base.StartGame();

            // Each call to StartGame bumps the garage counter and, further down, adds one skill
            // point.
            Profile.Instance.GarageCounter++;

            GM.Instance.SetMessageBox("MessageBoxGarage");

            // Each subscription here has a matching removal in OnDisable. Calling StartGame twice
            // without an OnDisable in between would attach every handler twice, so each event
            // would be handled twice.
            GM.OnErrorEvent += ProcessErrorEvent;
            GM.OnUIEvent += ProcessUIEvent;
            GM.OnCarEvent += this.ProcessCarEvent;
            CarLogic.OnUpdateEvent += ProcessCarUpdateEvent;

            NotepadStore.onGetItems += GetStoreItems;
            NotepadStore.onDeleteItem += RemoveItemFromStore;
            NotepadStore.onUpdateItems += UpdateItemsFromStorage;

            garageMenus.SetActive(true);

            Profile.Instance.skillpoints++;

            // Marks the garage's house as active before the dump and before any car or fuel is
            // moved into it.
            ParkingManager.Instance.activeParkingHouse = parkingId;
            ParkingManager.Instance.Dump();

            if (player != null)
            {
                GM.Instance.UpdatePlayerProgress();

                // With no active car, the car parked at place "garage_0" becomes the active car.
                // When that place is empty, carName is null and the player stays without a car.
                if (player.car == null)
                {

                    string carName = ParkingManager.Instance.GetCarForPlace("garage_0");
                    ParkingManager.Instance.Dump();

                    if (carName != null)
                    {
                        player.SetActiveCar(carName, false);
                        SetCarPosition();
                    }
                }

                // Also covers a car activated just above. It refreshes materials, places the car
                // on the lift, hides the dashboard, stops AI, and registers the car and its cargo
                // with the garage's parking house.
                if (player.car != null)
                {
                    player.car.UpdateMaterials();
                    SetCarPosition();
                    player.car.gameObject.SetActive(true);
                    player.car.DashCanvas = false;
                    player.AI = AIMode.Stop;

                    ParkingManager.Instance.MoveCarToGarage(player.car.name);

                    parking.TransferCargo();
                }

                // Fuel is transferred to the garage house whether or not a car is active.
                ParkingManager.Instance.TransferFuel(parkingId);

                //Load all parts from Profile 
                LoadStore();

                ParkingManager.Instance.Validate(false);
            }

            // The garage camera is set before the car's edit mode is reset, so the scene opens in
            // Normal mode rather than Editing.
            CameraManager.Instance.SetCamera("Garage", false);

            if (player.car != null)
            {
                player.car.EditMode = CarLogic.MechanicMode.Normal;
            }

            if (mainIcons != null)
            {
                mainIcons.gameObject.SetActive(true);
            }

            GM.Instance.Event(GameEventType.UI, "hide_serviceicons");

            // numberOfJobs is the count of "job" localisation keys minus one, or zero when there
            // are none. With 8 keys it becomes 7, and StartJob then draws job numbers 0 to 6.
            numberOfJobs = 0;
            string[] iList = I18n.Instance.Keys("job");
            if (iList != null)
            {
                numberOfJobs = iList.Length - 1;
            }

            // Runs again here because job, mission and car state may have changed since InitGame.
            InitButtons();

            UpdateMessageHandler();

            MissionControl.Instance.Init();
        }

        /// <summary>
        /// Update the message handling to control which messages will be shown once per update.
        /// </summary>
        private void UpdateMessageHandler()
        {
            // Compares the revision last shown to this profile with the current one, so the dialog
            // below appears only for profiles whose stored revision is below the threshold.
            int showedRev = Profile.Instance.showedRevision;
            int actualRev = GM.CurrentRevision;

            // Check for messages to show to the users.
            // Sets messages to the actual revision number to block further messages.

            // 1st Update with version history.
            int revCheckControls = 3174; // REV 3174
            if (showedRev < revCheckControls)
            {
                GM.Instance.Dialog("Charlie", "check_control_settings", true, 0);
            }

            // The stored revision is overwritten on every call, so after the first garage start
            // the check above compares against the current revision.
            Profile.Instance.showedRevision = actualRev;
        }

        /// <summary>
        /// Exits the game
        /// </summary>
        public override void ExitGame()
        {
            base.ExitGame();

            GM.Instance.Event(GameEventType.UI, "hide_notepad");
            // Saves before the car's mode is reset and before any running job is cancelled.
            Save();

            if (player.car != null)
            {
                player.car.EditMode = CarLogic.MechanicMode.Normal;
            }

            garageMenus.SetActive(false);
            // A job still open on exit is cancelled and cleared, so it does not carry into the
            // next mode.
            if (player.job != null)
            {
                player.job.Cancel();
                player.job = null;
            }
        }

        /// <summary>
        /// Removes exactly the handlers that StartGame added.
        /// </summary>
        private void OnDisable()
        {
            GM.OnErrorEvent -= ProcessErrorEvent;
            GM.OnUIEvent -= ProcessUIEvent;
            GM.OnCarEvent -= this.ProcessCarEvent;
            CarLogic.OnUpdateEvent -= ProcessCarUpdateEvent;

            NotepadStore.onGetItems -= GetStoreItems;
            NotepadStore.onDeleteItem -= RemoveItemFromStore;
            NotepadStore.onUpdateItems -= UpdateItemsFromStorage;
        }


        private void OnDestroy()
        {
            GM.OnGameEvent -= ProcessGameEvent;
        }

        /// <summary>
        /// Checks the cursor while editing and repositions the car while the lift moves
        /// </summary>
        void Update()
        {
            // Does nothing until the player has a car that reports Inited.
            if (player != null && player.car != null && player.car.Inited)
            {
                if (player.car.EditMode == CarLogic.MechanicMode.Editing)
                {
                    CheckCursor();
                }

                // Keeps the car aligned with carPosition while the lift moves; the flag clears
                // once the lift reports a final position.
                if (isLiftMoving)
                {
                    RePositionCarOnLift();
                }
            }
        }

        /// <summary>
        /// Positions the car on the lift after beeing lowerd
        /// </summary>
        private void RePositionCarOnLift()
        {
            // Moves the car toward carPosition in x and z only, keeping its current height so the
            // lift keeps control of y.
            Vector3 carPos = player.car.transform.position;
            Vector3 targetPos = carPosition.position;
            targetPos.y = carPos.y;

            float carRotY = player.car.transform.rotation.eulerAngles.y;
            float targetRotY = carPosition.rotation.eulerAngles.y;

            // The position counts as far only when both x and z are off by more than 0.1. An
            // offset of x 0.5 with z 0.05 fails that test, and the car snaps straight to the
            // target.
            bool isPosFar = Mathf.Abs(carPos.x - targetPos.x) > 0.1f && Mathf.Abs(carPos.z - targetPos.z) > 0.1f;
            bool isRotFar = Mathf.Abs(carRotY - targetRotY) > 0.1f;

            if (isPosFar)
            {
                // Uses Time.deltaTime as the lerp factor. At 60 frames per second that is about
                // 0.017, so each frame covers roughly 1.7% of the remaining distance.
                player.car.transform.position = Vector3.Lerp(carPos, targetPos, Time.deltaTime);
            }
            else
            {
                player.car.transform.position = targetPos;
            }

            if (isRotFar)
            {
                // Only the yaw is blended. The x and z euler angles are read from the car and kept
                // unchanged.
                float newRotY = Mathf.Lerp(carRotY, targetRotY, Time.deltaTime);
                Quaternion rotEuler = Quaternion.Euler(player.car.transform.rotation.eulerAngles.x,
                                                       newRotY,
                                                        player.car.transform.rotation.eulerAngles.z);
                player.car.transform.rotation = rotEuler;
            }
            else
            {
                // Within 0.1 degrees the yaw is set exactly to carPosition's yaw, again keeping
                // the x and z angles.
                Quaternion rotEuler = Quaternion.Euler(player.car.transform.rotation.eulerAngles.x,
                                                       carPosition.rotation.eulerAngles.y,
                                                       player.car.transform.rotation.eulerAngles.z);
                player.car.transform.rotation = rotEuler;
            }
        }
        #endregion


        #region #### PROCESS EVENTS #### ************************

        /// <summary>
        /// Maps the two known error names to message keys; any other name is ignored.
        /// </summary>
        private void ProcessErrorEvent(string eventName, string data)
        {
            switch (eventName)
            {
                case "carlift_warning_moving":
                    GM.Instance.Message("message.carlift_warning_moving");
                    break;
                case "error_lift_init":
                    GM.Instance.Message("message.error_lift_init");
                    break;
            }
        }

        /// <summary>
        /// Procceses the user interface event.
        /// </summary>
        /// <param name="eventName">Event name.</param>
        /// <param name="data">Data.</param>
        private void ProcessUIEvent(string eventName, string data)
        {
            // mission and car are read once, before the switch. Cases that change the active car
            // keep working with this earlier value.
            Mission mission = MissionControl.Instance.Mission;
            CarLogic car = this.player.car;

            switch (eventName)
            {
                case "Time":
                    GM.Instance.Event(GameEventType.UI, "CheckMissionProgress");
                    break;
                case "Walk":
                    Walking();
                    break;
                case "Freeride":
                    Freeride();
                    break;
                // Leaving for the parking mode happens only when the player is not busy and a
                // controller exists. The car is saved, removed, and the garage house is marked
                // active before the switch.
                case "Parking":
                    if (!player.Busy && gameCtrl != null)
                    {
                        // Car must always be saved first to store sell value in profile!!
                        if (player.car != null)
                        {
                            VFactory.Instance.Save(player.car);
                        }

                        player.RemoveCar();

                        ParkingManager.Instance.activeParkingHouse = parkingId;
                        gameCtrl.SwitchMode(GameController.Mode.PARKING);
                    }

                    break;
                case "Race":
                    if (gameCtrl != null)
                    {
                        gameCtrl.SwitchMode(GameController.Mode.RACE);
                    }
                    break;
                case "firstcar":
                    GM.Instance.Dialog("Charlie", "intro1");
                    break;
                // Chooses a dialog by priority: a running job first, then having no car, then the
                // general dialog.
                case "charlie":
                    if (player.job != null)
                    {
                        GM.Instance.Dialog("Charlie", "charlie_finishjob");
                    }
                    else if (car == null)
                    {
                        GM.Instance.Dialog("Charlie", "charlie_car");
                    }
                    else
                    {
                        GM.Instance.Dialog("Charlie", "charlie");
                    }

                    break;
                case "mission_help":
                    if (mission != null)
                        mission.Help();
                    break;
                case "mission_cancel":
                    // InitButtons runs even when there is no mission to cancel.
                    if (mission != null)
                        mission.Cancel();

                    InitButtons();
                    break;
                case "mission_updated":
                    InitButtons();

                    break;
                case "car_intro_help1":
                    GM.Instance.Dialog("Charlie", "charlie_help1");
                    break;
                case "charlie_sellcar":
                    GM.Instance.DialogWithParam<float>("Charlie", "charlie_sellcarinfo", car.SellPrice);
                    break;
                case "race_help":
                    GM.Instance.Dialog("Charlie", "charlie_help2");
                    break;
                case "work_help":
                    GM.Instance.Dialog("Charlie", "charlie_job");
                    break;
                case "fuel_help":
                    GM.Instance.Dialog("Charlie", "charlie_fill_can");
                    break;
                case "charlie_fills_5":
                    // Refills cost 10 for 5 fuel units. A balance of 12 leaves 2 and adds 5 fuel,
                    // while a balance of 9 gets the refusal dialog and no change.
                    if (player.Balance >= 10)
                    {
                        player.Balance -= 10;
                        ParkingManager.Instance.AddFuel(parkingId, 5);
                        GM.Instance.Dialog("Charlie", "charlie_fuel_filled");
                    }
                    else
                    {
                        GM.Instance.Dialog("Charlie", "charlie_no_money_no_fuel");
                    }
                    break;
                case "map":
                    // Saves before the map is shown.
                    Save();
                    GM.Instance.Event(GameEventType.UI, "Show", "Map");
                    break;
                case "getcar":
                    GM.Instance.Dialog("Charlie", "charlie_newspaper");
                    break;
                case "getitem":
                    if (car != null && car.Model == "Wanja")
                    {
                        VComp motor = car.Get("Motor", "Root");
                        VComp part = parking.GetItemFromStore("Engine_V8_SE");
                    }
                    else
                    {
                        GM.Instance.Dialog("Charlie", "charlie_noitem");
                    }

                    break;
                case "job":
                    // StartJob removes the active car and may create a job; the lift is then
                    // reported as down.
                    StartJob();
                    GM.Instance.Event(GameEventType.UI, "carlift_position_down");
                    break;
                case "job_done":
                    FinishJob();
                    GM.Instance.Event(GameEventType.UI, "serviceicons_no_car");
                    break;
                case "job_abandon":
                    AbandonJob();
                    break;
                case "job_tryagain":
                    GM.Instance.Event(GameEventType.UI, "carlift_position_down");
                    break;
                case "charlie_carparking":
                    // Applies only when the player owns at least one car and none is active. It
                    // then also sends "garage_no_service", which this same handler processes.
                    if (player.NumberOfCars > 0 && player.car == null)
                    {
                        GM.Instance.Dialog("Charlie", "charlie_carparking");
                        GM.Instance.Event(GameEventType.UI, "garage_no_service");
                    }
                    break;
                case "job_help":
                    if (player.job != null)
                    {
                        // Asking for the hint sets the job's bonus to zero before the hint dialog
                        // opens.
                        player.job.bonus = 0;
                        GM.Instance.Dialog("Charlie", player.job.hint, false);
                    }
                    break;
                case "store":
                    GM.Instance.ShowItem(0);
                    break;
                case "remove_component":
                    // data must hold a part serial as a decimal integer; int.Parse throws on
                    // anything else.
                    RemoveItemFromCar(int.Parse(data));
                    break;
                case "sell_item":
                    // The store lookup is by serial. A sale credits SellPrice, removes the part
                    // with destroy set to true, saves, and then raises the "sell_part" event.
                    VComp comp = parking.GetItemFromStore(int.Parse(data));

                    if (comp != null)
                    {
                        if (mission == null || (mission != null && mission.AllowToSell(comp, true)))
                        {
                            player.Balance += comp.SellPrice;
                            RemoveItemFromStore(comp, true);
                            Save();

                            GM.Instance.Event(GameEventType.CAR, "sell_part", comp.Id.ToString());
                        }
                    }
                    break;
                case "install_component":
                    // MechanicPoints rises by one per request, whether or not InstallItemToCar
                    // finds a part for the serial.
                    player.MechanicPoints++;
                    InstallItemToCar(int.Parse(data));
                    break;

                case "newspaper_buy_ad":
                    BuyItem(data);
                    break;
                case "car_info":
                    if (car != null)
                        GM.Instance.CreateUI("NotepadCarInfo", 200, true);
                    else
                        GM.Instance.Message("message.no_car");
                    break;
                case "ignition_switch":
                    if (car != null)
                    {
                        Oil oil = (Oil)car.Get("Oil", "Root");
                        OilFilter oilFilter = (OilFilter)car.Get("OilFilter", "Root");
                        Water water = (Water)car.Get("Water", "Root");
                        Radiator radiator = (Radiator)car.Get("Radiator", "Root");
                        // The car starts or stops only if radiator, oil filter, oil and water
                        // parts all exist, and both oil and water amounts are strictly above 3. An
                        // oil amount of exactly 3 gives the cooling dialog instead.
                        if (radiator != null && oilFilter != null && oil != null && oil.Amount > 3 && water != null && water.Amount > 3)
                        {
                            car.Ignition = !car.Ignition;
                        }
                        else
                        {
                            GM.Instance.Dialog("Charlie", "charlie_missing_cooling_no_start");
                        }
                    }

                    break;
                case "garage_no_service":
                    if (car != null)
                    {
                        // Lowers the lift only when a car is present, but refreshes the buttons in
                        // either case.
                        GM.Instance.Event(GameEventType.UI, "carlift_down");
                    }

                    InitButtons();

                    break;
                case "garage_small_service":
                    if (car != null)
                    {
                        // A small service leaves editing mode and hides the main icons; with no
                        // car it plays the fail sound instead.
                        this.player.car.EditMode = CarLogic.MechanicMode.Normal;
                        if (mainIcons != null)
                        {
                            mainIcons.gameObject.SetActive(false);
                        }
                    }
                    else
                    {
                        GM.Instance.Message("message.no_car");
                        AudioManager.Instance.PlaySound("sfx.ui.fail");
                    }

                    break;
                case "carlift_position_up":
                    if (car != null)
                    {
                        // With the lift up the car enters editing mode, which makes Update run
                        // CheckCursor. The lift state is set to up and at rest even when no car
                        // exists.
                        this.player.car.EditMode = CarLogic.MechanicMode.Editing;
                    }
                    else
                    {
                        GM.Instance.Message("message.no_car");
                        AudioManager.Instance.PlaySound("sfx.ui.fail");
                    }

                    isLiftDown = false;
                    isLiftMoving = false;
                    break;
                case "carlift_position_down":
                    // The lift is down and at rest. dynamicCOM is turned back on, after the moving
                    // cases turned it off.
                    isLiftDown = true;
                    isLiftMoving = false;

                    if (car != null)
                    {
                        car.dynamicCOM = true;
                    }

                    break;
                case "show_mainicons":
                    if (mainIcons != null)
                    {
                        mainIcons.gameObject.SetActive(true);
                    }

                    InitButtons();

                    break;
                case "carlift_moving_down":
                    if (car != null)
                    {
                        // Editing ends as soon as the lift starts down. dynamicCOM is off and
                        // isLiftMoving is on, so RePositionCarOnLift runs until
                        // "carlift_position_down" arrives.
                        this.player.car.EditMode = CarLogic.MechanicMode.Normal;
                        car.dynamicCOM = false;
                    }

                    isLiftMoving = true;
                    break;
                case "carlift_moving_up":
                    isLiftMoving = true;
                    if (car != null)
                    {
                        car.dynamicCOM = false;
                    }
                    break;
                case "enable_save":
                    if (data == "true")
                    {
                        Profile.Instance.EnableSave = true;
                        UpdateItemsFromStorage();
                        Save();
                        Profile.Instance.Load();
                        LoadStore();
                    }
                    else
                    {
                        Profile.Instance.EnableSave = false;
                    }

                    break;
                case "skill_upgrade_amateur":
                    break;
                case "skill_upgrade_pro":
                    break;
                case "skill_upgrade_revhead":
                    // Revhead

                    GM.Instance.ShowWindow("RevheadScreen");

                    // Adds the car only if the player is below maxNumberOfCars. It becomes the
                    // active car on the lift when none is active; otherwise it goes to the next
                    // free parking place. The profile is saved in both cases.
                    if (player.CarList.Count < player.maxNumberOfCars)
                    {
                        player.AddCar("MaguraKing");

                        if (player.car == null)
                        {
                            player.SetActiveCar("MaguraKing", false);
                            SetCarPosition();
                            ParkingManager.Instance.MoveCarToGarage("MaguraKing");
                        }
                        else
                        {
                            ParkingManager.Instance.MoveCarToNextFreeParkingPlace("MaguraKing", true);
                        }

                        Profile.Instance.Save(-1);
                    }
                    break;
                case "getfirstcar_start":
                    // Activates the named car and places it. player.car.name is read straight
                    // afterwards, so this relies on SetActiveCar having set player.car.
                    player.SetActiveCar("Walea_77RustyV6_Custom", false);
                    SetCarPosition();
                    ParkingManager.Instance.MoveCarToGarage(player.car.name);

                    InitButtons();
                    break;
            }
        }

        /// <summary>
        /// Processes the car event.
        /// </summary>
        /// <param name="eventName">Event name.</param>
        /// <param name="data">Data.</param>
        private void ProcessCarEvent(string eventName, string data)
        {
            switch (eventName)
            {
                case "Changed":
                    // When the active car changes, it is re-placed on the lift and its dashboard
                    // canvas is hidden.
                    if (player.car != null && carPosition != null)
                    {
                        SetCarPosition();
                        this.player.car.DashCanvas = false;
                    }

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Processes the car update event.
        /// </summary>
        /// <param name="carId">Car identifier.</param>
        /// <param name="value">Value.</param>
        /// <param name="component">Component.</param>
        /// <param name="subsystem">Subsystem.</param>
        public void ProcessCarUpdateEvent(int carId, UpdateCommand command, float value, VComponent component, SubSystem subsystem)
        {
            // Updates for any car other than the active one are ignored, as are all updates while
            // no car is active.
            if (player.car == null || player.car.Id != carId)
            {
                return;
            }

            switch (command)
            {
                case UpdateCommand.Notify:
                    // For the Notify command the float value carries an UpdateValue code, cast
                    // through int.
                    switch ((UpdateValue)(int)value)
                    {
                        case UpdateValue.MotorStart:
                            GM.Instance.Message("message.car_started");
                            break;
                        case UpdateValue.MotorStop:
                            GM.Instance.Message("message.car_stoped");
                            break;
                        case UpdateValue.MotorNotStart:
                            GM.Instance.Message("message.car_not_start");
                            break;
                    }

                    break;
            }
        }

        #endregion

        #region #### PUBLIC METHODS #### ************************

        public void ToggleIgnition()
        {
            // Flips ignition with no part checks, unlike the "ignition_switch" UI case.
            CarLogic car = player.car;
            if (car != null)
            {
                car.Ignition = !car.Ignition;
            }
        }

        #endregion

        #region #### PRIVATE METHODS #### ************************
        /// <summary>
        /// Starts a new job
        /// </summary>
        private void StartJob()
        {
            // Saves first, then moves the active car to the next free parking place, removes it
            // from the player and saves the profile, so the job starts with the lift empty.
            Save();

            // Transfer car from garage to parking
            if (player != null && player.car != null)
            {
                ParkingManager.Instance.MoveCarToNextFreeParkingPlace(player.car.name, true);
            }

            player.RemoveCar();
            Profile.Instance.Save(-1);

            // A new job is drawn only when none is running; with one active, the method only parks
            // the car.
            if (player.job == null)
            {
                player.job = new Job(carPosition);
                // Range with int arguments excludes the upper bound. With numberOfJobs 7, n is
                // between 0 and 6.
                int n = UnityEngine.Random.Range(0, numberOfJobs);

                // Draws again until the job is available for the car and is not among the recent
                // jobs held in lastJobs.
                while (!player.job.IsAvailableForCar("job" + n) || lastJobs.Contains(n))
                {
                    n = UnityEngine.Random.Range(0, numberOfJobs);
                }

                // lastJobs keeps the five most recent job numbers. Adding a sixth drops the
                // oldest, so that job can be drawn again.
                lastJobs.Enqueue(n);
                if (lastJobs.Count > 5)
                {
                    lastJobs.Dequeue();
                }

                // If the job cannot be set, player.job is cleared again, and InitButtons then
                // shows the buttons for having no job.
                if (player.job.Set("job" + n))
                {
                    GM.Instance.Event(GameEventType.UI, "button_hide", "Button_Profile");
                    GM.Instance.Dialog("Charlie", "charlie_job_start");
                }
                else
                {
                    player.job = null;
                }

                InitButtons();

                if (player.job != null)
                {
                    GM.Instance.Event(GameEventType.UI, "button_flash", "MainIcon_Repair");
                }
            }
        }

        /// <summary>
        /// Finishs the job
        /// </summary>
        private void FinishJob()
        {
            if (player.job != null)
            {
                // A job can be handed in only with the lift down; otherwise a dialog asks for it
                // to be lowered and the job stays open.
                if (!isLiftDown)
                {
                    GM.Instance.Dialog("Charlie", "charlie_moveliftdown");

                    InitButtons();
                    return;
                }

                GM.Instance.Event(GameEventType.UI, "button_show", "Button_Profile");
                // A finished job is closed as done, adds 5 mechanic points and is saved before
                // being cleared. An unfinished job stays open, and only the profile button is
                // shown again.
                if (player.job.IsFinished())
                {
                    player.job.Done(true);
                    GM.Instance.Dialog("Charlie", "charlie_goodjob");
                    player.MechanicPoints += 5;
                    Profile.Instance.Save(-1);
                    player.job = null;

                    InitButtons();
                }
                else
                {
                    GM.Instance.Dialog("Charlie", "charlie_jobnotfinished");
                }
            }
        }

        /// <summary>
        /// Abandon job
        /// </summary>
        private void AbandonJob()
        {
            // Expects player.job to be set, as it is when "job_abandon" follows a started job.
            player.job.Done(false);
            Profile.Instance.Load();
            // The penalty of one mechanic point is applied after the profile reload, so it acts on
            // whatever values the reload leaves in place. The store is then rebuilt to match.
            player.MechanicPoints--;
            LoadStore();
            player.job = null;
            InitButtons();

            GM.Instance.Event(GameEventType.UI, "charlie_carparking");
        }

        private void Walking()
        {
            // Does nothing while the player is busy. Any active car is moved into the garage,
            // saved and removed before the mode switches to DRIVE.
            if (!player.Busy)
            {
                if (player.car != null)
                {
                    ParkingManager.Instance.MoveCarToGarage(player.car.name);

                    // Car must always be saved first to store sell value in profile!!
                    if (player.car != null)
                    {
                        VFactory.Instance.Save(player.car);
                    }

                    player.RemoveCar();
                    Profile.Instance.Save(-1);
                }
                gameCtrl.SwitchMode(GameController.Mode.DRIVE);
            }
        }

        private void Freeride()
        {
            // Needs an idle player with a car. The car is removed from the parking manager and
            // stays active for the drive mode.
            if (!player.Busy && player.car != null)
            {
                ParkingManager.Instance.RemoveCar(player.car.name);
                gameCtrl.SwitchMode(GameController.Mode.DRIVE);
            }
        }

        public void RaiseCarLift()
        {
            // Sends the lift request only when a car is present; LowerCarLift follows the same
            // rule.
            if (player.car != null)
            {
                GM.Instance.Event(GameEventType.UI, "carlift_up");
            }
        }

        /// <summary>
        /// Lowers the car lift
        /// </summary>
        public void LowerCarLift()
        {
            if (player.car != null)
            {
                GM.Instance.Event(GameEventType.UI, "carlift_down");
            }
        }

        /// <summary>
        /// Loads the store with new parts
        /// </summary>
        private void LoadStore()
        {
            // Destroys the old container and makes a fresh one, so parts loaded earlier do not
            // remain next to the newly loaded ones.
            if (storage != null)
            {
                Destroy(storage);
            }
            storage = new GameObject("Storage");
            storage.transform.SetParent(this.gameObject.transform, false);

            // The parking house fills the new container from its stored parts.
            parking.LoadStore(storage.transform);
        }

        /// <summary>
        /// Removes item from storage and deletes the item or saves the xml profile
        /// </summary>
        /// <param name="comp">Comp.</param>
        /// <param name="destroy">If set to <c>true</c> destroy.</param>
        private void RemoveItemFromStore(VComp comp, bool destroy = false)
        {
            // destroy defaults to false, which keeps the object in the scene. Installing uses the
            // default, while selling passes true.
            parking.RemoveItemFromStore(comp, destroy);
        }

        /// <summary>
        /// Gets the store items
        /// </summary>
        /// <returns>The store items.</returns>
        /// <param name="componentId">Filtered by component</param>
        public VComp[] GetStoreItems(VComponent componentId = VComponent.All)
        {
            // Filters by component type; the default All returns every stored item. Also handed to
            // NotepadStore as its item source.
            return parking.GetStoreItems(componentId);
        }

        /// <summary>
        /// Updates the items from storage
        /// </summary>
        public void UpdateItemsFromStorage()
        {
            // Passes the current storage container to the parking house. It is called after each
            // part change and before saving when saving is enabled.
            parking.UpdateItemsFromStorage(storage.transform);
        }
        /// <summary>
        /// Removes the item from car.
        /// </summary>
        /// <returns><c>true</c>, if item from car was removed, <c>false</c> otherwise.</returns>
        /// <param name="serial">Serial.</param>
        private bool RemoveItemFromCar(int serial)
        {
            // Looks the part up by serial. The removal is refused when a running job contains
            // neither the part nor its RootParent, or when the mission disallows it.
            VComp comp = VFactory.Instance.GetPart(serial);
            if (comp != null)
            {
                // Check if component belongs to the actual repair job
                if (player.job != null && (!player.job.Contains(comp) && !player.job.Contains(comp.RootParent)))
                {
                    // Good guy Charlie doesn't want you to remove parts outside of your actual job
                    GM.Instance.Dialog("charlie", "cant_remove_item_in_job");
                    return false;
                }

                // Check if component could be removed
                Mission mission = MissionControl.Instance.Mission;
                if (mission != null && !mission.AllowPartToRemove(comp, false))
                {
                    return false;
                }

                // The car is read before Detach, so the car the part was mounted on can be
                // re-initialised afterwards.
                CarLogic car = comp.Car;

                // Detach parents the part under storage. Only on success is the car
                // re-initialised, the part added to the store, the storage synced, the result
                // saved and "remove_part" raised.
                if (comp.Detach(storage.transform, false))
                {
                    if (car != null)
                    {
                        car.Init();
                    }
                    AddItemToStore(comp);
                    UpdateItemsFromStorage();
                    Save();
                    GM.Instance.Event(GameEventType.CAR, "remove_part", comp.Id.ToString());
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Installs the item to car.
        /// </summary>
        /// <param name="serial">Serial.</param>
        private void InstallItemToCar(int serial)
        {
            // Installs the part found by serial. Nothing happens when the serial matches no part.
            VComp comp = VFactory.Instance.GetPart(serial);
            if (comp != null)
            {
                // The part is activated before being attached.
                comp.gameObject.SetActive(true); // At this step the part is inactive and dropped

                // Uses the parent serial and mount point that CheckCursor stored in GM when an
                // empty slot was clicked; both are reset further down after use.
                comp.Attach(GM.installParent, GM.installMountPoint);

                if (comp.Car != null)
                {
                    CarLogic car = comp.Car;
                    bool kick = false;

                    // Decides whether the part's children are shown: None never, All always, Edit
                    // only while the car is in editing mode, Drive only in Normal mode.
                    switch (comp.visualMode)
                    {
                        case VMode.None:
                            kick = false;
                            break;
                        case VMode.All:
                            kick = true;
                            break;
                        case VMode.Edit:
                            kick = car.EditMode == CarLogic.MechanicMode.Editing;
                            break;
                        case VMode.Drive:
                            kick = car.EditMode == CarLogic.MechanicMode.Normal;
                            break;
                    }

                    foreach (VComp child in comp.Parts)
                    {
                        child.Visible3D = kick;
                    }
                    // Re-initialises the car after the part and its children are in place.
                    comp.Car.Init();
                }

                // Removes the part from the store without destroying it, since it now sits on the
                // car.
                RemoveItemFromStore(comp);
                UpdateItemsFromStorage();
                GM.installParent = 0;
                GM.installMountPoint = string.Empty;

                Save();
                GM.Instance.Event(GameEventType.CAR, "install_part", comp.Id.ToString());
            }
        }


        /// <summary>
        /// Creates the item in store.
        /// </summary>
        /// <param name="prefabName">Prefab name.</param>
        /// <param name="brand">Brand.</param>
        /// <param name="Id">Identifier.</param>
        /// <param name="mountPoint">Mount point.</param>
        private void CreateItemInStore(string prefabName, string brand, string Id, float modifier, string mountPoint = "")
        {
            // Creates a part from prefab, brand and Id, applies the modifier, hides it and stores
            // it. An empty mountPoint leaves the part's own mount point as it is.
            VComp comp = VFactory.Instance.CreatePart(Id, prefabName, brand);

            comp.Modifier = modifier;

            if (mountPoint.Length > 0)
            {
                comp.MountPoint = mountPoint;
            }

            comp.Visible3D = false;
            AddItemToStore(comp);
            Save();
        }

        private void CreateItemInStoreByBlueprint(string blueprint, bool setvisibility = false)
        {
            // Builds a part from the blueprint and stores it, with a save after each part.
            VComp comp = VFactory.Instance.LoadFromBlueprint(blueprint);

            AddItemToStore(comp);
            Save();
        }


        /// <summary>
        /// Adds the item to store.
        /// </summary>
        /// <param name="comp">Component.</param>
        private void AddItemToStore(VComp comp)
        {
            // Stores the part under the current storage container through the parking house.
            parking.AddItemToStore(storage.transform, comp);
        }
        /// <summary>
        /// Buies the item.
        /// </summary>
        /// <param name="id">Identifier.</param>
        private void BuyItem(string id)
        {
            // Unknown ad ids are ignored. A price equal to the balance is allowed: a price of 500
            // with a balance of 500 goes through and leaves 0.
            Ad ad = GM.Instance.Newspaper.Get(id);
            if (ad != null)
            {
                if (ad.price > player.Balance)
                {
                    GM.Instance.Message("message.you_dont_have_enough_cash");
                    return;
                }

                switch (ad.category)
                {
                    // Buy a car
                    case Ad.Category.Usedcar:
                    case Ad.Category.Newcar:
                        string carname = ad.items[0];
                        // A car is bought only below maxNumberOfCars and only if AddCar accepts
                        // it. Money is taken only on that success path.
                        if (player.CarList.Count < player.maxNumberOfCars)
                        {
                            if (player.AddCar(carname))
                            {
                                // With no active car, the bought car becomes active and goes on
                                // the lift; a used car is then modified through the newspaper.
                                if (player.car == null)
                                {
                                    player.SetActiveCar(carname, false);
                                    SetCarPosition();
                                    ParkingManager.Instance.MoveCarToGarage(carname);

                                    if (ad.category == Ad.Category.Usedcar)
                                    {
                                        GM.Instance.Newspaper.ModifyCar(player.car);
                                    }
                                }
                                else
                                {
                                    // With a car already active, the new car is parked at the next
                                    // free place. For a used car it is fetched, modified, and then
                                    // passed to RemoveCar by name.
                                    ParkingManager.Instance.MoveCarToNextFreeParkingPlace(carname, true);
                                    if (ad.category == Ad.Category.Usedcar)
                                    {
                                        CarLogic car = player.GetCar(carname);
                                        GM.Instance.Newspaper.ModifyCar(car);
                                        player.RemoveCar(carname);
                                    }
                                }
                                player.Balance -= ad.price;
                                InitButtons();
                                GM.Instance.Event(GameEventType.CAR, "buy_car", ad.items[0]);
                                ad.counter = 5;
                            }
                            else
                            {
                                GM.Instance.Dialog("Seller", "buycar_notvalid");
                            }
                        }
                        else
                        {
                            GM.Instance.Dialog(player.Name, "max_cars_owned");
                        }

                        break;
                    default:
                        //Use blueprint
                        if (ad.blueprints.Length > 0)
                        {
                            foreach (string blueprint in ad.blueprints)
                            {
                                CreateItemInStoreByBlueprint(blueprint, true);
                            }
                        }

                        //Useprefab
                        if (ad.items.Length > 0)
                        {
                            foreach (string item in ad.items)
                            {
                                // Every prefab item from the ad gets ad.model as its Id string,
                                // along with the ad's brand and modifier.
                                CreateItemInStore(item, ad.brand, ad.model.ToString(), ad.modifier);
                                GM.Instance.Event(GameEventType.CAR, "buy_part", item);
                            }
                        }

                        // The price is charged once per ad, however many items it creates.
                        player.Balance -= ad.price;
                        break;
                }
                // The "newspaper_ad_bought" event and the save also run when the car branch
                // refused the purchase, and in every case except a missing ad or too little cash.
                GM.Instance.Event(GameEventType.UI, "newspaper_ad_bought", id);
                Save();
            }
        }

        /// <summary>
        /// Checks if cursor is valid
        /// </summary>
        private void CheckCursor()
        {
            // Runs each frame in editing mode. It outlines the part under the cursor and turns a
            // press and release on the same part into opening that part's item view.
            if (player.car == null || CameraManager.Instance.ActiveCamera == null)
            {
                return;
            }

            // When the click is not valid, any outlined part is cleared and the press is dropped,
            // so a press never survives an invalid frame.
            if (!GM.Instance.IsValidClick)
            {
                if (previousComp != null)
                {
                    previousComp.UseOutline = false;
                    previousComp = null;
                    buttonDown = false;
                }

                return;
            }

            int mask = 0;
            // The mask combines the two layers, so the ray can hit parts that are outlined as well
            // as parts that are not.
            mask |= 1 << LayerMask.NameToLayer("Component");
            mask |= 1 << LayerMask.NameToLayer("Outline");

            RaycastHit hit;
            Ray ray = CameraManager.Instance.ActiveCamera.ScreenPointToRay(Input.mousePosition);
            // The ray stops at 5 units from the camera. A miss clears the outline and the press.
            if (!Physics.Raycast(ray, out hit, 5, mask))
            {
                if (previousComp != null)
                {
                    previousComp.UseOutline = false;
                    previousComp = null;
                    buttonDown = false;
                }

                return;
            }

            Transform rootObj = hit.collider.transform;

            // Drag detection runs only between a press and its release. Once isDrag is set, the
            // release no longer opens the item.
            if (buttonDown && !isDrag)
            {
                float distance = Vector3.Distance(buttonDownPosition, hit.point);
                if (distance > dragLimit)
                {
                    isDrag = true;
                }
            }


            // Climbs from the hit collider to the nearest VComp in its parents. A hit with no
            // VComp above it is treated like a miss.
            VComp comp = rootObj.GetComponentInParent<VComp>(); ;
            if (comp == null)
            {
                if (previousComp != null)
                {
                    previousComp.UseOutline = false;
                    previousComp = null;
                    buttonDown = false;
                }

                return;
            }


            // First hit: outline the part. Same part as before: handle press and release.
            // Different part: drop the old outline unless the button is still held.
            if (previousComp == null)
            {
                previousComp = comp;
                previousComp.UseOutline = true;
            }
            else if (previousComp.serial == comp.serial)
            {
                // A press counts only when the part is already outlined, which it is from the
                // frame that first hovered it.
                if (!buttonDown && Input.GetMouseButtonDown(0))
                {
                    if (comp.UseOutline)
                    {
                        buttonDown = true;
                        buttonDownPosition = hit.point;
                    }
                }
                else if (Input.GetMouseButtonUp(0))
                {
                    if (buttonDown && !isDrag)
                    {
                        comp.UseOutline = false;
                        previousComp = null;
                        // A clicked part with serial 0 has its parent serial and mount point
                        // stored for InstallItemToCar before the item view opens.
                        if (comp.serial == 0)
                        {
                            GM.installParent = comp.parentSerial;
                            GM.installMountPoint = comp.MountPoint;
                        }
                        GM.Instance.ShowItem(comp.serial);
                    }
                    buttonDown = false;
                    isDrag = false;
                }
            }
            else
            {
                if (Input.GetMouseButtonUp(0))
                {
                    buttonDown = false;
                    isDrag = false;
                }

                // While the button is held, the old part keeps its outline and stays previousComp
                // even though the cursor is over another part.
                if (buttonDown)
                {
                    return;
                }
                previousComp.UseOutline = false;
                previousComp = null;
                buttonDown = false;
            }
        }

        /// <summary>
        /// Inits the buttons according to the actual job, mission and car
        /// </summary>
        private void InitButtons()
        {
            if (MissionControl.Instance.Mission != null)
            {
                GM.Instance.Event(GameEventType.UI, "button_enable", "Button_Mission");
                // The mission button flashes unless the mission is one of the two named ones or
                // its info was already shown.
                if (MissionControl.Instance.MissionName != "Tutorial" && MissionControl.Instance.MissionName != "BuyFirstCar"
                    && !MissionControl.Instance.Mission.InfoShown)
                {
                    GM.Instance.Event(GameEventType.UI, "button_flash", "Button_Mission");
                }
            }
            else
            {
                GM.Instance.Event(GameEventType.UI, "button_disable", "Button_Mission");
            }

            if (player.job != null)
            {
                GM.Instance.Event(GameEventType.UI, "button_enable", "MainIcon_Repair");
                GM.Instance.Event(GameEventType.UI, "button_enable", "MainIcon_Storage");
                GM.Instance.Event(GameEventType.UI, "button_enable", "MainIcon_Talk");
                GM.Instance.Event(GameEventType.UI, "button_enable", "MainIcon_Newspaper");
                GM.Instance.Event(GameEventType.UI, "button_enable", "Button_Car");

                GM.Instance.Event(GameEventType.UI, "button_disable", "MainIcon_Parking");
                GM.Instance.Event(GameEventType.UI, "button_disable", "MainIcon_Walk");
                GM.Instance.Event(GameEventType.UI, "button_disable", "MainIcon_Map");
                GM.Instance.Event(GameEventType.UI, "button_disable", "MainIcon_ExitGarage");
            }
            else
            {
                // Without a job, a mission may block all further button changes, leaving the main
                // icons as they were.
                if (MissionControl.Instance.Mission != null && !MissionControl.Instance.Mission.AllowButtons())
                {
                    // Do NOT adjust the buttons if this is a mission which should not show the buttons
                    return;
                }

                if (GM.Instance.Player.car == null)
                {
                    // Without a car, only talk, newspaper, storage, walk and parking stay enabled.
                    GM.Instance.Event(GameEventType.UI, "button_enable", "MainIcon_Talk");
                    GM.Instance.Event(GameEventType.UI, "button_enable", "MainIcon_Newspaper");
                    GM.Instance.Event(GameEventType.UI, "button_enable", "MainIcon_Storage");
                    GM.Instance.Event(GameEventType.UI, "button_enable", "MainIcon_Walk");
                    GM.Instance.Event(GameEventType.UI, "button_enable", "MainIcon_Parking");

                    GM.Instance.Event(GameEventType.UI, "button_disable", "MainIcon_Repair");
                    GM.Instance.Event(GameEventType.UI, "button_disable", "MainIcon_Map");
                    GM.Instance.Event(GameEventType.UI, "button_disable", "MainIcon_ExitGarage");
                    GM.Instance.Event(GameEventType.UI, "button_disable", "Button_Car");

                    //Helptext
                    if (GM.Instance.Player.NumberOfCars > 0)
                    {
                        // One button flashes as a hint, in order of priority: parking if the
                        // player owns a car, talk if the balance is under 500, otherwise the
                        // newspaper. A carless player with 499 and no owned cars gets talk; with
                        // 500 they get the newspaper.
                        GM.Instance.Event(GameEventType.UI, "button_flash", "MainIcon_Parking");
                    }
                    else if (GM.Instance.Player.Balance < 500)
                    {
                        GM.Instance.Event(GameEventType.UI, "button_flash", "MainIcon_Talk");
                    }
                    else
                    {
                        GM.Instance.Event(GameEventType.UI, "button_flash", "MainIcon_Newspaper");
                    }
                }
                else
                {
                    // With a car and no job, all the main buttons are enabled.
                    GM.Instance.Event(GameEventType.UI, "button_enable", "MainIcon_Talk");
                    GM.Instance.Event(GameEventType.UI, "button_enable", "MainIcon_Newspaper");
                    GM.Instance.Event(GameEventType.UI, "button_enable", "MainIcon_Storage");
                    GM.Instance.Event(GameEventType.UI, "button_enable", "MainIcon_Parking");
                    GM.Instance.Event(GameEventType.UI, "button_enable", "MainIcon_Repair");
                    GM.Instance.Event(GameEventType.UI, "button_enable", "MainIcon_Walk");
                    GM.Instance.Event(GameEventType.UI, "button_enable", "MainIcon_Map");
                    GM.Instance.Event(GameEventType.UI, "button_enable", "MainIcon_ExitGarage");
                    GM.Instance.Event(GameEventType.UI, "button_enable", "Button_Car");
                }


            }
        }

        /// <summary>
        /// Sets the car position.
        /// </summary>
        private void SetCarPosition()
        {
            // Places the car at carPosition with liftHeight. It silently does nothing when player,
            // car or carPosition is missing.
            if (player != null && player.car != null && carPosition != null)
            {
                player.car.SetPosition(carPosition.position, carPosition.rotation, liftHeight);
            }
        }

        /// <summary>
        /// Saves the garage
        /// </summary>
        private void Save()
        {
            // Syncs the parking house's storage list before the profile save, so the saved profile
            // includes the current store contents.
            parking.UpdateStorageList();
            Profile.Instance.Save(-1);
        }
        #endregion

    }
}
