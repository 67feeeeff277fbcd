/*
 * Holds the game states that SetState maps to control modes, the modes themselves, and a
 * shift-permission flag that forwards to the player's current car.
 */
using UnityEngine;
using Rewired;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
    public sealed partial class PlayerController : MonoBehaviour
    {
        public enum State
        {
            MENU,
            GARAGE,
            DRIVE,
            PARKING,
            WALK,
            HOME
        }

        public enum Mode
        {
            None,
            Menu,
            Car,
            Garage,
            Avatar,
            Home
        }

        /// <summary>
        /// Reads and writes straight through to GM.Instance.Player.car, so a car must be set before
        /// this is used.
        /// </summary>
        public bool shiftAllowed
        {
            get { return GM.Instance.Player.car.ShiftAllowed; }
            set { GM.Instance.Player.car.ShiftAllowed = value; }
        }
    }
}
