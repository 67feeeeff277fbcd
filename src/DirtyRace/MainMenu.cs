/*
 * While enabled, this deactivates the game controller's player when one exists, routes the menu
 * button to a Hide event for MainMenu, and counts toward MenuRefCount. OnDisable reverses each
 * step. ProcessUIEvent answers the quit popup.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
	public class MainMenu : MonoBehaviour 
	{
		private void OnEnable ()
		{
			GM.OnUIEvent += ProcessUIEvent;

			if (GM.Instance.gameController != null && GM.Instance.gameController.player != null)
			{
				GM.Instance.gameController.player.IsActive = false;
			}

			GM.Instance.RegisterMenuButtonHandler(OnMenuButtonDown);

			GM.Instance.MenuRefCount++;
		}
		
		private void OnDisable ()
		{
			GM.OnUIEvent -= ProcessUIEvent;

			if (GM.Instance.gameController != null && GM.Instance.gameController.player != null)
			{
				GM.Instance.gameController.player.IsActive = true;
			}

			GM.Instance.UnregisterMenuButtonHandler(OnMenuButtonDown);

			GM.Instance.MenuRefCount--;
		}

		public void ProcessUIEvent (string eventName, string data)
		{
			if (eventName == "common.quit.text")
			{
				// The profile is saved before Application.Quit; the no answer or the menu button
				// only close the popup.
				if (data == "common.quit.yes")
				{
					Profile.Instance.Save();

					Application.Quit();
				}
				else if (data == "common.quit.no" || data == "MenuButton")
				{
					GM.Instance.HidePopup();
				}
			}
		}

		private void OnMenuButtonDown()
		{
			GM.Instance.Event(GameEventType.UI, "Hide", "MainMenu");
		}
	}
}
