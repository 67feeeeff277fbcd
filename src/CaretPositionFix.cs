/*
 * Exposes a Text reference and a pivot vector for setting in the Inspector.
 */
using UnityEngine;
using UnityEngine.UI;

public class CaretPositionFix : MonoBehaviour {

	public Text text;
	public Vector2 newPivot;

	void Start() {
	}

}
