/*
 * Drives one garage service button and its pop-up panel, with the serviceType field choosing the
 * service it handles: fuel, oil, water, air, wash, paint, body repair, battery or ignition timing.
 * OnClick either opens the panel or closes it. On opening it loads the car's parts and fills the
 * sliders and price labels through UpdateValue. The increment, decrement and change buttons go
 * through ModifyValue, which charges the player's balance, changes the part, then calls
 * UpdateValue again. Most part references (motor, oil, fuel, battery, ignition) are cached by
 * UpdateValue, and ModifyValue skips a service whose cached part is still null. Popup answers and
 * oil-type purchases arrive as UI events from GM while the component is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

namespace JALVIVIK.DirtyRace
{
   public class ServiceIcon : MonoBehaviour
   {
      /// <summary>
      /// Tires found on the four suspension mounts by GetTires; the list is cleared and rebuilt on
      /// every call, so it reflects the car at the last refresh.
      /// </summary>
      private readonly List<Vehicle.Tire> tires = new List<Vehicle.Tire>();
      /// <summary>
      /// Rims collected when the paint panel opens. UpdateValue prices and recolors each one, and
      /// ClosePaintPanel calls ApplyPaintState on each.
      /// </summary>
      private readonly List<Vehicle.Rim> rims = new List<Vehicle.Rim>();

      /// <summary>
      /// Picks the branch taken in UpdateValue and ModifyValue. Lift, Newspaper and Storage have no
      /// case in either switch, so for them only the car lookup, the balance write-back and the
      /// refresh run.
      /// </summary>
      public enum ServiceType
      {
         Fuel,
         Oil,
         Water,
         Air,
         Wash,
         Paint,
         Body,
         Battery,
         Spark,
         Lift,
         Newspaper,
         Storage
      }

      /// <summary>
      /// Full applies air changes to every tire at once. The other four target the single tire at
      /// that corner, which OnChangeTireMode finds through its hub position.
      /// </summary>
      public enum TireMode
      {
         Full,
         FL,
         FR,
         RL,
         RR
      }

      public ServiceType serviceType;
      public GameObject panel;
      public Slider slider;
      public Slider canSlider;

      public Text priceText;
      public Text changePriceText;

      public Text changeNormalOilPriceText;
      public Text changeSportOilPriceText;
      public Text changeRacingOilPriceText;

      public Text changeNormalOilPriceText_inactive;
      public Text changeSportOilPriceText_inactive;
      public Text changeRacingOilPriceText_inactive;

      public GameObject normalOilButton;
      public GameObject sportOilButton;
      public GameObject racingOilButton;

      public GameObject normalOilButton_inactive;
      public GameObject sportOilButton_inactive;
      public GameObject racingOilButton_inactive;

      public Image oilColor;
      public Gradient oilGradient;
      public AnimationCurve oilAlpha;
      public Button airButtonFull;
      public Button airButtonFL;
      public Button airButtonFR;
      public Button airButtonRL;
      public Button airButtonRR;

      public Button airButtonFull_inactive;
      public Button airButtonFL_inactive;
      public Button airButtonFR_inactive;
      public Button airButtonRL_inactive;
      public Button airButtonRR_inactive;

      /// <summary>
      /// Amount passed to ModifyValue by the increment and decrement buttons. UpdateValue
      /// overwrites it with 1 for oil and 0.025 for air; the other services keep the value set on
      /// the component.
      /// </summary>
      public float stepValue;

      public Image carLiftIcon;
      public Image carLiftIconRaised;
      public Image carLiftIconLowered;

      /// <summary>
      /// Fixed prices. The base paint price is charged before rust and extra parts are added, and
      /// stripePrice is added whenever a stripe type other than 0 is chosen.
      /// </summary>
      private float washPrice = 4.99f;
      private float paintPrice = 150f;
      private float stripePrice = 100f;
      /// <summary>
      /// Working copy of the ignition timing. InitIgnitionPanel loads it from the part, and every
      /// allowed step writes it back to the part.
      /// </summary>
      private float timingValue = 1f;

      private Color inactiveColor;
      private Color activeColor;

      #region PaintService Variables
      public Image BodyPaintIconColor;
      public Image StripePaintIconColor;
      public GameObject bodyPaintPanel;
      public GameObject stripePaintPanel;
      public GameObject stripesPanel;
      public GameObject rimPaintPanel;
      /// <summary>
      /// Edited paint selection, seeded from the body by InitPaintPanel and pushed onto the body,
      /// cover, wing and rims each time UpdateValue runs for paint. A rimColor of -1 means no rim
      /// paint is chosen: rims are then not charged, and their saved paint state is reapplied.
      /// </summary>
      public Color bodyColor;
      public Color stripeColor;
      public int stripeType;
      public int rimColor;
      public string brand;
      #endregion

      /// <summary>
      /// Every Hull component on the car, gathered by UpdateValue; ModifyValue repairs these for
      /// the hullRepairPrice computed in that same pass.
      /// </summary>
      private List<Vehicle.VComp> hullList = new List<Vehicle.VComp>();
      private float hullRepairPrice;

      private Vehicle.Oil oil;
      private Vehicle.Motor motor;
      private Vehicle.Water water;
      private Vehicle.Fuel fuel;

      /// <summary>
      /// Whether a tire sits at each corner, set by GetTires from the hub position. Corners without
      /// a tire get an unpressable button and cannot stay selected.
      /// </summary>
      private bool tireFL = false;
      private bool tireFR = false;
      private bool tireRL = false;
      private bool tireRR = false;

      /// <summary>
      /// Mean pressure of the found tires, or 0 when there are none. It is shown on the slider in
      /// Full mode and sent with air events.
      /// </summary>
      private float averagePressure = 0f;

      private Vehicle.Body body;
      private Vehicle.Cover cover;
      private Vehicle.Wing wing;

      /// <summary>
      /// Total price of the current paint selection. Each UpdateValue rebuilds it from zero; it is
      /// shown in the lose-paint popup and charged by PayForPaint.
      /// </summary>
      private float paintFullPrice;

      /// <summary>
      /// Price per liter of the oil type in the car, set by SetOilType from Profile. Top-ups, full
      /// refills and the change price label all use it.
      /// </summary>
      private float oilLiterPrice;

      /// <summary>
      /// Kept so ProcessUIEvent can recognise the lose-paint popup: the event name is matched
      /// against the popup text, and the returned data against the two answer labels.
      /// </summary>
      private string paintPopup_text;
      private string paintPopup_answer_negative;
      private string paintPopup_answer_positive;

      private TireMode tireMode = TireMode.Full;
      /// <summary>
      /// Tire targeted in single-corner mode. It is null in Full mode, or when no tire was found at
      /// that corner.
      /// </summary>
      private Vehicle.Tire selectedTire;

      private Vehicle.Battery battery;

      private Vehicle.Ignition ignition;

      private ServiceIcons serviceIcons;
      private bool nopanelMode = false;
      private bool mouseInside = false;

      /// <summary>
      /// Without a panel this returns before anything else, including the ServiceIcons lookup, so
      /// serviceIcons stays null; later code checks serviceIcons for null before using it.
      /// </summary>
      private void Awake()
      {
         if (panel == null)
            return;

         // Missing references are only logged here; loading continues either way, and the oil and
         // air button setters later read these fields directly.
         if (serviceType == ServiceType.Oil)
         {
            if (oilColor == null)
            {
               Debug.LogWarning("Oil color not set!");
            }

            if (changeNormalOilPriceText == null)
            {
               Debug.LogWarning("changeNormalOilPriceText not set!");
            }

            if (changeSportOilPriceText == null)
            {
               Debug.LogWarning("changeSportOilPriceText not set!");
            }

            if (changeRacingOilPriceText == null)
            {
               Debug.LogWarning("changeRacingOilPriceText not set!");
            }

            if (changeNormalOilPriceText_inactive == null)
            {
               Debug.LogWarning("changeNormalOilPriceText_inactive not set!");
            }

            if (changeSportOilPriceText_inactive == null)
            {
               Debug.LogWarning("changeSportOilPriceText_inactive not set!");
            }

            if (changeRacingOilPriceText_inactive == null)
            {
               Debug.LogWarning("changeRacingOilPriceText_inactive not set!");
            }

            if (normalOilButton == null)
            {
               Debug.LogWarning("normalOilButton not set!");
            }

            if (sportOilButton == null)
            {
               Debug.LogWarning("sportOilButton not set!");
            }

            if (racingOilButton == null)
            {
               Debug.LogWarning("racingOilButton not set!");
            }

            if (normalOilButton_inactive == null)
            {
               Debug.LogWarning("normalOilButton_inactive not set!");
            }

            if (sportOilButton_inactive == null)
            {
               Debug.LogWarning("sportOilButton_inactive not set!");
            }

            if (racingOilButton_inactive == null)
            {
               Debug.LogWarning("racingOilButton_inactive not set!");
            }
         }
         else if (serviceType == ServiceType.Air)
         {
            if (airButtonFull == null)
            {
               Debug.LogWarning("airButtonFull not set!");
            }

            if (airButtonFL == null)
            {
               Debug.LogWarning("airButtonFL not set!");
            }

            if (airButtonFR == null)
            {
               Debug.LogWarning("airButtonFR not set!");
            }

            if (airButtonRL == null)
            {
               Debug.LogWarning("airButtonRL not set!");
            }

            if (airButtonRR == null)
            {
               Debug.LogWarning("airButtonRR not set!");
            }

            if (airButtonFull_inactive == null)
            {
               Debug.LogWarning("airButtonFull_inactive not set!");
            }

            if (airButtonFL_inactive == null)
            {
               Debug.LogWarning("airButtonFL_inactive not set!");
            }

            if (airButtonFR_inactive == null)
            {
               Debug.LogWarning("airButtonFR_inactive not set!");
            }

            if (airButtonRL_inactive == null)
            {
               Debug.LogWarning("airButtonRL_inactive not set!");
            }

            if (airButtonRR_inactive == null)
            {
               Debug.LogWarning("airButtonRR_inactive not set!");
            }
         }

         tires.Clear();
         // The panel starts hidden; OnClick shows it once a car is available.
         panel.SetActive(false);

         // The ServiceIcons owner is taken from the grandparent transform. It tracks which service
         // panel is currently open.
         serviceIcons = transform.parent.parent.gameObject.GetComponent<ServiceIcons>();
      }

      private void OnEnable()
      {
         // Subscribed only while enabled and removed in OnDisable, so a disabled icon receives no
         // popup answers or oil-type events.
         GM.OnUIEvent += ProcessUIEvent;
      }

      private void OnDisable()
      {
         GM.OnUIEvent -= ProcessUIEvent;
      }

      /// <summary>
      /// Toggles the panel. Closing the paint panel is indirect: a popup asks whether to pay for or
      /// drop the preview, and ProcessUIEvent finishes the close. Closing fuel first saves the car
      /// and the parking data. Opening needs a car. It loads paint or ignition state where
      /// relevant, fills the panel through UpdateValue, and marks this icon as the active one.
      /// </summary>
      public void OnClick()
      {
         if (panel.activeSelf)
         {
            if (serviceType == ServiceType.Paint)
            {
               // The popup text carries the current price and also serves as the event name that
               // ProcessUIEvent matches.
               paintPopup_text = "garage.losepaint.text".i18n(paintFullPrice);
               paintPopup_answer_negative = "garage.losepaint.lose".i18n();
               paintPopup_answer_positive = "garage.losepaint.pay".i18n();
               GM.Instance.ShowPopupLocalized("garage.losepaint.title".i18n(), paintPopup_text, paintPopup_answer_negative, paintPopup_answer_positive);
               return;
            }
            else if (serviceType == ServiceType.Fuel)
            {
               // Garage mode saves the player's car; other modes save the car selected in the
               // parking manager.
               JALVIVIK.Vehicle.CarLogic carLogicToSave =
                  GM.Instance.gameController.ActiveMode == GameController.Mode.GARAGE ?
                  GM.Instance.Player.car : ParkingManager.Instance.selectedCar;

               if (carLogicToSave != null)
               {
                  JALVIVIK.Vehicle.VFactory.Instance.Save(carLogicToSave);                  
                  // Fuel moves between the car and the parking house's store, so both are saved
                  // together.
                  ParkingManager.Instance.Save(Profile.Instance.GetProfileID());
               }

               panel.SetActive(false);
               AudioManager.Instance.PlaySound("sfx.ui.whiteClick");
            }
            else
            {
               panel.SetActive(false);
               AudioManager.Instance.PlaySound("sfx.ui.whiteClick");
            }

            if (serviceIcons != null)
               serviceIcons.ActivePanel = null;
         }
         else
         {
            // Opens if the player has a car in garage mode, or if the parking manager has a
            // selected car in any mode.
            if (GM.Instance.gameController.ActiveMode == GameController.Mode.GARAGE && GM.Instance.Player.car != null || ParkingManager.Instance.selectedCar != null)
            {
               if (serviceType == ServiceType.Paint)
               {
                  InitPaintPanel();
               }
               else if (serviceType == ServiceType.Spark)
               {
                  InitIgnitionPanel();
               }

               // UpdateValue runs before the panel is shown, so the sliders, prices and cached
               // parts are ready for the first button press.
               UpdateValue();
               panel.SetActive(true);
               AudioManager.Instance.PlaySound("sfx.ui.whiteClick");
               if (serviceIcons != null)
                  serviceIcons.ActivePanel = this;
            }
         }
      }

      /// <summary>
      /// Increment and decrement each apply one step of stepValue, positive or negative.
      /// </summary>
      public void OnIncrement()
      {
         ModifyValue(stepValue);
      }

      public void OnDecrement()
      {
         ModifyValue(-stepValue);
      }

      /// <summary>
      /// For oil this passes the motor's full capacity, which ModifyValue treats as a full refill
      /// with fresh oil. For water it passes the missing amount, and does nothing when the tank is
      /// full. Other services ignore the change button.
      /// </summary>
      public void OnChange()
      {
         if (serviceType == ServiceType.Oil)
         {
            // Motor is cached here because ModifyValue and the oil-type handlers both read this
            // field.
            motor = (Vehicle.Motor)GM.Instance.Player.car.Get("Motor", "Root");
            if (motor != null)
            {
               ModifyValue(motor.maxOilAmount);
            }
         }
         else if (serviceType == ServiceType.Water)
         {
            water = (Vehicle.Water)GM.Instance.Player.car.Get("Water", "Root");
            if (water != null)
            {
               if (water.Amount < water.maxAmount)
               {
                  ModifyValue(water.maxAmount - water.Amount);
               }
            }
         }
      }

      #region PaintService
      /// <summary>
      /// Copies the car's current body color, stripe type and stripe color into the editable
      /// fields. It puts the body, cover and wing into paint-shop mode and stores each rim's paint
      /// state. rimColor starts at -1, so rims are not charged until a rim color is picked.
      /// </summary>
      private void InitPaintPanel()
      {
         if (GM.Instance.Player.car != null)
         {
            Vehicle.CarLogic logic = GM.Instance.Player.car;
            body = (Vehicle.Body)logic.Get("Body", "ChassisMount");
            // Cover and wing are cleared first, so a car without a body leaves no parts from an
            // earlier open.
            cover = null;
            wing = null;

            if (body != null)
            {
               bodyColor = body.Paintcolor;
               stripeType = body.Stripetype;
               stripeColor = body.Stripecolor;
               rimColor = -1;

               body.BodyMode = Vehicle.PaintMode.Paintshop;
               brand = body.Brand.ToString().ToLower();

               cover = (Vehicle.Cover)logic.Get("Cover", "ChassisMount");
               wing = (Vehicle.Wing)logic.Get("Wing", "ChassisMount");

               if (cover != null)
               {
                  cover.Mode = Vehicle.PaintMode.Paintshop;
               }

               if (wing != null)
               {
                  wing.Mode = Vehicle.PaintMode.Paintshop;
               }
            }

            rims.Clear();
            string[] suspensionMounts = new string[] { "SuspensionMountFL", "SuspensionMountFR", "SuspensionMountRL", "SuspensionMountRR" };
            foreach (string str in suspensionMounts)
            {
               // Each rim found is kept for pricing and recoloring; after its paint state is
               // saved, its dirt and rust are set to 0 while the panel is open.
               Vehicle.Rim rim = (Vehicle.Rim)logic.Get("Rim", str);
               if (rim != null)
               {
                  rims.Add(rim);
                  rim.SavePaintState();
                  rim.Dirt = 0;
                  rim.Rust = 0;
               }
            }
         }
      }

      /// <summary>
      /// Seeds timingValue from the car's ignition, so the slider and the step limits in
      /// ModifyValue start from the current timing. Without a car or an ignition part, the previous
      /// timingValue is kept.
      /// </summary>
      private void InitIgnitionPanel()
      {
         if (GM.Instance.Player.car != null)
         {
            ignition = (Vehicle.Ignition)GM.Instance.Player.car.Get("Ignition", "Root");
            if (ignition != null)
            {
               timingValue = ignition.Timing;
            }
         }
      }

      /// <summary>
      /// Does not change the oil itself; it only opens a dialog keyed by the type name. The
      /// purchase happens in ProcessUIEvent on the change_oiltype_ events.
      /// </summary>
      public void OnChangeOilType(string type)
      {
         GM.Instance.Dialog("Charlie", "charlie_change_oiltype_" + type, true);
      }

      /// <summary>
      /// Replaces the car's oil part. The old part is detached and destroyed, and the car is
      /// reinitialised. A new part of the chosen type is created, filled to the motor's capacity
      /// and attached to the motor's OilMount, then the car is reinitialised again. The caller
      /// takes payment, and motor must already be cached.
      /// </summary>
      private void AddNewOil(Vehicle.Oil.OilType type)
      {
         // A type outside the three cases leaves the asset name empty.
         string assetString = string.Empty;
         switch (type)
         {
            case Vehicle.Oil.OilType.Normal:
               assetString = "Oil";               
               break;
            case Vehicle.Oil.OilType.Sport:
               assetString = "OilSport";
               break;
            case Vehicle.Oil.OilType.Racing:
               assetString = "OilRace";
               break;
         }

         if (oil != null)
         {
            oil.Detach(null);
            Vehicle.VFactory.Instance.DestroyPart(oil, false);
            GM.Instance.Player.car.Init();
            oil = null;
         }

         oil = (Vehicle.Oil)Vehicle.VFactory.Instance.CreatePart("Oil", assetString, "NicoOil");

         if (oil != null)
         {
            // The new oil arrives full, matching the capacity-times-liter price the caller
            // charged.
            oil.Amount = motor.maxOilAmount;
            oil.Attach(motor.serial, "OilMount");
            GM.Instance.Player.car.Init();
            UpdateValue();
         }
      }

      /// <summary>
      /// Keeps the oil buttons and the per-liter price in step with the oil in the car. A type
      /// outside the three cases changes neither.
      /// </summary>
      private void SetOilType(Vehicle.Oil.OilType type)
      {
         switch (type)
         {
            case Vehicle.Oil.OilType.Normal:
               SetOilButton(type);
               oilLiterPrice = Profile.normalOilPrice;
               break;
            case Vehicle.Oil.OilType.Sport:
               SetOilButton(type);
               oilLiterPrice = Profile.sportOilPrice;
               break;
            case Vehicle.Oil.OilType.Racing:
               SetOilButton(type);
               oilLiterPrice = Profile.racingOilPrice;
               break;
         }
      }

      // Sets the correct buttons
      private void SetOilButton(Vehicle.Oil.OilType type)
      {
         // Only the button of the current type shows as active; the other two types show their
         // inactive variants.
         normalOilButton.SetActive(type == Vehicle.Oil.OilType.Normal);
         normalOilButton_inactive.SetActive(!(type == Vehicle.Oil.OilType.Normal));

         sportOilButton.SetActive(type == Vehicle.Oil.OilType.Sport);
         sportOilButton_inactive.SetActive(!(type == Vehicle.Oil.OilType.Sport));

         racingOilButton.SetActive(type == Vehicle.Oil.OilType.Racing);
         racingOilButton_inactive.SetActive(!(type == Vehicle.Oil.OilType.Racing));
      }

      /// <summary>
      /// Ends the paint session, paid or not. Body, cover and wing return to normal mode,
      /// ApplyPaintState runs on each stored rim, and all sub-panels are hidden. The active-panel
      /// slot is cleared only if it still points at this icon.
      /// </summary>
      public void ClosePaintPanel()
      {
         if (body != null)
         {
            body.BodyMode = Vehicle.PaintMode.Normal;
         }

         if (cover != null)
         {
            cover.Mode = Vehicle.PaintMode.Normal;
         }

         if (wing != null)
         {
            wing.Mode = Vehicle.PaintMode.Normal;
         }

         foreach (var rim in rims)
         {
            rim.ApplyPaintState();
         }

         if (bodyPaintPanel != null)
            bodyPaintPanel.SetActive(false);

         if (stripePaintPanel != null)
            stripePaintPanel.SetActive(false);

         if (stripesPanel != null)
            stripesPanel.SetActive(false);

         if (rimPaintPanel != null)
            rimPaintPanel.SetActive(false);

         panel.SetActive(false);
         if (serviceIcons != null && serviceIcons.ActivePanel == this)
            serviceIcons.ActivePanel = null;
      }
      #endregion

      #region AirService
      /// <summary>
      /// Collects the tires on the four suspension mounts, sums their pressure and marks which
      /// corners hold a tire by reading each hub. If the selected corner no longer has a tire, the
      /// mode falls back to Full. Without a player car it returns early, leaving the list empty,
      /// the average at 0 and every flag false, and the buttons are not refreshed.
      /// </summary>
      private void GetTires()
      {
         string[] suspensionMounts = new string[] { "SuspensionMountFL", "SuspensionMountFR", "SuspensionMountRL", "SuspensionMountRR" };
         tires.Clear();

         averagePressure = 0f;
         tireFL = false;
         tireFR = false;
         tireRL = false;
         tireRR = false;

         foreach (string str in suspensionMounts)
         {
            Vehicle.CarLogic logic = GM.Instance.Player.car;
            if (logic == null)
               return;

            Vehicle.Tire temp = (Vehicle.Tire)logic.Get("Tire", str);

            if (temp != null)
            {
               tires.Add(temp);
               // A tire without a hub still counts toward the average but marks no corner.
               averagePressure += temp.Pressure;

               var hub = temp.GetHub();
               if (hub != null)
               {
                  if (hub.IsFront)
                  {
                     if (hub.IsLeft)
                     {
                        tireFL = true;
                     }
                     else
                     {
                        tireFR = true;
                     }
                  }
                  else
                  {
                     if (hub.IsLeft)
                     {
                        tireRL = true;
                     }
                     else
                     {
                        tireRR = true;
                     }
                  }
               }
            }
         }

         // A corner mode stays selected only while that corner still has a tire.
         if (tireMode == TireMode.FL && !tireFL)
         {
            tireMode = TireMode.Full;
         }

         if (tireMode == TireMode.FR && !tireFR)
         {
            tireMode = TireMode.Full;
         }

         if (tireMode == TireMode.RL && !tireRL)
         {
            tireMode = TireMode.Full;
         }

         if (tireMode == TireMode.RR && !tireRR)
         {
            tireMode = TireMode.Full;
         }

         // Example: pressures 0.8, 0.6, 0.7 and 0.5 average to 0.65. With no tires the average is
         // 0 instead of a division by zero.
         averagePressure = tires.Count > 0 ? averagePressure / tires.Count : 0f;
         UpdateAirButtons();
      }

      /// <summary>
      /// Takes the button's mode name; an unknown name keeps the current mode. In a corner mode the
      /// matching tire is found by hub position, so selectedTire stays null if no hub matches that
      /// corner.
      /// </summary>
      public void OnChangeTireMode(string newMode)
      {
         switch (newMode)
         {
            case "Full":
               tireMode = TireMode.Full;
               break;
            case "FL":
               tireMode = TireMode.FL;
               break;
            case "FR":
               tireMode = TireMode.FR;
               break;
            case "RL":
               tireMode = TireMode.RL;
               break;
            case "RR":
               tireMode = TireMode.RR;
               break;
            default:
               break;
         }

         selectedTire = null;
         if (tireMode != TireMode.Full)
         {
            foreach (Vehicle.Tire t in tires)
            {
               var hub = t.GetHub();
               if (hub != null)
               {
                  if ((hub.IsFront && hub.IsLeft) && tireMode == TireMode.FL)
                  {
                     selectedTire = t;
                  }
                  else if ((hub.IsFront && !hub.IsLeft) && tireMode == TireMode.FR)
                  {
                     selectedTire = t;
                  }
                  else if ((!hub.IsFront && hub.IsLeft) && tireMode == TireMode.RL)
                  {
                     selectedTire = t;
                  }
                  else if ((!hub.IsFront && !hub.IsLeft) && tireMode == TireMode.RR)
                  {
                     selectedTire = t;
                  }

                  if (selectedTire != null)
                  {
                     break;
                  }
               }
            }
         }
         // UpdateValue runs GetTires, which can drop back to Full if the chosen corner has no
         // tire.
         UpdateValue();
         UpdateAirButtons();
      }

      /// <summary>
      /// The Full pair shows exactly one of its two buttons; each corner pair goes through
      /// UpdateAirButton with its availability and selection.
      /// </summary>
      private void UpdateAirButtons()
      {
         airButtonFull.gameObject.SetActive(tireMode == TireMode.Full);
         airButtonFull_inactive.gameObject.SetActive(!(tireMode == TireMode.Full));

         UpdateAirButton(airButtonFL, airButtonFL_inactive, tireFL, tireMode == TireMode.FL);
         UpdateAirButton(airButtonFR, airButtonFR_inactive, tireFR, tireMode == TireMode.FR);
         UpdateAirButton(airButtonRL, airButtonRL_inactive, tireRL, tireMode == TireMode.RL);
         UpdateAirButton(airButtonRR, airButtonRR_inactive, tireRR, tireMode == TireMode.RR);
      }

      /// <summary>
      /// For an occupied corner, the active button shows only when selected and the inactive one
      /// shows otherwise. For an empty corner, the active button is visible but not interactable,
      /// and the inactive one is hidden.
      /// </summary>
      private void UpdateAirButton(Button active, Button inactive, bool available, bool selected)
      {
         if (available)
         {
            active.gameObject.SetActive(selected);
            active.interactable = true;
            inactive.gameObject.SetActive(!selected);
         }
         else
         {
            active.gameObject.SetActive(true);
            inactive.gameObject.SetActive(false);
            active.interactable = false;
         }
      }
      #endregion

      /// <summary>
      /// Refreshes the panel from the car: the player's car in garage mode, otherwise the parking
      /// manager's selected car; with no car the panel is hidden. It also caches the parts
      /// ModifyValue acts on. For paint it applies the current selection to the car and recomputes
      /// paintFullPrice, so it must run after any change to the paint fields.
      /// </summary>
      public void UpdateValue()
      {
         Vehicle.CarLogic carLogic =
           GM.Instance.gameController.ActiveMode == GameController.Mode.GARAGE ?
           GM.Instance.Player.car : ParkingManager.Instance.selectedCar;

         if (carLogic == null)
         {
            if (panel != null)
               panel.SetActive(false);
            return;
         }

         Vehicle.Stats stats = (Vehicle.Stats)carLogic.Get("Stats", "Root");

         string activeParkingHouse = ParkingManager.Instance.activeParkingHouse;


         switch (serviceType)
         {
            case ServiceType.Fuel:
               // The can slider shows the parking house's fuel store as a fraction of its limit,
               // and the main slider shows the tank as a fraction of its capacity.
               canSlider.value = ParkingManager.Instance.GetFuel(activeParkingHouse) / ParkingManager.Instance.GetFuelLimit(activeParkingHouse);

               fuel = (Vehicle.Fuel)carLogic.Get("Fuel", "Root");
               if (fuel != null)
               {
                  slider.value = fuel.Amount / fuel.maxAmount;
               }                    
               break;
            case ServiceType.Oil:
               // Both motor and oil must be found at Root before any oil field is updated.
               motor = (Vehicle.Motor)carLogic.Get("Motor", "Root");
               oil = (Vehicle.Oil)carLogic.Get("Oil", "Root");

               if (motor != null && oil != null)
               {                  
                  // Oil steps one liter at a time, on a slider scaled to the motor's capacity.
                  stepValue = 1;
                  slider.maxValue = motor.maxOilAmount;
                  SetOilType(oil.type);                  

                  if (priceText != null)
                  {
                     // The top-up label shows the price of the next step: one full liter while
                     // more than a liter is missing, otherwise only the missing part. Example: at
                     // 10 per liter with 0.4 missing, it shows 4.
                     var price = (oil.MaxAmount - oil.Amount) > 1f
                            ? (oilLiterPrice)
                            : (oilLiterPrice * (oil.MaxAmount - oil.Amount));

                     priceText.text = string.Format("garage.serviceicon.oilprice".i18n(), price);
                  }

                  if (changePriceText != null)
                  {                     
                     // A full change costs the per-liter price times the motor capacity, and the
                     // three type labels use each type's Profile price the same way. Example:
                     // capacity 5 at 8 per liter shows 40.
                     changePriceText.text = string.Format("garage.serviceicon.oilchangeprice".i18n(), oilLiterPrice * motor.maxOilAmount);
                  }                                   

                  if (changeNormalOilPriceText != null &&
                        changeNormalOilPriceText_inactive != null &&
                        changeSportOilPriceText != null &&
                        changeSportOilPriceText_inactive != null &&
                        changeRacingOilPriceText != null &&
                        changeRacingOilPriceText_inactive != null)
                  {                     
                     string normalPrice = string.Format("garage.serviceicon.oilchangeprice".i18n(), Profile.normalOilPrice * motor.maxOilAmount);
                     string sportPrice = string.Format("garage.serviceicon.oilchangeprice".i18n(), Profile.sportOilPrice * motor.maxOilAmount);
                     string racingPrice = string.Format("garage.serviceicon.oilchangeprice".i18n(), Profile.racingOilPrice * motor.maxOilAmount);

                     changeNormalOilPriceText.text = normalPrice;
                     changeNormalOilPriceText_inactive.text = normalPrice;

                     changeSportOilPriceText.text = sportPrice;
                     changeSportOilPriceText_inactive.text = sportPrice;

                     changeRacingOilPriceText.text = racingPrice;
                     changeRacingOilPriceText_inactive.text = racingPrice;
                  }

                  slider.value = oil.Amount;

                  // Both the color and the alpha of the oil swatch follow the oil's modifier,
                  // through the gradient and the curve set on the component.
                  Color tempColor = oilGradient.Evaluate(oil.Modifier);
                  float alpha = oilAlpha.Evaluate(oil.Modifier);

                  oilColor.color = new Color(tempColor.r, tempColor.g, tempColor.b, alpha);
               }
               else
               {
                  Debug.LogWarning("Missing oil component");
               }
               break;
            case ServiceType.Water:
               water = (Vehicle.Water)carLogic.Get("Water", "Root");
               if (water != null)
               {                  
                  slider.maxValue = water.maxAmount;
                  // Water is priced per unit from the full-tank price. Example: a price of 10 for
                  // a 5-unit tank holding 2 shows 6.
                  float temp = water.price / water.maxAmount;
                  priceText.text = string.Format("garage.serviceicon.waterprice".i18n(), temp * (water.maxAmount - water.Amount));
                  slider.value = water.Amount;
               }
               break;
            case ServiceType.Wash:
               priceText.text = string.Format("garage.serviceicon.washprice".i18n(), washPrice);
               break;
            case ServiceType.Paint:
               // The price is rebuilt from zero. Rust adds twice the base price times body rust, a
               // cover multiplies by 1.25, a wing by 1.10, and stripes add 100. Example: rust 0.5
               // gives 300, with a cover 375, with a wing 412.5, with stripes 512.5. Rims and the
               // brand factor follow.
               paintFullPrice = 0f;

               if (body == null)
                  break;

               float brandModifier = 1f;

               if (stats != null)
               {
                  brandModifier = stats.PriceFactor;
               }

               // A brand factor of 1 or less leaves the price unscaled; above 1, the excess is
               // multiplied by 20. Example: factor 1.1 gives 2, doubling the price, and factor
               // 1.05 gives 1.
               float resultModifier = brandModifier <= 1f ? 1f : (brandModifier - 1f) * 20f;
               paintFullPrice += paintPrice + (body.Rust * paintPrice * 2f);
               // The chosen colors are written to the body, cover and wing on every refresh while
               // they are in paint-shop mode.
               body.Paintcolor = bodyColor;
               if (cover != null)
               {
                  cover.SetColor(bodyColor);
                  paintFullPrice *= 1.25f;
               }
               if (wing != null)
               {
                  wing.SetColor(bodyColor);
                  paintFullPrice *= 1.10f;
               }
               body.Stripecolor = stripeColor;
               body.Stripetype = stripeType;
               if (stripeType != 0)
               {
                  paintFullPrice += stripePrice;
               }
               foreach (Vehicle.Rim rim in rims)
               {
                  // Each rim starts at 50, is raised by up to 1.5 times with its initial rust,
                  // then scaled by material. Example: initial rust 0.4 gives 60, and an alloy rim
                  // makes that 90.
                  float basePrice = 50f;
                  if (rim.InitialRust > 0)
                  {
                     basePrice *= Mathf.Lerp(1f, 1.5f, rim.InitialRust);
                  }

                  if (rimColor != -1)
                  {
                     switch (rim.rimMaterial)
                     {
                        case Vehicle.Rim.RimMaterial.steel:
                           basePrice *= 1f;
                           break;
                        case Vehicle.Rim.RimMaterial.alloy:
                           basePrice *= 1.5f;
                           break;
                        case Vehicle.Rim.RimMaterial.magnesium:
                           basePrice *= 2.0f;
                           break;
                     }

                     paintFullPrice += basePrice;
                  }

                  // Every rim is recolored, priced or not; with rimColor -1, UpdateRimColor takes
                  // its default case.
                  UpdateRimColor(rim);
               }

               paintFullPrice *= resultModifier;
               priceText.text = string.Format("garage.serviceicon.paintfullprice".i18n(), paintFullPrice);

               BodyPaintIconColor.color = bodyColor;
               StripePaintIconColor.color = stripeColor;
               break;
            case ServiceType.Air:
               // Air steps are fixed at 0.025 of the 0 to 1 pressure range.
               stepValue = 0.025f;
               // GetTires refreshes the list, the average and the buttons before the slider is
               // set. With no tires and no selected tire, the slider keeps its previous value.
               GetTires();
               if (tireMode == TireMode.Full && tires.Count > 0)
               {
                  slider.value = averagePressure;
               }
               else if (selectedTire != null)
               {
                  slider.value = selectedTire.Pressure;
               }
               break;
            case ServiceType.Battery:
               battery = (Vehicle.Battery)carLogic.Get("Battery", "Root");
               if (battery != null)
               {
                  slider.value = battery.ChargeLevel;
               }
               break;
            case ServiceType.Body:
               // The repair price is the summed price of all hull parts, times their mean damage
               // (1 minus modifier), times 0.4. Example: parts priced 100 and 200 with modifiers
               // 0.5 and 1 average 0.25 damage and cost 30. With no damage or no hull parts, the
               // label shows -- and the price stays 0, which ModifyValue treats as nothing to
               // repair.
               hullList = carLogic.GetComponentsByType("Hull");
               hullRepairPrice = 0f;
               if (hullList.Count > 0)
               {
                  float damage = 0f;
                  float priceList = 0f;
                  foreach (Vehicle.VComp part in hullList)
                  {
                     damage += (1 - part.Modifier);
                     priceList += part.price;
                  }
                  damage /= hullList.Count;

                  if (damage > 0)
                  {
                     hullRepairPrice = priceList * damage * 0.4f;
                     priceText.text = string.Format("garage.serviceicon.hullrepairprice".i18n(), hullRepairPrice);
                  }
                  else
                  {
                     priceText.text = "--";
                  }
               }
               else
               {
                  priceText.text = "--";
               }
               break;
            case ServiceType.Spark:
               // The slider shows timingValue, which InitIgnitionPanel loaded when the panel
               // opened.
               ignition = (Vehicle.Ignition)carLogic.Get("Ignition", "Root");
               if (ignition != null)
               {
                  slider.value = timingValue;
               }
               break;
            default:
               break;
         }
      }

      /// <summary>
      /// Maps the chosen rimColor index to a color and two numeric parameters, which are passed to
      /// Rim.SetColor. Any index outside 0 to 11, including -1, reapplies the rim's saved paint
      /// state and clears its dirt and rust.
      /// </summary>
      private void UpdateRimColor(Vehicle.Rim rim)
      {
         switch (rimColor)
         {
            case 0:
               rim.SetColor(new Color(1f, 1f, 1f), 0.15f, 0.5f);
               break;
            case 1:
               rim.SetColor(new Color(1f, 1f, 1f), 1f, 0.2f);
               break;
            case 2:
               rim.SetColor(new Color(1f, 1f, 1f), 0.95f, 0.05f);
               break;
            case 3:
               rim.SetColor(new Color(43f / 255f, 42f / 255f, 42f / 255f), 0.8f, 0.55f);
               break;
            case 4:
               rim.SetColor(new Color(15f / 255f, 15f / 255f, 15f / 255f), 1f, 0.55f);
               break;
            case 5:
               rim.SetColor(new Color(216f / 255f, 192f / 255f, 57f / 255f), 1f, 0.22f);
               break;
            case 6:
               rim.SetColor(new Color(119f / 255f, 94f / 255f, 57f / 255f), 1f, 0.2f);
               break;
            case 7:
               rim.SetColor(new Color(84f / 255f, 69f / 255f, 51f / 255f), 0.86f, 0.25f);
               break;
            case 8:
               rim.SetColor(new Color(156f / 255f, 0f / 255f, 0f / 255f), 1f, 0.4f);
               break;
            case 9:
               rim.SetColor(new Color(40f / 255f, 0.98f, 40f / 255f), 0.25f, 0.8f);
               break;
            case 10:
               rim.SetColor(new Color(37f / 255f, 37f / 255f, 255f / 255f), 1f, 0.2f);
               break;
            case 11:
               rim.SetColor(new Color(206f / 255f, 22f / 255f, 198f / 255f), 1f, 0.3f);
               break;
            default:
               rim.ApplyPaintState();
               rim.Dirt = 0;
               rim.Rust = 0;
               break;
         }
      }

      /// <summary>
      /// Applies one step of the current service. The player's balance is copied to a local, each
      /// paid branch subtracts from that copy, and the copy is written back once at the end;
      /// UpdateValue then refreshes the labels and sliders. Oil and water need the balance to
      /// exceed the price, while body repair accepts an exact balance. Fuel, air, battery and
      /// timing are not charged here.
      /// </summary>
      private void ModifyValue(float value)
      {
         float balance = GM.Instance.Player.Balance;
         float usedBalance = 0f;

         switch (serviceType)
         {
            case ServiceType.Fuel:
               if (fuel != null)
               {
                  string activeHouse = ParkingManager.Instance.activeParkingHouse;
                  // Positive steps pump from the parking house's store into the tank. The amount
                  // is the step, cut to what the store holds, then to the room left in the tank.
                  // Example: step 5, store 3 and room 10 move 3.
                  if (value > 0f)
                  {
                     if (fuel.Amount < fuel.maxAmount && ParkingManager.Instance.GetFuel(activeHouse) > 0f)
                     {
                        float amount = ParkingManager.Instance.GetFuel(activeHouse) >= value ? value : ParkingManager.Instance.GetFuel(activeHouse);
                        amount = fuel.maxAmount - fuel.Amount < amount ? fuel.maxAmount - fuel.Amount : amount;
                        
                        fuel.Amount += amount;
                        fuel.Amount = Mathf.Min(fuel.Amount, fuel.maxAmount);
                        ParkingManager.Instance.RemoveFuel(activeHouse, amount);

                        AudioManager.Instance.PlaySound("sfx.ui.bubblePop");
                        GM.Instance.Event(GameEventType.CAR, "fuel_car", string.Format("{0:F1}", fuel.Amount));
                     }
                     else
                     {
                        AudioManager.Instance.PlaySound("sfx.ui.whiteClick");
                     }
                  }
                  else
                  {
                     // Negative steps return fuel from the tank to the store. The amount is cut to
                     // the store's free space, then to what the tank holds. Example: step -5,
                     // limit 100 and store 98 give -2; with 1 in the tank it becomes -1. That
                     // negative amount is passed to RemoveFuel as is.
                     if (fuel.Amount > 0f && ParkingManager.Instance.GetFuel(activeHouse) < ParkingManager.Instance.GetFuelLimit(activeHouse))
                     {
                        float amount = (ParkingManager.Instance.GetFuelLimit(activeHouse) - ParkingManager.Instance.GetFuel(activeHouse)) >= -value
                                       ? value : -(ParkingManager.Instance.GetFuelLimit(activeHouse) - ParkingManager.Instance.GetFuel(activeHouse));

                        amount = fuel.Amount < -amount ? -fuel.Amount : amount;

                        fuel.Amount += amount;
                        ParkingManager.Instance.RemoveFuel(activeHouse, amount);
                        fuel.Amount = Mathf.Max(fuel.Amount, 0f);

                        AudioManager.Instance.PlaySound("sfx.ui.bubblePop");
                        GM.Instance.Event(GameEventType.CAR, "fuel_remove_car", string.Format("{0:F1}", fuel.Amount));
                     }
                     else
                     {
                        AudioManager.Instance.PlaySound("sfx.ui.whiteClick");
                     }
                  }
               }               
               break;
            case ServiceType.Oil:
               if (motor != null && oil != null)
               {
                  // A step equal to the motor's capacity is the full-change request from OnChange.
                  // It refills the oil and resets its modifier for capacity times the per-liter
                  // price, or shows a message if the oil is already full and fresh.
                  if (value == motor.maxOilAmount)
                  {
                     if (oil.Modifier == 1f && oil.Amount == motor.maxOilAmount)
                     {
                        GM.Instance.Message("message.oil_is_good");
                     }
                     else if (oil.Amount < motor.maxOilAmount || oil.Modifier < 1.0f)
                     {
                        usedBalance = oilLiterPrice * value;

                        if (balance > usedBalance)
                        {
                           balance -= usedBalance;
                           oil.Amount = oil.MaxAmount;
                           oil.Modifier = 1f;                           
                           GM.Instance.Event(GameEventType.CAR, "full_oil_car", string.Format("{0:F1}", oil.Amount));
                        }
                        else
                        {
                           UnsufficientGoods();
                           AudioManager.Instance.PlaySound("sfx.ui.whiteClick");
                        }
                     }
                  }
                  else
                  {
                     // Ordinary steps top up: the step is cut to the room left below motor
                     // capacity and charged per liter for the cut amount. Example: 4.6 of 5 liters
                     // with a 1-liter step adds and charges 0.4 liters.
                     if (oil.Amount < oil.MaxAmount)
                     {
                        if (oil.Amount + value > motor.maxOilAmount)
                        {
                           value = Mathf.Abs(oil.Amount - motor.maxOilAmount);
                        }

                        usedBalance = oilLiterPrice * value;
                        float oldValue = oil.Amount;
                        oil.Amount += value;
                        // changeValue measures what the oil part actually took. If nothing was
                        // added, or the balance does not exceed the price, the amount is restored
                        // and nothing is charged.
                        float changeValue = oil.Amount - oldValue;

                        if (changeValue > 0 && balance > usedBalance)
                        {
                           balance -= usedBalance;                        
                           AudioManager.Instance.PlaySound("sfx.ui.bubblePop");
                           GM.Instance.Event(GameEventType.CAR, "add_oil_car", string.Format("{0:F1}", oil.Amount));
                        }
                        else
                        {
                           oil.Amount = oldValue;
                           AudioManager.Instance.PlaySound("sfx.ui.whiteClick");
                           GM.Instance.Event(GameEventType.CAR, "remove_oil_car", string.Format("{0:F1}", oil.Amount));
                        }
                     }
                  }
               }
               break;
            case ServiceType.Water:
               if (water != null)
               {
                  // Water is priced pro rata from a full-tank price. A paid step adds its amount,
                  // capped at the tank's free room, and resets its modifier and temperature.
                  value = Mathf.Min(value, water.maxAmount - water.Amount);
                  usedBalance = (water.price / water.maxAmount) * value;

                  if (value > 0f && balance > usedBalance)
                  {
                     balance -= usedBalance;
                     water.Amount += value;
                     water.Modifier = 1.0f;
                     water.Temperature = 40f;
                     AudioManager.Instance.PlaySound("sfx.ui.bubblePop");
                     GM.Instance.Event(GameEventType.CAR, "add_water_car", string.Format("{0:F1}", water.Amount));
                  }
                  else
                  {
                     AudioManager.Instance.PlaySound("sfx.ui.whiteClick");
                     GM.Instance.Event(GameEventType.CAR, "remove_water_car", string.Format("{0:F1}", water.Amount));
                  }
               }
               break;
            case ServiceType.Air:
               // ModifyTireValue does the change, sound and event, and air costs nothing.
               ModifyTireValue(value);
               usedBalance = 0f;
               break;
            case ServiceType.Battery:
               if (battery != null)
               {
                  // Charging adds the step directly to a 0 to 1 charge level, capped at 1, and
                  // stops once the level reaches 0.999.
                  if (battery.ChargeLevel < 0.999f)
                  {                     
                     battery.ChargeLevel += value;
                     battery.ChargeLevel = Mathf.Min(battery.ChargeLevel, 1f);
                     AudioManager.Instance.PlaySound("sfx.ui.bubblePop");
                     GM.Instance.Event(GameEventType.CAR, "charge_battery_car", string.Format("{0:F1}", battery.ChargeLevel));
                  }
                  else
                  {
                     AudioManager.Instance.PlaySound("sfx.ui.whiteClick");
                  }
               }
               break;
            case ServiceType.Spark:
               if (ignition != null)
               {
                  // A step is allowed while moving down from above 0.3 or up from below 1.7, so
                  // the timing can end one step past either bound. Values landing within 0.05 of 1
                  // snap to exactly 1; for example 0.97 becomes 1.
                  if ((value < 0f && timingValue > 0.3f) || (value > 0f && timingValue < 1.7f))
                  {
                     timingValue += value;

                     if (timingValue > 0.95f && timingValue < 1.05f)
                     {
                        timingValue = 1f;
                     }

                     ignition.Timing = timingValue;
                     GM.Instance.Event(GameEventType.CAR, "ignition_timing_car", string.Format("{0:F1}", ignition.Timing));
                  }
                  else
                  {
                     AudioManager.Instance.PlaySound("sfx.ui.whiteClick");
                  }
               }
               break;
            case ServiceType.Body:
               // Repair needs hull parts and a positive price from the last UpdateValue. The whole
               // price is taken once. Then each part not already at a full modifier is reset and
               // repaired, with one event per part.
               if (hullList.Count > 0 && hullRepairPrice > 0f)
               {
                  if (balance >= hullRepairPrice)
                  {
                     balance -= hullRepairPrice;

                     foreach (Vehicle.VComp part in hullList)
                     {
                        if (part.Modifier == 1f)
                           continue;

                        part.Modifier = 1.0f;
                        part.Repair();
                        GM.Instance.Event(GameEventType.CAR, "body_repair_car", part.Id.ToString());
                     }
                  }
                  else
                  {
                     UnsufficientGoods();
                     AudioManager.Instance.PlaySound("sfx.ui.fail");
                  }
               }
               else
               {
                  AudioManager.Instance.PlaySound("sfx.ui.whiteClick");
               }
               break;
            default:
               break;
         }

         // Written back for every service; branches that charge nothing leave the copy at the
         // balance read at the start.
         GM.Instance.Player.Balance = balance;
         UpdateValue();
      }

      private void UnsufficientGoods()
      {
         GM.Instance.Message("message.unsufficient");
      }

      #region Service Payments
      /// <summary>
      /// Charges paintFullPrice as last computed by UpdateValue, sends the car an internal update
      /// command, logs the event and saves the car. If body is null it is looked up again at Root,
      /// and without a body nothing is charged. Paid or not, the session ends with ClosePaintPanel.
      /// </summary>
      public void PayForPaint()
      {         
         if (GM.Instance.Player.Balance > paintFullPrice)
         {
            if (body == null)
            {
               body = (Vehicle.Body)GM.Instance.Player.car.Get("Body", "Root");
            }

            if (body != null)
            {               
               GM.Instance.Player.car.Event(Vehicle.UpdateCommand.InternalCommand, 8f, 0f, Vehicle.VComponent.All, Vehicle.SubSystem.None);
               GM.Instance.Player.Balance -= paintFullPrice;
               GM.Instance.Event(GameEventType.CAR, "paint_car", string.Format("{0:F1}", paintFullPrice));
               Vehicle.VFactory.Instance.Save(GM.Instance.Player.car);
            }
         }
         else
         {
            UnsufficientGoods();
            AudioManager.Instance.PlaySound("sfx.ui.fail");
         }

         ClosePaintPanel();
      }

      /// <summary>
      /// Charges the fixed wash price if the balance exceeds it, sends the car an internal update
      /// command and saves it. Either way it ends with OnClick, which closes the panel when it is
      /// open.
      /// </summary>
      public void PayForWash()
      {         
         if (GM.Instance.Player.Balance > washPrice)
         {
            GM.Instance.Player.car.Event(Vehicle.UpdateCommand.InternalCommand, 7f, 0f, Vehicle.VComponent.All, Vehicle.SubSystem.None);
            GM.Instance.Event(GameEventType.CAR, "wash_car", string.Format("{0:F1}", washPrice));
            GM.Instance.Player.Balance -= washPrice;
            Vehicle.VFactory.Instance.Save(GM.Instance.Player.car);
         }
         else
         {
            UnsufficientGoods();
            AudioManager.Instance.PlaySound("sfx.ui.fail");
         }

         OnClick();
      }
      #endregion

      /// <summary>
      /// Handles UI events from GM. The lose-paint popup is matched by its text: the lose answer
      /// closes the paint panel without paying, and the pay answer runs PayForPaint. A
      /// selectedParkingCarChanged event refreshes the panel. Oil icons also handle the three
      /// change_oiltype_ events.
      /// </summary>
      public void ProcessUIEvent(string eventName, string data)
      {
         if (eventName == paintPopup_text)
         {
            GM.Instance.HidePopup();
            if (data == paintPopup_answer_negative)
            {
               AudioManager.Instance.PlaySound("sfx.ui.onClick");
               ClosePaintPanel();
            }
            else if (data == paintPopup_answer_positive)
            {
               PayForPaint();
            }
         }

         else if(eventName == "selectedParkingCarChanged")
         {
            UpdateValue();
         }

         if (serviceType == ServiceType.Oil)
         {
            // The oil-type purchases read the motor field, cached by an earlier UpdateValue or
            // OnChange on this icon.
            Mission mission = MissionControl.Instance.Mission;

            switch (eventName)
            {
               case "change_oiltype_normal":
                  // A running mission that disallows buttons blocks the change and shows a dialog;
                  // with no mission the change goes ahead.
                  if (mission != null && !mission.AllowButtons())
                  {
                     GM.Instance.Dialog("Charlie", "charlie_stay_with_current_oil", true);
                     return;
                  }

                  // A full change costs the motor capacity times the type's per-liter price. The
                  // balance must be at least that; it is deducted before AddNewOil swaps the part.
                  if (GM.Instance.Player.Balance < (Profile.normalOilPrice * motor.maxOilAmount))
                  {
                     UnsufficientGoods();
                     AudioManager.Instance.PlaySound("sfx.ui.fail");
                  }
                  else
                  {
                     GM.Instance.Player.Balance -= (Profile.normalOilPrice * motor.maxOilAmount);
                     AddNewOil(Vehicle.Oil.OilType.Normal);
                  }
                  break;
               case "change_oiltype_sport":
                  if (mission != null && !mission.AllowButtons())
                  {
                     GM.Instance.Dialog("Charlie", "charlie_stay_with_current_oil", true);
                     return;
                  }

                  if (GM.Instance.Player.Balance < (Profile.sportOilPrice * motor.maxOilAmount))
                  {
                     UnsufficientGoods();
                     AudioManager.Instance.PlaySound("sfx.ui.fail");
                  }
                  else
                  {
                     GM.Instance.Player.Balance -= (Profile.sportOilPrice * motor.maxOilAmount);
                     AddNewOil(Vehicle.Oil.OilType.Sport);
                  }
                  break;
               case "change_oiltype_racing":
                  if (mission != null && !mission.AllowButtons())
                  {
                     GM.Instance.Dialog("Charlie", "charlie_stay_with_current_oil", true);
                     return;
                  }

                  if (GM.Instance.Player.Balance < (Profile.racingOilPrice * motor.maxOilAmount))
                  {
                     UnsufficientGoods();
                     AudioManager.Instance.PlaySound("sfx.ui.fail");
                  }
                  else
                  {
                     GM.Instance.Player.Balance -= (Profile.racingOilPrice * motor.maxOilAmount);
                     AddNewOil(Vehicle.Oil.OilType.Racing);
                  }
                  break;
            }
         }
      }

      #region AirService
      /// <summary>
      /// Changes tire pressure by one step and reports the new average. It rereads the tires first,
      /// so it acts on the car's current parts, and does nothing when there are no tires.
      /// </summary>
      private void ModifyTireValue(float value)
      {
         GetTires();
         if (tires.Count == 0)
            return;

         string eventString = string.Empty;
         // In Full mode, uneven tires are first brought together: inflating sets every tire to the
         // highest pressure plus the step, capped at 1. Deflating sets every tire to the lowest
         // pressure minus the step, when the lowest is at least one step. Example: 0.6 and 0.7
         // with a +0.025 step both become 0.725. Equal tires each simply get the step added.
         if (tireMode == TireMode.Full)
         {
            float minPressure = float.MaxValue;
            float maxPressure = 0f;
            foreach (Vehicle.Tire t in tires)
            {
               minPressure = Mathf.Min(minPressure, t.Pressure);
               maxPressure = Mathf.Max(maxPressure, t.Pressure);
            }

            float diff = maxPressure - minPressure;
            float newPressure = 0f;
            // Sound and event are produced only while the average can still move in the step's
            // direction; the pressures below are written either way.
            if (value < 0f && averagePressure > 0f)
            {
               if (diff > 0f)
               {
                  newPressure = minPressure >= -value ? minPressure + value : 0f;
               }

               AudioManager.Instance.PlaySound("sfx.ui.deflateTire");
               eventString = "remove_air_car";
            }

            if (value > 0f && averagePressure < 1f)
            {
               if (diff > 0f)
               {
                  newPressure = maxPressure <= 1f - value ? maxPressure + value : 1f;
               }

               AudioManager.Instance.PlaySound("sfx.ui.inflateTire");
               eventString = "add_air_car";
            }

            foreach (Vehicle.Tire tire in tires)
            {
               tire.Pressure = newPressure != 0 ? Mathf.Clamp01(newPressure) : Mathf.Clamp01(tire.Pressure + value);
            }
         }
         else if (selectedTire != null)
         {
            // A single tire gets the step added and clamped to 0 to 1. The sound and event follow
            // only if the tire was not already at the limit in that direction.
            if (value > 0f && selectedTire.Pressure < 1f)
            {
               AudioManager.Instance.PlaySound("sfx.ui.inflateTire");
               eventString = "add_air_car";
            }

            if (value < 0f && selectedTire.Pressure > 0f)
            {
               AudioManager.Instance.PlaySound("sfx.ui.deflateTire");
               eventString = "remove_air_car";
            }

            selectedTire.Pressure = Mathf.Clamp01(selectedTire.Pressure + value);
         }

         if (eventString.Length > 0)
         {
            // Tires are reread so the event carries the average after the change, written with two
            // decimals.
            GetTires();
            GM.Instance.Event(GameEventType.CAR, eventString, string.Format("{0:F2}", averagePressure));
         }
      }      
      #endregion
   }
}
