/*
 * Edit-mode selection-base component that holds settings for placing trackside objects: a source
 * object, count, alignment flag, rotation and scale.
 */
using UnityEngine;

[ExecuteInEditMode]
[SelectionBase]
public class TracksideObjects : MonoBehaviour
{
	//Editor vars
	public static string version = "TracksideObjects v0.1.1";

	//Controls
	public GameObject input;
	public int count;
	public bool align = true;
	public Vector3 objectRotation = Vector3.zero;
	public Vector3 objectScale = Vector3.one;

	//Internal data
	GameObject controlPoints;
}
