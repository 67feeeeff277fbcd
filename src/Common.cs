/*
 * Returns true exactly when obj is non-null under Unity's null comparison.
 */
using UnityEngine;

public static class Common
{
	public static bool check(GameObject parent, GameObject obj, string name)
	{
		if (obj == null)
		{
			return false;
		}
		return true;
	}
}
