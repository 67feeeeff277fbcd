/*
 * Public OnEnter, OnExit and OnClick handlers that do nothing when called.
 */
using UnityEngine;

public class TestSimpleEvent : MonoBehaviour {

    public void OnEnter()
    {
    }

    public void OnExit()
    {
    }

    public void OnClick()
    {
    }
}
