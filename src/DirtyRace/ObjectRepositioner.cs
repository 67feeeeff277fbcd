/*
 * Puts an object back where it was at Awake whenever a race Restart or Ready event arrives,
 * listening only while enabled.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    public class ObjectRepositioner : MonoBehaviour
    {
        private Vector3 originalPosition = new Vector3(0, 0, 0);
        private Quaternion originalRotation = new Quaternion(0, 0, 0, 0);

        private void Awake()
        {
            // Position is stored in world space and rotation in local space, and each is restored
            // in the same space; the zero defaults above are replaced here.
            originalPosition = this.transform.position;
            originalRotation = this.transform.localRotation;
        }

        private void OnEnable()
        {
            GM.OnRaceEvent += ProcessRaceEvent;
        }

        private void OnDisable()
        {
            GM.OnRaceEvent -= ProcessRaceEvent;
        }

        private void ProcessRaceEvent(string eventName, string data)
        {
                if (eventName == "Restart" || eventName == "Ready")
                {
                    this.transform.position = originalPosition;
			        this.transform.localRotation = originalRotation;
                }
        }
    }

}
