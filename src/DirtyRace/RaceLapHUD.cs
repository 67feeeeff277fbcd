/*
 * Shows a lap race's time, the last lap time, the position and the laps completed against the
 * total for the race's first driver, updated every frame.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    public class RaceLapHUD : MonoBehaviour
    {
        public Text timeText;
        public Text laptimeText;
        public Text lapsText;
        public Text posText;

        Driver driver;
        RaceLap race;

        void Update()
        {
            // The race is read again every frame, and the explicit cast throws if the current race
            // is not a RaceLap.
            race = (RaceLap)RaceManager.Instance.Race;
            if (race != null)
            {
                driver = race.drivers[0];

                if (driver == null)
                    return;

                timeText.text = race.RaceTime.ToString("0.00");
                lapsText.text = driver.result.laps.Count.ToString("0") + "I " + race.numberOfLaps.ToString("0");
                laptimeText.text = driver.result.LastLaptime.ToString("0.00");
                posText.text = driver.result.position.ToString("0");
            }
        }
    }
}
