/*
 * A clickable spot that, while active, outlines its listed components on the player's car and
 * shows its wrench sprite. Selecting it sends a CAR "Check" event with those component names
 * joined by commas.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace {
	public class MechanicSpot: MonoBehaviour {
		bool isActive;
		public bool IsActive {
			get { return isActive; }
			set {
				isActive = value;
				ShowComponents (value);
			}
		}
		public string[] components;
		SpriteRenderer wrench;

		void OnEnable () {
			wrench = GetComponent<SpriteRenderer> ();
			IsActive = false;
		}

		void OnDisable () {
			IsActive = false;
		}

		void ShowComponents (bool flag) {
			if (GM.Instance.Player.car != null) {
				foreach (string cName in components) {
					GM.Instance.Player.car.SetOutline (cName, flag);
				}
				if (wrench != null)
					wrench.enabled = flag;
			}
		}

		public void Select () {
			string msg = string.Empty;
			foreach (string cName in components) {
				if (msg.Length > 0) {
					msg += ",";
				}
				msg += cName;
			}
			// A spot with no components sends nothing.
			if (msg.Length > 0) {
				GM.Instance.Event (GameEventType.CAR, "Check", msg);
			}
		}
	}
}
