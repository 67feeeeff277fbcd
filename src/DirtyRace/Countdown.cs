/*
 * Shows race countdown values in a Text while enabled. It subscribes to race events and the menu
 * button handler in OnEnable and removes both in OnDisable.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
	public class Countdown : MonoBehaviour
	{

		public Text counter;

		void Awake()
		{
		}


		void OnEnable()
		{
			GM.OnRaceEvent += this.ProcessRaceEvent;
			GM.Instance.RegisterMenuButtonHandler(OnMenuButtonDown);
		}
		
		void OnDisable()
		{
			GM.OnRaceEvent -= this.ProcessRaceEvent;
			GM.Instance.UnregisterMenuButtonHandler(OnMenuButtonDown);
		}


		public void ProcessRaceEvent(string eventName, string data)
		{
			if (counter == null)
			{
				return;
			}

			if (eventName == "Countdown")
			{
				// At zero it shows the localized final message and destroys its own object one
				// second later.
				if (data == "0")
				{
					counter.text = "message.countdown_zero".i18n();
					GameObject.Destroy(this.gameObject, 1);
				}
				else
				{
					counter.text = data;
				}
			}
		}

		private void OnMenuButtonDown()
		{
		}
	}
}
