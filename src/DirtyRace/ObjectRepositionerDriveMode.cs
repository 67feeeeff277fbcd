/*
 * Restores an object to its Awake position and local rotation on certain game events, listening
 * only while enabled.
 */
using UnityEngine;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
    public class ObjectRepositionerDriveMode : MonoBehaviour
    {
         private Vector3 originalPosition = new Vector3(0, 0, 0);
        private Quaternion originalRotation = new Quaternion(0, 0, 0, 0);

        private void Awake()
        {
            originalPosition = this.transform.position;
            originalRotation = this.transform.localRotation;
        }

        private void OnEnable()
        {
            GM.OnGameEvent += ProcessGameEvent;
        }

        private void OnDisable()
        {
           GM.OnGameEvent -= ProcessGameEvent;
        }

        private void ProcessGameEvent(string eventName, string data)
        {
                // Because && binds tighter than ||, every GameModeChanged event resets the object,
                // while ResetShopBoard does so only when data equals this object's name.
                if (eventName == "GameModeChanged" || eventName == "ResetShopBoard" && data == this.gameObject.name)
                {
                    this.transform.position = originalPosition;
			        this.transform.localRotation = originalRotation;
                }
        }
    

    }
}
