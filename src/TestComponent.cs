/*
 * Empty behaviour that TestGetComponent looks for up the hierarchy.
 */
using UnityEngine;

public class TestComponent : MonoBehaviour {

	void Start () {
	    
	}
	
	void Update () {
	   
	}
}
