/*
 * Counts toward GM.Instance.MenuRefCount for as long as it is enabled.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
	public class Legal : MonoBehaviour
	{
		private void OnEnable ()
		{
			GM.Instance.MenuRefCount++;
		}

		private void OnDisable ()
		{
			GM.Instance.MenuRefCount--;
		}
	}
}
