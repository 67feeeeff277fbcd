/*
 * Finds the nearest TestComponent on this object or any ancestor by walking up the transform
 * hierarchy.
 */
using UnityEngine;

public class TestGetComponent : MonoBehaviour {
    public GameObject testObj;

    TestComponent test;

    void Awake()
    {

    }

    public TestComponent GetParentComp()
    {
        return (TestComponent)FindComponentUp(this.transform, "TestComponent");
    }

	void Start () {
	    
	}
	
	void Update () {
	   
	}

    /// <summary>
    /// Stops at the first match or at the root, returning null when none exists.
    /// </summary>
    public Component FindComponentUp(Transform tr, string compName)
    {
        Component comp = tr.GetComponent(compName);

        if (comp == null && tr.parent != null)
            return FindComponentUp(tr.parent, compName);

        return comp;
    }

}
