using UnityEngine;

namespace JALVIVIK.DirtyRace {
	/// <summary>
	/// Represents one click point on a map - mission start, race start, etc.
	/// </summary>
	public class MapIcon : MonoBehaviour {
		public string eventName;
		public SpriteRenderer icon;

		private MeshCollider meshCollider;

		private void OnEnable() {
			// The hover sprite starts hidden and shows only while the pointer is over a valid
			// icon.
			icon.enabled = false;
			GM.OnUIEvent += ProcessUIEvent;
			meshCollider = GetComponent<MeshCollider>();
		}

		private void OnDisable() {
			GM.OnUIEvent -= ProcessUIEvent;
		}

		/// <summary>
		/// Process incoming UI events (Show(Map|Help), NewMechanicMode)
		/// </summary>
		/// <param name="eventName"></param>
		/// <param name="data"></param>
		public void ProcessUIEvent(string eventName, string data) {
			switch (eventName) {
				case "Show":
					if (data == "Map") {
						ShowMap();
					}
					if (data == "Help") {
						ShowHelp();
					}
					break;
				
				case "NewMechanicMode":
					// The collider takes clicks only in "Normal" mode; any other mode turns it
					// off.
					if (meshCollider != null) {
						if (data == "Normal") {
							meshCollider.enabled = true;
						}
						else {
							meshCollider.enabled = false;
						}
					}
					break;
			}
        }

		/// <summary>
		/// Left mouse button click
		/// </summary>
		private void OnMouseDown() {
			if (!IsValidClick()) {
				icon.enabled = false;
				return;
			}
			// The click sound is skipped when busy, but the Show event is still sent; handlers
			// such as Map check Busy themselves.
			if (!GM.Instance.Player.Busy) {
				AudioManager.Instance.PlaySound("sfx.ui.onClick");
			}
			GM.Instance.Event(GameEventType.UI, "Show", eventName);
		}

		/// <summary>
		/// Mouse over
		/// </summary>
		private void OnMouseEnter() {
			// If current mission does not allow map (e.g. race start)...
			if (!IsValidClick()) {
				icon.enabled = false;
			}
			else {
				icon.enabled = true;
			}
		}

		private bool IsValidClick() {
			// If current mission does not allow buttons (e.g. race start)...
			Mission mission = MissionControl.Instance.Mission;
			// Clicks are refused during a job, when the mission forbids buttons, or for the map
			// without a car.
			if (!GM.Instance.IsValidClick || (mission != null && !mission.AllowButtons()) || GM.Instance.Player.job != null || 
					(eventName == "Map" && GM.Instance.Player.car == null)) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Mouse leave
		/// </summary>
		private void OnMouseExit() {
			icon.enabled = false;
		}

		/// <summary>
		/// Show map UI
		/// </summary>
		private void ShowMap() {
			if (GM.Instance.gameController == null || GM.Instance.gameController.player == null) {
				return;
			}
			// 200 is passed unchanged to CreateUI for both map and help.
			GM.Instance.CreateUI("Map", 200);
        }

		/// <summary>
		/// Show help UI
		/// </summary>
		private void ShowHelp() {
			GM.Instance.CreateUI("Help", 200);
        }
	}
}
