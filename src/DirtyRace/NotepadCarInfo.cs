/*
 * Fills a notepad panel with one car's details and offers selling it, choosing it, or marking it
 * as the active mission's car. Assigning Car runs Set, which clears the fields, falls back to the
 * player's car when given null, and fills text from the car's Body, Motor and Stats components and
 * from the mission. OnEnable subscribes to GM UI events and the menu button and redraws with the
 * stored car, and OnDisable removes both handlers. OnSell only raises "charlie_sellcar"; this
 * class performs the sale in ProcessUIEvent when "sell_activecar" arrives, then hides the notepad.
 */
using System;
using JALVIVIK.Vehicle;
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace{
	public class NotepadCarInfo : MonoBehaviour {
		
		public GameObject sellUI;
		
		public Text typeText;
		public Text yearText;
		public Text motorText;
		public Text motorSerialText;
		public Text licenseText;
		public Text ownerText;
		public Text addressText;
		public Text mileageText;
		public Text fuelText;
		public Text speedText;
		public Text powerText;
		public Text racepointsText; 
		public Text valueText;
		public Text cargoText;
		public Text massText;
		public Button missionCarButton;
		public Text cargoWeightLimitText;
		public Text cargoSizeLimitText;
		public Text sellText;

		public Text missionText;
		public Image projectcarBadge;
		
		/// <summary>
		/// Full sell label colour read in Awake; the inactive colour is the same colour at alpha
		/// 0.4 and dims the label when the mission forbids selling.
		/// </summary>
		private Color activeTextColor;
		private Color inactiveTextColor;
		private CarLogic car;
		
		/// <summary>
		/// Assigning runs Set, so the panel redraws at once; the getter can return the player's car
		/// that Set substituted for a null value.
		/// </summary>
		public CarLogic Car{set { Set(value); } get{ return car; }}		
		
		// Use this for initialization
		void Awake () {
			// Awake runs before OnEnable, so both colours are ready when OnEnable first calls Set.
			activeTextColor = sellText.color;
			inactiveTextColor = activeTextColor;
			inactiveTextColor.a = 0.4f;
		}
		
		void OnEnable(){
			GM.OnUIEvent += ProcessUIEvent;
			GM.Instance.RegisterMenuButtonHandler (OnMenuButtonDown);
			// On the first enable the stored car is still null, so the panel shows the player's
			// car.
			Set(car);
		}
		void OnDisable(){
			GM.OnUIEvent -= ProcessUIEvent;
			GM.Instance.UnregisterMenuButtonHandler (OnMenuButtonDown);
		}
		
		private void Clear(){
			typeText.text=string.Empty;
			yearText.text=string.Empty;
			motorText.text=string.Empty;
			motorSerialText.text=string.Empty;
			licenseText.text=string.Empty;
			ownerText.text=string.Empty;
			mileageText.text=string.Empty;
			fuelText.text=string.Empty;
			speedText.text=string.Empty;
			powerText.text=string.Empty;
			racepointsText.text=string.Empty;
			valueText.text=string.Empty;
			cargoText.text=string.Empty;
			massText.text=string.Empty;
			cargoWeightLimitText.text = string.Empty;
			cargoSizeLimitText.text = string.Empty;
		}
		
		private void Set(CarLogic newCar){
			// Clearing first keeps values from the previous car out of fields the new car has no
			// component for.
			Clear();
			car = newCar;
			if(car==null){
				car = GM.Instance.Player.car;
			}
			// Shown by default; it is hidden again further down only when no car could be found.
			sellUI.SetActive(true);
			// The sell button's state is only updated in garage mode; in other modes it keeps
			// whatever state it had.
			if(GM.Instance.gameController!=null&&GM.Instance.gameController.ActiveMode==GameController.Mode.GARAGE) {
				// Any exception raised while checking the mission is caught here, so the rest of
				// the panel is still filled.
				try {
					var sellButton = sellUI.GetComponent<Button> ();
					if (sellButton != null) {
						// The actual sale in ProcessUIEvent calls AllowToSell again, with true as
						// the second argument.
						if (MissionControl.Instance.Mission != null && !MissionControl.Instance.Mission.AllowToSell (car, false)) {
							sellButton.interactable = false;
							sellText.color = inactiveTextColor;
						} else {
							sellButton.interactable = true;
							sellText.color = activeTextColor;
						}
					}
				} catch (Exception) {
					
				}
			}
			if(car!=null){
				typeText.text = ("vcomp.brand." + car.carBrand).i18n();
				massText.text = "common.carinfo.kg".i18n(car.Mass.ToString("F1"));
				valueText.text = I18n.Currency(car.SellPrice,false);
				valueText.text = I18n.Currency(car.SellPrice,false);
				Body body = (Body)car.Get("Body");
				if(body!=null){
					cargoWeightLimitText.text = "common.carinfo.kg".i18n(I18n.Number(body.cargoMassCapacity,false));
					cargoSizeLimitText.text = string.Format("{0} Unit",I18n.Number(body.cargoSpaceCapacity,false));
					int cargoCount = body.GetCargoItemsCount();
					// An empty cargo hold shows "-" rather than a count of zero.
					cargoText.text = (cargoCount==0)?"-":"common.carinfo.items".i18n(cargoCount);
				}
				Motor motor = (Motor)car.Get("Motor");
				if(motor!=null){
					motorText.text = ("vcomp.name." + motor.name).i18n();
					motorSerialText.text = "E-" + motor.serial;
					// Economy is scaled by 1000 and shown with one decimal, e.g. 0.0085 gives
					// "8.5L/100 Km".
					fuelText.text = (motor.fuelEconomy*1000.0f).ToString("F1") + "L/100 Km";
					// Uses ActualHP once the motor is initialised, otherwise the HP value.
					powerText.text = "common.carinfo.hp".i18n((motor.Inited) ? (motor.ActualHP.ToString("F0")) : (motor.HP.ToString("F0")));
				}
				Stats stats = (Stats)car.Get("Stats");
				if(stats!=null){
					yearText.text = stats.ModelYear.ToString("0");
					licenseText.text = stats.NumberPlate;
					mileageText.text = I18n.Number(stats.Mileage,false) + " Km";
					speedText.text = "common.carinfo.kmh".i18n(stats.TopSpeed.ToString("F0"));
					racepointsText.text = stats.RacePoints.ToString("0") + " Pts";
				}
				missionCarButton.gameObject.SetActive(false);
				
				// Records whether the mission client's name was found, so the owner falls back to
				// the driver or player when it was not.
				bool found = false;
				this.projectcarBadge.enabled = false;
				if(MissionControl.Instance.Mission!=null){
					Mission mission = MissionControl.Instance.Mission;

					// The badge marks the mission car; when the mission already names another car
					// the button stays hidden, so it is offered only while the mission has no car.
					if (mission.missionCar == car.name) {
						missionCarButton.gameObject.SetActive (false);

						this.projectcarBadge.enabled = true;
					} else if(!string.IsNullOrEmpty(mission.missionCar)){
						missionCarButton.gameObject.SetActive(false);
					}else{
						missionCarButton.gameObject.SetActive(true);
					}

					string surveyId = mission.client;
					string surveyName = string.Format("drivers.{0}.name",surveyId);
					// Owner and address come from "drivers.<client>.name" and ".address" keys,
					// used only if the name key exists.
					if(I18n.Instance.ContainsKey(surveyName)){
						ownerText.text = surveyName.i18n();
						addressText.text = string.Format("drivers.{0}.address",surveyId).i18n();
						found = true;
					}
				}
				if(!found){
					// Without a driver, the player's name is shown as the owner.
					ownerText.text = car.Driver!=null ? car.Driver.Name : GM.Instance.Player.Name;
					addressText.text = "drivers.player.address".i18n();
				}
			}else{
				// Reached only when both the argument and the player's car are null.
				sellUI.SetActive(false);
				missionCarButton.gameObject.SetActive(false);
			}
		}
		
		public void HideNotepad(){
			// Raises "notepad_hided" before hiding the window whose name matches this GameObject's
			// name.
			GM.Instance.Event(GameEventType.UI,"notepad_hided",string.Empty,0);

			GM.Instance.HideWindow(name);
		}
		
		public void OnSell(){
			if(car!=null){

				GM.Instance.Event(GameEventType.UI,"charlie_sellcar",car.name,0);

			}
		}
		
		public void OnSelect(){
			if(car!=null){

				GM.Instance.Event(GameEventType.UI,"use_selected_car",car.name,0);

			}
			HideNotepad();
		}
		
		/// <summary>
		/// Stores the car's name and its number plate in the mission, then redraws so the badge
		/// appears and the button hides.
		/// </summary>
		public void MarkAsMissionCar(){
			if(MissionControl.Instance.Mission!=null){
				Mission mission = MissionControl.Instance.Mission;
				mission.missionCar = car.name;
				Stats stats = (Stats)car.Get("Stats");
				if(stats!=null){
					mission.activeCarLicense = stats.NumberPlate;
				}
				Set(car);
			}
		}
		
		/// <summary>
		/// Does nothing without a car. "charlie_sellcar" opens a dialog that receives the sell
		/// price; "sell_activecar" credits the price, deletes the car and adds 3 dealer points.
		/// </summary>
		private void ProcessUIEvent(string eventName, string data){
			if(car==null){
				return;
			}

			Mission mission = MissionControl.Instance.Mission; 

			switch(eventName){
			case "charlie_sellcar":
				GM.Instance.DialogWithParam<float>("Charlie","charlie_sellcarinfo",car.SellPrice);
				break;
			case "sell_activecar":
				// When the mission refuses the sale nothing changes, but the notepad still closes
				// below.
				if( mission==null || (mission!=null && mission.AllowToSell(car, true)) ){
					GM.Instance.Player.Balance += car.SellPrice;
					GM.Instance.Player.DeleteCar(car.name);
					GM.Instance.Player.DealerPoints += 3;
					GM.Instance.Event(GameEventType.UI,"show_mainicons",string.Empty,0);
				}
				HideNotepad();
				break;
			case "hide_notepad":
				HideNotepad();
				break;
			}	
		}
		
		/// <summary>
		/// The menu button closes the notepad.
		/// </summary>
		private void OnMenuButtonDown(){
			HideNotepad();
		}
	}
}
