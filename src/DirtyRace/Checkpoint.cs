/*
 * Acts as a trigger volume that reports a car passing through it as a RACE "Checkpoint" event
 * carrying "carName,Event". Only colliders named "body" count, and each car is tracked by name
 * while inside, so repeated enters report just once until that car leaves.
 */
using UnityEngine;
using System.Collections.Generic;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
    public class Checkpoint : MonoBehaviour
    {
        public string Event;
        /// <summary>
        /// Names of the cars currently inside; the list is cleared on disable so a re-enabled
        /// checkpoint starts empty.
        /// </summary>
        private List<string> carsInside = new List<string>();

        public float positionOnTrack = 0f;

        private void OnDisable()
        {
            carsInside.Clear();
        }

        void OnTriggerEnter(Collider other)
        {
            if (other.name == "body") {
                CarLogic car = other.GetComponentInParent<CarLogic>();
                if (car != null && !carsInside.Contains(car.name)) {
                    carsInside.Add(car.name);
                    GM.Instance.Event(GameEventType.RACE, "Checkpoint", car.name + "," + Event, 0);
                }
            }
        }


        void OnTriggerExit(Collider other)
        {
            if (other.name == "body") {
                CarLogic car = other.GetComponentInParent<CarLogic>();
                if (car != null && carsInside.Contains(car.name))
                    carsInside.Remove(car.name);
            }
        }

    }
}
