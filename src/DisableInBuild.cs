/*
 * Deactivates its own GameObject as soon as the component is enabled.
 */
using UnityEngine;

public class DisableInBuild : MonoBehaviour
{
	void OnEnable()
	{
		gameObject.SetActive(false);
	}
}
