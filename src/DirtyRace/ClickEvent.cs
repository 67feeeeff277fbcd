/*
 * When the mouse goes down on this object's collider, raises the configured GM event and plays the
 * UI click sound.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace {
	public class ClickEvent : MonoBehaviour {
		public GameEventType eventType = GameEventType.UI;
		public string eventName = string.Empty;
		public string data = string.Empty;

		void OnMouseDown() {
			GM.Instance.Event(eventType, eventName, data);
			AudioManager.Instance.PlaySound("sfx.ui.onClick");
		}
    }
}
