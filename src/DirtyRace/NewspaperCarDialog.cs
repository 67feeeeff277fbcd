/*
 * Fills a newspaper car-ad dialog from an Ad: speaker name, localized purchase text with the
 * price, car photo and favorite icons. If the player does not already own the car, it also shows
 * specs read from a temporarily spawned car. While enabled, it refreshes the favorite icons on
 * "answer_favorite" and closes itself when the menu button is pressed.
 */
using UnityEngine;
using UnityEngine.UI;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
	public class NewspaperCarDialog : MonoBehaviour
	{
		public Text speaker;
		public Text text;
		public Image carPic;
		public Image favoriteOn;
		public Image favoriteOff;
		public Text type;
		public Text year;
		public Text motorText;
		public Text licensePlate;
		public Text power;
		public Text topSpeed;
		public Text milage;
		public Text fuel;

		private Ad ad;

		void OnEnable()
		{
			GM.OnUIEvent += ProcessUIEvent;
			GM.Instance.RegisterMenuButtonHandler(OnMenuButtonDown);
		}

		void OnDisable()
		{
			GM.OnUIEvent -= ProcessUIEvent;
			GM.Instance.UnregisterMenuButtonHandler(OnMenuButtonDown);
		}

		public void SetAd(string speakerName, Ad ad)
		{
			// Kept so later "answer_favorite" events can refresh the icons from this ad.
			this.ad = ad;

			if (speaker != null)
				speaker.text = speakerName;

			if (text != null)
			{
				string t = string.Format("{0}\n\n{1}\n\n{2} {3}$", I18nExtension.i18n("dialog.ad_buy1.text"), ad.Text, I18nExtension.i18n("dialog.ad_buy1.text2"), ad.price);
				text.text = I18nExtension.unescape(t);
			}

			if (carPic != null)
			{
				// The sprite is loaded from Resources under NewspaperUI.carPhotoPath plus the ad's
				// image name; if nothing loads, the current sprite stays.
				string photoPath = NewspaperUI.carPhotoPath + ad.image;
				Sprite p = Resources.Load<Sprite>(photoPath);
				if (p != null)
					carPic.sprite = p;
			}

			UpdateFavoriteButton();

			// Only the first entry of ad.items is treated as the car, and if the player already
			// owns it the spec texts are left unchanged.
			if (GM.Instance.Player.HasCar(ad.items[0]))
				return;

			// A car is created at the origin only to read its Stats and Motor, then removed by
			// name once the texts are filled.
			CarLogic car = GM.Instance.GetCar(ad.items[0], string.Empty, Vector3.zero, default(Quaternion));

			if (car != null)
			{
				type.text = car.carBrand;

				Stats stats = (Stats)car.Get("Stats", "Root");
				Motor motor = (Motor)car.Get("Motor", "Root");

				if (stats != null)
				{
					year.text = stats.ModelYear.ToString();
					milage.text = I18n.Number(stats.Mileage, false);
					topSpeed.text = stats.TopSpeed.ToString("F0") + " Km/h";
					licensePlate.text = stats.NumberPlate;
				}

				if (motor != null)
				{
					motorText.text = I18nExtension.i18n("vcomp.name." + motor.name);
					// The actual output is used once the motor is inited, otherwise its nominal
					// HP.
					power.text = motor.Inited ? motor.ActualHP.ToString("F0") + " HP" : motor.HP.ToString("F0") + " HP";
					// fuelEconomy is scaled by 1000 and shown with one decimal, e.g. 0.0085 gives
					// "8.5L/100 Km".
					fuel.text = (motor.fuelEconomy * 1000.0f).ToString("F1") + "L/100 Km";
				}

				GM.Instance.RemoveCar(car.name);
			}
		}

		private void ProcessUIEvent(string eventName, string data)
		{
			switch (eventName)
			{
				case "answer_favorite":
					UpdateFavoriteButton();
					break;
			}
		}

		private void UpdateFavoriteButton()
		{
			if (ad != null)
			{
				if (favoriteOn != null)
					favoriteOn.enabled = ad.favorite;
				
				if (favoriteOff != null)
					favoriteOff.enabled = !ad.favorite;
			}
			else
			{
				// Without an ad the icons fall back to the not-favorite state.
				favoriteOn.enabled = false;
				favoriteOff.enabled = true;
			}
		}

		private void OnMenuButtonDown()
		{
			GM.Instance.DestroyUI(name);
		}
	}
}
