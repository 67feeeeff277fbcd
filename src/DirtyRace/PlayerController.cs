/*
 * Connects the player's driver to Rewired input. Awake registers this component with the driver
 * and subscribes to controller connection events. SetState maps the game state to a Mode, and
 * SetController swaps in the matching IControl, whose ProcessInput runs each FixedUpdate while the
 * component is active. Update routes the menu button to the newest registered handler or opens a
 * menu, and FixedUpdate keeps this object on the player's vehicle. GM UI and car events drive
 * windows, scene changes and refuelling, while connection events reapply or refresh saved keymaps.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Rewired;
using JALVIVIK.Avatar;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
    public sealed partial class PlayerController : MonoBehaviour
    {
        public delegate void MenuButtonHandler();

        private bool isActive;

        public bool IsActive
        {
            get { return isActive; }
            set { isActive = value; }
        }

        /// <summary>
        /// Handlers behave as a stack: when the menu button is pressed, Update invokes only the
        /// last one registered.
        /// </summary>
        private List<MenuButtonHandler> menuButtonHandlers = new List<MenuButtonHandler>();
        public static List<Controller> controllers; // rewired--all known controllers
        /// <summary>
        /// Index into controllers of the controller being edited.
        /// </summary>
        private static int controllerIdx = 0;
        /// <summary>
        /// Hardware identifier of the last selected controller, looked up again by
        /// SetActiveController(0).
        /// </summary>
        private static string lastControllerIdentifier;
        public static Controller currentController; // rewired--the current controller in use
        public static ControllerMap currentControllerMap; // rewired--selected bindings profile's controller bindings
        public static Dictionary<string, ActionElementMap> currentMaps; // rewired--selected bindings profile's user assignable bindings for the current controller
        public static int defaultId = 0; // rewired--which Player object is set as default, 0 is player 1, 1 is player 2
        private static bool walkBindingsAlreadySet = false; // when using joystick, car or walk bindings should be used, each contain partially same keys (when steering wheel is not used)
        /// <summary>
        /// Comma-separated keymap string in the triple format written by CreateSaveData.
        /// </summary>
        private static string keymapSettings = string.Empty;
        /// <summary>
        /// Seller name and price per litre, set by StartBuyingPetrol or the Refuel_pit event and
        /// read by BuyPetrol.
        /// </summary>
        private static string petrolMan;
        private static float pricePerLiter;

        public GameObject vehicle;
        public InfoPanel infoPanel;
        public LocoAvatar avatar;
        private int mufflerIndex = -1;
        private Driver driver;
        public string playerName = "N/A";

        /// <summary>
        /// Assigning the string immediately reparses it and reloads all maps.
        /// </summary>
        public static string KeymapSettings { get { return keymapSettings; } set { keymapSettings = value; ApplySaveData(); } }
        public static string[] KeymapActions
        {
            get
            {
                // Lists bindable actions for the options menu. Keyboards list each axis half under
                // its descriptive name so keys can be set per direction, falling back to the
                // action name when an action has neither. Joysticks list whole actions only.
                // currentController must be set.
                List<String> retVal = new List<string>();
                var actions = ReInput.mapping.UserAssignableActionsInCategory(PlayerController.defaultId, true);
                if (actions != null)
                {
                    foreach (var action in actions)
                    {
                        if (currentController.type == ControllerType.Keyboard)
                        {
                            if (action.positiveDescriptiveName.Length > 0)
                                retVal.Add(action.positiveDescriptiveName);
                            if (action.negativeDescriptiveName.Length > 0)
                                retVal.Add(action.negativeDescriptiveName);
                            if (action.positiveDescriptiveName.Length == 0 && action.negativeDescriptiveName.Length == 0)
                                retVal.Add(action.name);
                        }
                        else
                        {
                            retVal.Add(action.name);
                        }
                    }
                }
                return retVal.ToArray();
            }
        }

        private string menuAction = "Menu";
        private string toggleFPSAction = "ToggleFPS";

        public PlayerController.State state;
        private IControl control;
        private int playerId;
        private Text fpsCounter;

        public static Player playerInput; // rewired; the Player who acts as the person playing game
        public bool autoAcceleration;

        #region MONO

        private void Awake()
        {
            // Links this component to the player's driver, keeps the screen awake, subscribes to
            // Rewired connection events and applies the state set in the inspector.
            driver = GM.Instance.Player;
            playerName = driver.Name;
            driver.controller = this;

            Screen.sleepTimeout = SleepTimeout.NeverSleep;

            if (playerInput == null)
                playerInput = ReInput.players.GetPlayer(PlayerController.defaultId);

            ReInput.ControllerConnectedEvent += OnControllerConnected;
            ReInput.ControllerDisconnectedEvent += OnControllerDisconnected;
            ReInput.ControllerPreDisconnectEvent += OnControllerPreDisconnect;

            SetState(state);

            GameObject go = GameObject.Find("FPSText");
            if (go)
                fpsCounter = go.GetComponent<Text>();
        }

        public void SetState(PlayerController.State newState)
        {
            // PARKING and GARAGE both use the garage control.
            state = newState;
            switch (state)
            {
                case PlayerController.State.MENU:
                    SetController(Mode.Menu);
                    break;

                case PlayerController.State.GARAGE:
                    SetController(Mode.Garage);
                    break;

                case PlayerController.State.WALK:
                    SetController(Mode.Avatar);
                    break;

                case PlayerController.State.DRIVE:
                    SetController(Mode.Car);
                    break;

                case PlayerController.State.PARKING:
                    SetController(Mode.Garage);
                    break;

                case PlayerController.State.HOME:
                    SetController(Mode.Home);
                    break;
            }
        }

        private PlayerController.Mode mode;

        public void SetController(PlayerController.Mode m)
        {
            mode = m;

            switch (mode)
            {
                // Menu mode only records the mode; the previous control object keeps receiving
                // ProcessInput calls.
                case Mode.Menu:
                    break;

                case Mode.Garage:
                    control = new GarageControl(playerInput);
                    break;

                case Mode.Avatar:
                    // The avatar reference is refreshed from the player before its control is
                    // built, and then the walk or steering profile is chosen.
                    avatar = GM.Instance.Player.Avatar;
                    control = new AvatarControl(playerInput, avatar);
                    CheckWalkBindingsAlreadySet();
                    break;

                case Mode.Car:
                    control = new CarControl(playerInput, driver);
                    break;

                case Mode.Home:
                    control = new HomeControl(playerInput);
                    break;
            }
        }

        /// <summary>Determines which bindings should be used in avatar mode -- car or walk bindings.</summary>
        private void CheckWalkBindingsAlreadySet()
        {
            // Acts only in avatar mode. walkBindingsAlreadySet is static and is never cleared
            // here, so once any controller map contains a walking action, later checks choose walk
            // without searching.
            if (mode == Mode.Avatar)
            {
                if (walkBindingsAlreadySet)
                {
                    control.SetProfile("walk");
                    return;
                }
                // check each controller's bindings for walk actions
                foreach (Controller ctrl in PlayerController.controllers)
                {
                    // A map is found for each collected controller; when none holds a walking
                    // action, the avatar is driven by the steering bindings.
                    ControllerMap controllerMap = null;
                    if (ctrl.type == ControllerType.Keyboard)
                        controllerMap = PlayerController.FindKeyboardControllerMap(ctrl);
                    else if (ctrl.type == ControllerType.Joystick)
                        controllerMap = PlayerController.FindJoystickControllerMap(ctrl);
                    if (controllerMap != null)
                    {
                        if (controllerMap.ContainsAction("TurnLeft") || controllerMap.ContainsAction("TurnRight") || controllerMap.ContainsAction("WalkForward") || controllerMap.ContainsAction("WalkBack") || controllerMap.ContainsAction("Run"))
                        {
                            // found
                            walkBindingsAlreadySet = true;
                            break;
                        }
                    }
                }
                if (walkBindingsAlreadySet)
                    control.SetProfile("walk");
                else
                    control.SetProfile("steering");
            }
        }

        public void RegisterMenuButtonHandler(MenuButtonHandler handler)
        {
            menuButtonHandlers.Add(handler);
        }

        public void UnregisterMenuButtonHandler(MenuButtonHandler handler)
        {
            menuButtonHandlers.Remove(handler);
        }

        void OnEnable()
        {
            // Re-enabling restores the driver's stored control profile and subscribes to GM
            // events; OnDisable removes both subscriptions.
            if (control != null && driver != null)
                control.SetProfile(driver.controlProfile);
            GM.OnUIEvent += ProcessUIEvent;
            GM.OnCarEvent += ProcessCarEvent;
            isActive = true;
        }

        void OnDisable()
        {
            GM.OnUIEvent -= ProcessUIEvent;
            GM.OnCarEvent -= ProcessCarEvent;
            isActive = false;
        }

        private void Update()
        {
            if (playerInput == null || control == null)
                return;
            // With no registered handler, and outside a race, the menu button opens the main menu
            // in the garage and the freeride menu anywhere else.
            if (playerInput.GetButtonDown(menuAction))
            {
                if (menuButtonHandlers.Count > 0)
                {
                    menuButtonHandlers[menuButtonHandlers.Count - 1].Invoke();
                }
                else
                {
                    if (!RaceManager.Instance.IsRacing)
                    {
                        if (state != State.GARAGE)
                        {
                            GM.Instance.Event(GameEventType.UI, "Show", "FreerideMenu");
                        }
                        else
                            GM.Instance.Event(GameEventType.UI, "Show", "MainMenu");
                    }
                }
            }
        }

        void FixedUpdate()
        {
            if (playerInput == null || control == null || !isActive)
                return;
            // A tick that toggles the FPS counter skips ProcessInput.
            if (toggleFPSAction != null && playerInput.GetButtonDown(toggleFPSAction))
            {
                if (fpsCounter != null)
                    fpsCounter.enabled = !fpsCounter.enabled;
            }
            else
            {
                control.ProcessInput();
            }

            // follow the vehicle, or look it up when none is set
            if (vehicle != null)
            {
                // Copies the vehicle's position, rotation and scale every physics step.
                gameObject.transform.position = vehicle.transform.position;
                gameObject.transform.rotation = vehicle.transform.rotation;
                gameObject.transform.localScale = vehicle.transform.localScale;
            }
            else
            {
                SetVehicle();
            }
        }
        #endregion // MONO

        /// <summary>
        /// Picks up the player's current car, if there is one; called while no vehicle is set and
        /// when a car Changed event arrives.
        /// </summary>
        private void SetVehicle()
        {
            CarLogic car = GM.Instance.Player.car;
            if (car != null)
                vehicle = car.gameObject;
        }

        void ProcessUIEvent(string eventName, string data)
        {
            switch (eventName)
            {
                case "Popup":
                    if (data == "Quit")
                    {
                        GM.Instance.ShowPopup("common.quit.title", "common.quit.text", "common.quit.no", "common.quit.yes");
                    }
                    break;

                case "GoGarage":
                    {
                        var scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
                        string sceneName = scene.name;
                        // Inside the Redland scene the garage is entered through a game event;
                        // from anywhere else that scene is loaded.
                        if (sceneName == "Redland")
                            GM.Instance.Event(GameEventType.GAME, "Garage", string.Empty);
                        else
                            GM.Instance.LoadLevel("Redland");
                    }
                    break;

                case "Show":
                    switch (data)
                    {
                        case "MainMenu":
                        case "FreerideMenu":
                        case "RaceMenu":
                        case "ChallengeMenu":
                        case "Options":
                        case "Help":
                        case "About":
                        case "Legal":
                        case "CheatMenu":
                            GM.Instance.ShowWindow(data);
                            break;

                        case "ProfileInfo":
                        case "Playerinfo":
                        case "ProgressCard":
                        case "Carinfo":
                        case "Newspaper":
                        case "MissionInfo":
                            GM.Instance.CreateUI(data, 200, true);
                            break;
                    }
                    break;

                case "Hide":
                    switch (data)
                    {
                        case "MainMenu":
                        case "FreerideMenu":
                        case "RaceMenu":
                        case "ChallengeMenu":
                        case "Options":
                        case "Help":
                        case "About":
                        case "Legal":
                        case "CheatMenu":
                            GM.Instance.HideWindow(data);
                            break;

                        case "ProfileInfo":
                            // Closing the profile view also resets the player's active car to the
                            // one stored in the profile, before the UI is destroyed.
                            GM.Instance.Player.SetActiveCar(Profile.Instance.ActiveCar, false, new Vector3(), new Quaternion());
                            GM.Instance.DestroyUI(data);
                            break;

                        case "Playerinfo":
                        case "ProgressCard":
                        case "Carinfo":
                        case "Newspaper":
                        case "MissionInfo":
                            GM.Instance.DestroyUI(data);
                            break;
                    }

                    break;

                case "Go":
                    switch (data)
                    {
                        case "Garage":
                            GM.Instance.LoadLevel("Redland");
                            break;
                    }
                    break;

                case "Cheat":
                    if (data == "DeleteAll")
                    {
                        Profile.Instance.DeleteAll();
                    }
                    break;

                case "refuel_5": BuyPetrol(5f, true); break;
                case "refuel_10": BuyPetrol(10f, true); break;
                // Full refuels offer the whole balance. BuyPetrol caps a car purchase at the
                // tank's free space, and the petrol-can path always charges the full-can price.
                case "refuel_full": BuyPetrol(GM.Instance.Player.Balance, true); break;
                case "refuel_can": BuyPetrol(GM.Instance.Player.Balance, true); break;
                case "Refuel_pit":
                    // Pit refuelling uses a fixed price of 2 per litre, and a default seller name
                    // when the event carries none.
                    PlayerController.petrolMan = data.Length == 0 ? "Charlie" : data;
                    pricePerLiter = 2f;
                    GM.Instance.Dialog(petrolMan, "refuel_pit");
                    break;

                // Pit variants keep the player stopped and open the pitstop dialog after the
                // purchase.
                case "refuel_5_pit": BuyPetrol(5f, false); GM.Instance.Dialog(petrolMan, "pitstop", true, 0.1f); break;
                case "refuel_10_pit": BuyPetrol(10f, false); GM.Instance.Dialog(petrolMan, "pitstop", true, 0.1f); break;
                case "refuel_full_pit": BuyPetrol(GM.Instance.Player.Balance, false); GM.Instance.Dialog(petrolMan, "pitstop", true, 0.1f); break;
                case "refuel_beer_pit": GM.Instance.Dialog(petrolMan, "pitstop", true, 0.1f); break;
                case "refuel_beer":
                    driver.AI = Vehicle.AIMode.Player;
                    break;

                // steering wheel player fix < check bindings for current controller and assume that it's using car bindings not for walking bindings
                case "options_closed":
                    CheckWalkBindingsAlreadySet();
                    break;
            }
        }

        private void ProcessCarEvent(string eventName, string data)
        {
            switch (eventName)
            {
                case "Select":
                    break;

                case "Changed":
                    SetVehicle();
                    break;
            }
        }

        private void OnControllerConnected(ControllerStatusChangedEventArgs args)
        {
            // Loads the saved map matching the new controller, then reapplies the deadzone to
            // every joystick.
            ApplySaveData(args.controllerType, args.controllerId);
            SetJoystickDeadzone();
        }

        private void OnControllerDisconnected(ControllerStatusChangedEventArgs args)
        {
            // Warning: Controller may already be null
        }

        /// <summary>
        /// Runs before the controller is removed, so its current bindings can still be copied into
        /// savedControllerMaps.
        /// </summary>
        private void OnControllerPreDisconnect(ControllerStatusChangedEventArgs args)
        {
            // All Controller data is still valid
            RefreshSaveData(args.controllerType, args.controllerId);
        }
    }
}
