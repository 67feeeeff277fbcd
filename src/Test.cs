/*
 * Awake runs root's upward TestComponent search and ignores the result.
 */
using UnityEngine;

public class Test : MonoBehaviour {

    public TestGetComponent root;

    void Awake()
    {
        if (root.GetParentComp() != null) ;
        else;
    }
	void Update () {
	}

}
