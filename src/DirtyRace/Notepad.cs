/*
 * Switches a notepad between its checklist, problems and item panels in response to "Notepad" UI
 * events, hiding every panel before showing the requested one.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace {
	public class Notepad : MonoBehaviour {
		public GameObject checkingList;
		public GameObject problemsList;
		public GameObject itemList;

		private void Awake() {
			if (checkingList == null)
				Debug.LogError("CheckingListTemplate not specified.");
			if (problemsList == null)
				Debug.LogError("ProblemsListTemplate not specified.");
		}

		/// <summary>
		/// Subscribing here and unsubscribing in OnDisable keeps the handler active only while the
		/// notepad is enabled.
		/// </summary>
		private void OnEnable() {
			GM.OnUIEvent += ProcessEvent;
		}

		private void OnDisable() {
			GM.OnUIEvent -= ProcessEvent;
		}

		void Start() {
		}
		
		/// <summary>
		/// Compares data against each panel name; any other value leaves the panels unchanged.
		/// </summary>
		private void ProcessEvent(string eventName, string data) {
			if (eventName == "Notepad") {
				if (data == "Checklist")
					ShowCheckingList();				
				if (data == "Problems")
					ShowProblemsList();
				if (data == "Item")
					ShowItemList();
			}
		}

		/// <summary>
		/// Hides every list, including itemList when it is assigned.
		/// </summary>
		private void HideAll() {
			checkingList.SetActive(false);
			problemsList.SetActive(false);
			if (itemList != null)
				itemList.SetActive(false);
		}

		private void ShowCheckingList() {
			HideAll();
			checkingList.SetActive(true);
		}

		private void ShowProblemsList() {
			HideAll();
			problemsList.SetActive(true);
		}

		private void ShowItemList() {
			HideAll();
			itemList.SetActive(true);
		}
	}
}
