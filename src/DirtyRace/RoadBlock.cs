using UnityEngine;

/// <summary>
/// Road blocks for specific roads
/// Having a trackID specified disables the block when the specific track is unlocked.
/// Otherwise, the block is enabled while walking.
/// </summary>

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// Shows or hides every child object to open or block a road, driven by race, game and UI
    /// events.
    /// </summary>
    public class RoadBlock : MonoBehaviour
    {
        /// <summary>
        /// Empty means the main-road block, which tracks walking mode instead of track unlocks.
        /// </summary>
        public string trackID = string.Empty; // specific track id which causes roadblock del. None for main road.

        /// <summary>
        /// Unity enable method
        /// </summary>
        private void OnEnable()
        {
            // Each handler is subscribed here and removed in OnDisable; the pairing keeps a
            // disabled block from reacting to events.
            GM.OnGameEvent += new GM.GameEvent(ProcessGameEvent);
            GM.OnRaceEvent += new GM.GameEvent(ProcessRaceEvent);
            GM.OnUIEvent   += new GM.GameEvent(ProcessUIEvent);


            // State is set right on enable, because events fired while the object was inactive
            // were never received.
            if (!string.IsNullOrEmpty(trackID))
                EnableRoadBlock(RaceManager.Instance.IsLocked(trackID));
            else if(GM.Instance.gameController != null && GM.Instance.gameController.player != null && GM.Instance.gameController.player.state == PlayerController.State.WALK)
                EnableRoadBlock(true);
            else
                EnableRoadBlock(false);
        }

        /// <summary>
        /// Unity disable method
        /// </summary>
        private void OnDisable()
        {
            GM.OnGameEvent -= new GM.GameEvent(ProcessGameEvent);
            GM.OnRaceEvent -= new GM.GameEvent(ProcessRaceEvent);
            GM.OnUIEvent   -= new GM.GameEvent(ProcessUIEvent);
        }


        /// <summary>
        /// Process game event
        /// </summary>
        /// <param name="eventName">Event name</param>
        /// <param name="data">Event data</param>
        private void ProcessGameEvent(string eventName, string data)
        {
            // Only an unlock whose data equals this trackID opens the block; other unlocks are
            // ignored.
            if (eventName == "UnlockRace" && data == trackID)
            {
                EnableRoadBlock(false);
            }
            else if(eventName == "GameModeChanged")
            {
                // Walking wins over track state, so on a mode change even an unlocked track road
                // is blocked while on foot.
                if(GM.Instance.gameController != null && GM.Instance.gameController.player != null && GM.Instance.gameController.player.state == PlayerController.State.WALK)
                    EnableRoadBlock(true);
                else if (!string.IsNullOrEmpty(trackID))
                    EnableRoadBlock(RaceManager.Instance.IsLocked(trackID));
                else
                    EnableRoadBlock(false);
            }
        }

        /// <summary>
        /// Process a race event
        /// </summary>
        /// <param name="eventName">Event name</param>
        /// <param name="data">Event data</param>
        private void ProcessRaceEvent(string eventName, string data)
        {
            // Any accepted race blocks every road block, whatever its trackID.
            if (eventName == "Accepted")
            {
                EnableRoadBlock(true);
            }
        }

        /// <summary>
        /// process UI event
        /// </summary>
        /// <param name="eventName">event name</param>
        /// <param name="data">event data</param>
        private void ProcessUIEvent(string eventName, string data)
        {
            // Leaving a track restores the unlock-based state without checking whether the player
            // is walking.
            if (eventName == "LeaveTrack")
            {
                if (!string.IsNullOrEmpty(trackID))
                    EnableRoadBlock(RaceManager.Instance.IsLocked(trackID));
                else
                    EnableRoadBlock(false);
            }
        }

        /// <summary>
        /// Enable/disable the roadblock
        /// </summary>
        /// <param name="flag">Enable flag</param>
        private void EnableRoadBlock(bool flag)
        {
            // Only direct children are toggled; the root stays active so its event subscriptions
            // survive.
            foreach (Transform child in transform)
            {
                child.gameObject.SetActive(flag);
            }
        }

    } // Class RoadBlock
} // Namespace JALVIVIK.DirtyRace
