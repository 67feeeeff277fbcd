/*
 * Shows GM.Instance.Clock as an mm:ss label on a child Text named Clock, which Awake finds once
 * (the last match, inactive ones included) and Update refreshes each frame.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    public class ClockText : MonoBehaviour {

    Text text;

        // Use this for initialization
        void Awake () {
        Text[] tempTexts = GetComponentsInChildren<Text>(true);

        foreach (var obj in tempTexts)
        {
            if (obj.name == "Clock")
            {
                text = obj;
            }
        }
    }
	
	// Update is called once per frame
	void Update () {
	    if(text != null)
        {
            float min = GM.Instance.Clock;
            // Clock is read as minutes, so 2.5 shows 02:30.
            float sec = (GM.Instance.Clock - Mathf.Floor(GM.Instance.Clock)) * 60;
            text.text = string.Format("{0:00}:{1:00}", Mathf.Floor(min), Mathf.Floor(sec));
        }

	}
}
}
