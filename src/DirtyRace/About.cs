/*
 * Shows the version string from GM in an optional Text field, and counts itself as an open menu by
 * raising GM's MenuRefCount while enabled and lowering it when disabled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace {
	public class About : MonoBehaviour {
		public Text versionNumber;

		void Start() {
			if (versionNumber == null) {
				return;
			}
			versionNumber.text = GM.VersionNumber;
		}

		void OnEnable() {
			// Paired with the decrement in OnDisable, so the count tracks only menus that are
			// enabled right now.
			GM.Instance.MenuRefCount++;
		}

		void OnDisable() {
			GM.Instance.MenuRefCount--;
		}
	}
}
