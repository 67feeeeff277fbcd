/*
 * Drives a petrol station's sign and refuel offer. A random price between the minimum and maximum
 * is drawn on Awake, and again whenever a game Time event carries 0. The price is then written to
 * every child TextMesh named StationName or PriceValue. A UI Refuel event whose data matches this
 * station's id starts buying petrol from petrolMan at the current price.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
	public class PetrolStationBoard : MonoBehaviour
	{
		List<TextMesh> names = new List<TextMesh>();
		List<TextMesh> prices = new List<TextMesh>();
		public string petrolStationID = string.Empty;
		public string petrolStationName = string.Empty;
		public string petrolMan = string.Empty;
		float normalFuelPrice;
		public float minimumFuelPrice;
		public float maximumFuelPrice;

		private void Awake()
		{
			ChangePrice();
		}

		private void UpdateBoard()
		{
			// Children are searched again on each update, so the lists hold only the matching text
			// meshes present right now.
			TextMesh[] texts = GetComponentsInChildren<TextMesh>();
			names.Clear();
			prices.Clear();
			foreach (TextMesh text in texts) {
				if (text.name == "StationName") {
					names.Add(text);
					continue;
				}
				if (text.name == "PriceValue") {
					prices.Add(text);
					continue;
				}
			}

			foreach (TextMesh name in names) {
				name.text = petrolStationName;
			}

			foreach (TextMesh price in prices) {
                // Shown with two decimals, so 1.237 becomes "$1.24/L".
                price.text = string.Format("${0:F2}/L", normalFuelPrice);
            }
		}
	
		private void OnEnable()
		{
			GM.OnUIEvent += ProcessUIEvent;
			GM.OnGameEvent += ProcessGameEvent;
		}

		private void OnDisable()
		{
			GM.OnGameEvent -= ProcessGameEvent;
			GM.OnUIEvent -= ProcessUIEvent;
		}

		private void ProcessUIEvent(string eventName, string data)
		{
			switch (eventName) {
				case "Refuel":
					if (data == petrolStationID) {
						PlayerController.StartBuyingPetrol(petrolMan, normalFuelPrice);
					}
					break;
			}
		}
		private void ProcessGameEvent(string eventName, string data)
		{
			switch (eventName) {

				case "Time":

					float t = 0f;

					// Unparsable data is ignored, and only a value of exactly 0 redraws the price.
					if (float.TryParse(data, out t)) {
						if (t == 0f) {
							ChangePrice();
						}
					}

					break;

			}

		}

		private void ChangePrice()
		{
            normalFuelPrice = Random.Range(minimumFuelPrice, maximumFuelPrice);
			UpdateBoard();

		}
	}
}
