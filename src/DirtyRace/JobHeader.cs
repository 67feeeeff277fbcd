/*
 * UI panel for the active job: Job fills in the customer, car and problem texts, and this
 * component keeps the balance text current by redrawing it on each "Balance" game event while
 * enabled.
 */
using JALVIVIK;
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace {
	/// <summary>
	/// Job header in the left top corner
	/// </summary>
	public class JobHeader : MonoBehaviour {
		#region Variables
		public Text customer;
		public Text car;
		public Text problem;
		public Text balance;

		private Driver player;
		#endregion

		#region Init
		private void Awake() {
			player = GM.Instance.Player;
		}

		/// <summary>
		/// Subscribing here and unsubscribing in OnDisable keeps a disabled or destroyed header
		/// from receiving events.
		/// </summary>
		private void OnEnable() {
			GM.OnGameEvent += ProcessGameEvent;
			player = GM.Instance.Player;
			UpdateBalance();
		}

		private void OnDisable() {
			GM.OnGameEvent -= ProcessGameEvent;
		}

		private void ProcessGameEvent(string eventName, string data) {
			if (eventName == "Balance") {
				UpdateBalance();
			}
		}
		#endregion

		private void UpdateBalance() {
			balance.text = I18n.Currency(player.Balance);
		}
	}
}
