/*
 * Refreshes the player's name every frame from GM's player, and the car name only when a car
 * exists, so the car label keeps its last text when there is none.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace JALVIVIK.DirtyRace {
	public class CarInfoHUD : MonoBehaviour {
		public Text playerNameText;
		public Text carNameText;
		public Text carStatusText;
		public Text upradesTxt;

		public Button upgradeButton;

		void OnEnable() {
		}

		void Update() {
			var car = GM.Instance.Player.car;
			playerNameText.text = GM.Instance.Player.Name;

			if (car != null) {
				carNameText.text = car.Name;
			}
		}

		public void Upgrade() {
		}

	}

}
