/*
 * While this help screen is enabled, it counts toward GM's MenuRefCount, and the menu button
 * destroys the UI named after this GameObject.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
	public class Help : MonoBehaviour
	{
		private void OnEnable ()
		{
			GM.Instance.RegisterMenuButtonHandler(OnMenuButtonDown);

			GM.Instance.MenuRefCount++;
		}

		private void OnDisable ()
		{
			GM.Instance.UnregisterMenuButtonHandler(OnMenuButtonDown);

			GM.Instance.MenuRefCount--;
		}

		private void OnMenuButtonDown ()
		{
			GM.Instance.DestroyUI(name);
		}
	}
}
