/*
 * Fills a car card from the current car of GM's player. It refreshes on enable, on a car "Changed"
 * event, and when a "CarLift" UI event reports "Lowered". Subscriptions to GM's static events are
 * added in OnEnable and removed in OnDisable, so a disabled card stops updating. Every Text and
 * the select button are optional. The select button is enabled or dimmed from the player's car
 * count and the current car's mechanic mode.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace {
	public class CardCar : MonoBehaviour {
        /// <summary>
        /// Each serialized private field has a matching public property, so both the Inspector and
        /// code can assign it.
        /// </summary>
        [SerializeField]
        private Text typeValue;

        public Text TypeValue
        {
            get { return typeValue; }
            set { typeValue = value; }
        }

        [SerializeField]
        private Text yearValue;

        public Text YearValue
        {
            get { return yearValue; }
            set { yearValue = value; }
        }

        [SerializeField]
        private Text mileageValue;

        public Text MileageValue
        {
            get { return mileageValue; }
            set { mileageValue = value; }
        }

        [SerializeField]
        private Text maxspeedValue;

        public Text MaxspeedValue
        {
            get { return maxspeedValue; }
            set { maxspeedValue = value; }
        }

        [SerializeField]
        private Text sellPriceValue;

        public Text SellPriceValue
        {
            get { return sellPriceValue; }
            set { sellPriceValue = value; }
        }

        [SerializeField]
        private Text powerValue;

        public Text PowerValue
        {
            get { return powerValue; }
            set { powerValue = value; }
        }

        [SerializeField]
        private Button selectCar;

        public Button SelectCar
        {
            get { return selectCar; }
            set { selectCar = value; }
        }

        [SerializeField]
        private Text selectCarText;

        public Text SelectCarText
        {
            get { return selectCarText; }
            set { selectCarText = value; }
        }



        void OnEnable() {
			GM.OnCarEvent += ProcessCarEvent;
			GM.OnUIEvent += ProcessUIEvent;

            UpdateCard();
        }

        private void UpdateCard() {

			// With no player this returns early; with no car the card shows N/A.
			if (GM.Instance.Player == null) {
				return;
			}

            var car = GM.Instance.Player.car;

			if (car != null) {
				// Each field is null-checked so that a card layout can leave any of them out.
				if (typeValue != null) typeValue.text = car.Model;					
				if (yearValue != null) yearValue.text = car.ModelYear.ToString();
				if (mileageValue != null) mileageValue.text = car.Mileage.ToString();
				if (maxspeedValue != null) maxspeedValue.text = car.TopSpeed.ToString();
				if (sellPriceValue != null) sellPriceValue.text = car.SellPrice.ToString();
				if (powerValue != null) powerValue.text = car.Power.ToString();
				
            } else {
                if (typeValue != null) typeValue.text = "N/A";
                if (yearValue != null) yearValue.text = "N/A";
                if (mileageValue != null) mileageValue.text = "N/A";
                if (maxspeedValue != null) maxspeedValue.text = "N/A";
                if (sellPriceValue != null) sellPriceValue.text = "N/A";
                if (powerValue != null) powerValue.text = "N/A";
            }
            // Selecting another car needs more than one car and the current car in the Normal mechanic
            // mode; with no current car, a single owned car is enough.
            if((GM.Instance.Player.NumberOfCars > 1 && car != null && car.EditMode == Vehicle.CarLogic.MechanicMode.Normal)
               || (GM.Instance.Player.NumberOfCars > 0 && car == null)) {
                // For example, two owned cars with the current one in Normal mode enable the
                // button, while a single owned car that is also current dims it.
                if (selectCarText != null) {
                    // Enabled shows the label at full alpha; the disabled branch drops it to 0.3
                    // and keeps the RGB.
                    selectCarText.color = new Color(selectCarText.color.r, selectCarText.color.g, selectCarText.color.b, 1f);
                }
                if (selectCar != null) {
                       selectCar.interactable = true;
                }
            } else {
                if (selectCarText != null) {
                    selectCarText.color = new Color(selectCarText.color.r, selectCarText.color.g, selectCarText.color.b, 0.3f);
                }
                if (selectCar != null) {
                    selectCar.interactable = false;
                }
            }
        }

		void OnDisable() {
			GM.OnCarEvent -= ProcessCarEvent;
			GM.OnUIEvent -= ProcessUIEvent;
		}

		private void ProcessCarEvent(string eventName, string data) {
			// Unity's overloaded equality reports a destroyed component as null, so a static-event
			// call that reaches a destroyed card stops here.
			if (this == null)
				return;
			
			switch (eventName) {
				case "Changed":
					UpdateCard();
					break;
			}
		}

		private void ProcessUIEvent(string eventName, string data) {
			if (this == null)
				return;

			switch (eventName) {
				case "CarLift":
					// Of the CarLift states, only "Lowered" refreshes the card.
					if (data == "Lowered")
						UpdateCard();
					break;
			}
		}

		public void ClickedOutside() {
			// Closes the card through GM's window named "CarInfo".
			GM.Instance.HideWindow("CarInfo");
		}
	}
}
