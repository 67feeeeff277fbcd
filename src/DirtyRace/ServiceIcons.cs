/*
 * Drives the garage service toolbar, turning groups of buttons on and off from the car-lift
 * position, the player's current car parts and mission limits. OnEnable resets the lift state to
 * Down and reads the car's parts, then subscribes to GM UI events and CarLogic update events,
 * which OnDisable removes again. The lift events move the state field between Down, Moving and Up,
 * and each one recolours the button sets. A close request that arrives while the lift is not down
 * is held in reqClose until the lift reports it is down. SetButtons does nothing while a running
 * mission disallows buttons, and SetManagedUI changes nothing in that case either.
 */
using UnityEngine;
using UnityEngine.UI;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
    public class ServiceIcons : MonoBehaviour
    {
        public Button backButton;
        public Button carliftButton;

        public Sprite raisedIcon;
        public Sprite loweredIcon;

        /// <summary>
        /// Objects hidden while the toolbar is enabled and shown again on disable; null entries are
        /// skipped.
        /// </summary>
        public GameObject[] managedUI;

        public Button[] liftUpSet;
        public Button[] liftDownSet;

        public Button[] sparkSet;
        public Button[] chargeSet;
        public Button[] oilSet;
        public Button[] airSet;

        public GameObject backgroundLayer;
        /// <summary>
        /// Down is the only state in which a motor start enables the spark buttons, and a motor
        /// stop leaves the buttons alone while Moving.
        /// </summary>
        enum State
        {
            Down, Moving, Up
        }

        private Color inactiveColor;
        private Color activeColor;
        private State state;

        /// <summary>
        /// Set when hiding is asked for while the lift is not down, acted on at
        /// carlift_position_down, and cleared in OnEnable.
        /// </summary>
        private bool reqClose;

        /// <summary>
        /// Filled by UpdateComponents; each stays null when there is no car or the car returns no
        /// part under that name.
        /// </summary>
        private Motor motor;
        private Ignition ignition;
        private Battery battery;
        private Tire tire;

        private ServiceIcon activePanel;
        /// <summary>
        /// Assigning a new non-null panel while another is open closes the old one first: a Paint
        /// panel through its OnClick, and any panel by deactivating its object. Assigning null only
        /// drops the reference and does not hide the previous panel.
        /// </summary>
        public ServiceIcon ActivePanel
        {
            get { return activePanel; }
            set
            {
                if (activePanel != null && value != null)
                {
                    if (activePanel.serviceType == ServiceIcon.ServiceType.Paint)
                    {
                        activePanel.OnClick();
                    }
                    activePanel.panel.SetActive(false);
                }

                activePanel = value;

                // The background layer shows only behind non-Paint panels, and with no panel at
                // all it is hidden.
                bool show = (activePanel != null && activePanel.serviceType != ServiceIcon.ServiceType.Paint);
                backgroundLayer.SetActive(show);

                if (MissionControl.Instance.Mission == null || (MissionControl.Instance.Mission != null && MissionControl.Instance.Mission.AllowButtons()))
                {
                    if (value != null)
                    {
                        // While a Paint panel is open, the lift button is locked and dimmed to the
                        // translucent colour.
                        carliftButton.interactable = !(value.serviceType == ServiceIcon.ServiceType.Paint);
                        carliftButton.transform.GetChild(0).GetComponent<Image>().color = value.serviceType == ServiceIcon.ServiceType.Paint ? inactiveColor : activeColor;
                    }   
                    else
                    {
                        carliftButton.interactable = true;
                        carliftButton.transform.GetChild(0).GetComponent<Image>().color = activeColor;
                    }
                }
            }
        }	

        // Use this for initialization
        void Awake()
        {
            // Both colours use the same grey; the inactive one differs only in alpha, 80/255
            // (about 31%) against fully opaque.
            activeColor = new Color(34.0f / 255.0f, 34.0f / 255.0f, 34.0f / 255.0f, 1);
            inactiveColor = new Color(34.0f / 255.0f, 34.0f / 255.0f, 34.0f / 255.0f, 80.0f / 255.0f);

            // Runs the setter with null so the background is hidden and the lift button reset
            // before the first enable; this needs MissionControl.Instance to exist already.
            this.ActivePanel = null;
        }
        void OnEnable() {
            reqClose = false;

            // Each enable assumes the lift starts down. The raised sprite matches the Down state,
            // as in carlift_position_down.
            state = State.Down;
            backButton.interactable = true;
            SetLiftIcon(true);
            SetButtons(liftUpSet, false);
            SetButtons(chargeSet, false);
            SetManagedUI(false);

            if (MissionControl.Instance.Mission == null || (MissionControl.Instance.Mission != null && MissionControl.Instance.Mission.AllowButtons()))
            {
                UpdateComponents();

                if (GM.Instance.Player.car != null)
                {
                    SetButtons(liftDownSet, true);
                    // Charging is offered only when the battery's Modifier is at least its
                    // maxDamage; for example Modifier 1 and maxDamage 1 gives 0 and enables it.
                    SetButtons(chargeSet, battery != null && battery.Modifier - battery.maxDamage >= 0f);
                    SetButtons(airSet, tire != null);
                }
                else
                {
                    SetButtons(liftDownSet, false);
                }
                SetButtons(oilSet, motor != null);

            }

            // Sparks need a running motor (RPM above 0) as well as an ignition.
            SetButtons(sparkSet, (motor != null && ignition != null && (motor.RPM > 0)));


            // Handlers are added last and removed in OnDisable, so repeated enable cycles never
            // stack duplicate subscriptions.
            GM.OnUIEvent += ProcessUIEvent;
            CarLogic.OnUpdateEvent += this.ProcessCarUpdateEvent;
        }

        void OnDisable() {
            GM.OnUIEvent -= ProcessUIEvent;
            CarLogic.OnUpdateEvent -= this.ProcessCarUpdateEvent;
            // Restores the hidden UI and closes any open panel as the toolbar goes away.
            SetManagedUI(true);
            CloseActivePanel();
        }

        /// <summary>
        /// Closes the open panel in the same way as CloseActivePanel. It clears the field directly,
        /// not through the setter, so the background layer and lift button keep their current look.
        /// </summary>
        public void Exit()
        {
            if (activePanel != null)
            {
                if (activePanel.serviceType == ServiceIcon.ServiceType.Paint)
                {
                    activePanel.ClosePaintPanel();
                }
                else
                {
                    activePanel.OnClick();
                }
                activePanel = null;
            }
        }

        public void OnClick()
        {
            CloseActivePanel();
        }

        public void CloseActivePanel()
        {
            if (activePanel != null)
            {
                if (activePanel.serviceType == ServiceIcon.ServiceType.Paint)
                {
                    activePanel.ClosePaintPanel();
                }
                else
                {
                    activePanel.OnClick();
                }
                activePanel = null;
            }
        }

        /// <summary>
        /// Exceptions are swallowed, for example when the lift button has no child or the child has
        /// no Image.
        /// </summary>
        private void SetLiftIcon(bool raisedPic = false)
        {
            try
            {
                carliftButton.transform.GetChild(0).GetComponent<Image>().sprite = (raisedPic) ? raisedIcon : loweredIcon;
            }
            catch
            {
            }
        }

        private void ProcessUIEvent(string eventName, string data)
        {
            switch (eventName)
            {
                // With the lift down the toolbar hides at once and the main icons are shown;
                // otherwise hiding waits for carlift_position_down.
                case "garage_no_service":
                    backButton.interactable = false;
                    SetButtons(liftDownSet, false);
                    SetButtons(liftUpSet, false);

                    if (state == State.Down)
                    {
                        this.gameObject.SetActive(false);
                        GM.Instance.Event(GameEventType.UI, "show_mainicons", string.Empty, 0f);
                    }
                    else
                        reqClose = true;
                    break;
                // While the lift travels, every set and the back button are locked.
                case "carlift_moving_up":
                    state = State.Moving;
                    backButton.interactable = false;
                    SetButtons(liftUpSet, false);
                    SetButtons(liftDownSet, false);
                    SetButtons(sparkSet, false);
                    SetButtons(chargeSet, false);
                    SetButtons(oilSet, false);
                    SetButtons(airSet, false);

                    break;
                case "carlift_moving_down":
                    state = State.Moving;
                    backButton.interactable = false;
                    SetButtons(liftDownSet, false);
                    SetButtons(liftUpSet, false);
                    SetButtons(sparkSet, false);
                    SetButtons(chargeSet, false);
                    SetButtons(oilSet, false);
                    SetButtons(airSet, false);
                    break;
                // With the car raised only the lift-up set is usable; every service set stays off.
                case "carlift_position_up":
                    state = State.Up;
                    backButton.interactable = true;
                    SetButtons(liftDownSet, false);
                    SetButtons(liftUpSet, true);
                    SetLiftIcon(false);
                    SetButtons(chargeSet, false);
                    SetButtons(oilSet, false);
                    SetButtons(airSet, false);
                    SetButtons(sparkSet, false);
                    break;
                case "carlift_position_down":
                    state = State.Down;
                    backButton.interactable = true;
                    SetButtons(liftUpSet, false);
                    SetButtons(liftDownSet, true);
                    SetLiftIcon(true);

                    // The car may have changed, so the parts are looked up again before the
                    // service sets are re-enabled.
                    UpdateComponents();
                    SetButtons(chargeSet, battery != null && battery.Modifier - battery.maxDamage >= 0f);
                    SetButtons(sparkSet, (motor != null && ignition != null && (motor.RPM > 0)));
                    SetButtons(oilSet, motor != null);
                    SetButtons(airSet, tire != null);
                    
                    // Completes a close requested earlier by garage_no_service or sell_activecar.
                    if (reqClose)
                    {
                        this.gameObject.SetActive(false);
                        GM.Instance.Event(GameEventType.UI, "show_mainicons", string.Empty, 0f);
                    }
                    break;
                case "sell_activecar":
                    // Lowers the lift first and closes on arrival; when the lift is already down
                    // it emits garage_no_service straight away.
                    if (state != State.Down)
                    { 
                        GM.Instance.Event(GameEventType.UI, "carlift_down", string.Empty, 0f);
                        reqClose = true;
                    }
                    else
                    {
                        GM.Instance.Event(GameEventType.UI, "garage_no_service", string.Empty, 0f);
                    }
                    
                    break;
                case "serviceicons_no_car":
                    SetButtons(liftDownSet, false); 
                    SetButtons(liftUpSet, false);
                    SetButtons(sparkSet, false);
                    SetButtons(chargeSet, false);
                    SetButtons(oilSet, false);
                    SetButtons(airSet, false);
                    
                    break;
                case "hide_serviceicons":
                    this.gameObject.SetActive(false);
                    break;
            }
        }

        /// <summary>
        /// Each part is looked up by name under "Root" and cast to its type; with no player car all
        /// four become null.
        /// </summary>
        private void UpdateComponents()
        {
            CarLogic carLogic = null;
            if (GM.Instance.Player.car != null)
            {
                carLogic = GM.Instance.Player.car;
            }

            battery = (Battery)(carLogic == null ? null : carLogic.Get("Battery", "Root"));
            motor = (Motor)(carLogic == null ? null : carLogic.Get("Motor", "Root"));
            ignition = (Ignition)(carLogic == null ? null : carLogic.Get("Ignition", "Root"));
            tire = (Tire)(carLogic == null ? null : carLogic.Get("Tire", "Root"));
        }

        /// <summary>
        /// Reacts only to Notify commands for the player's current car. The float value carries
        /// an UpdateValue code.
        /// </summary>
        public void ProcessCarUpdateEvent(int carId, UpdateCommand command, float value, VComponent component, SubSystem subsystem)
        {
            // Ignores updates for other cars and for every command except Notify.
            if (GM.Instance.Player.car == null || GM.Instance.Player.car.Id != carId) return;
            if (command != UpdateCommand.Notify) return;

            // The float carries an enum code, so it is cast to int first; any fractional part is
            // truncated.
            switch ((UpdateValue)(int)value)
            {
                case UpdateValue.MotorStart:
                    if (state == State.Down)
                    {
                        SetButtons(sparkSet, true);
                    }
                    break;
                case UpdateValue.MotorStop:
                    if (state != State.Moving)
                    {
                        SetButtons(sparkSet, false);
                    }
                    break;
            }
        }

        /// <summary>
        /// A null set is ignored. When the mission disallows buttons nothing changes and buttons
        /// keep their previous state. Each element must be non-null and have a child with an Image,
        /// because both that child and the button's own image are recoloured.
        /// </summary>
        private void SetButtons(Button[] buttonSet, bool flag)
        {
            if (buttonSet == null) return;

            if (MissionControl.Instance.Mission != null && !MissionControl.Instance.Mission.AllowButtons()) return;

            Color c = (flag) ? activeColor : inactiveColor;
            for (int i = 0; i < buttonSet.Length; i++)
            {

                buttonSet[i].interactable = flag;
                buttonSet[i].transform.GetChild(0).GetComponent<Image>().color = c;
                buttonSet[i].image.color = c;

            }
        }

        private void SetManagedUI(bool flag)
        {
            if (MissionControl.Instance.Mission == null || (MissionControl.Instance.Mission != null && MissionControl.Instance.Mission.AllowButtons()))
            {
                if (managedUI != null)
                {
                    foreach (GameObject go in managedUI)
                    {
                        if (go != null)
                            go.SetActive(flag);
                    }
                }
            }
        }
    }
}
