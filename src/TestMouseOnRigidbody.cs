using UnityEngine;

public class TestMouseOnRigidbody : MonoBehaviour {

	void OnMouseEnter()
    {
        #if DEVELOPMENT_BUILD || UNITY_EDITOR
        Debug.Log("Mouse ENTER - " + transform.name);
        #endif
    }

    void OnMouseDown()
    {
        #if DEVELOPMENT_BUILD || UNITY_EDITOR
        Debug.Log("Mouse DOWN - " + transform.name); 
        #endif
    }

    void OnMouseUp()
    {
        #if DEVELOPMENT_BUILD || UNITY_EDITOR
        Debug.Log("Mouse UP - " + transform.name);
        #endif
    }

    void OnMouseExit()
    {
        #if DEVELOPMENT_BUILD || UNITY_EDITOR
        Debug.Log("Mouse EXIT - " + transform.name); 
        #endif
    }
}
