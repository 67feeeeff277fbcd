/*
 * Shows the running race clock as a main time text plus a separate hundredths text, and two popups
 * for a checkpoint time and a checkpoint time difference, each hidden again four seconds after it
 * appears. OnEnable hides both popups and subscribes ProcessUIEvent to GM.OnUIEvent, and OnDisable
 * unsubscribes it. ProcessUIEvent splits the event data into a main part and a hundredths part and
 * passes them to the matching Show method, which sets that popup's timer. Update checks both
 * timers each frame and then redraws the clock from the live race time, or from result when it is
 * set.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text;
using Rewired;

using DriverIdx = JALVIVIK.DirtyRace.SpeedRaceInfoHUD.DriverIdx;

namespace JALVIVIK.DirtyRace
{

    public class StreetRaceInfoHUD : MonoBehaviour
    {
        public Text actualTime;
        public Text actualTimeHundredths;
        public Text cpTime;
        public Text cpTimeHundredths;
        public Text cpTimeDiff;
        public Text cpTimeHundredthsDiff;
        private float cpTimeTimer = 0;
        private float cpTimeDiffTimer = 0;

        /// <summary>
        /// -1 means the clock follows the live RaceTime. Any other value is shown instead, which
        /// freezes the display.
        /// </summary>
        public float result = -1;
        private StringBuilder stringBuilder = new StringBuilder(16);

        private void OnEnable()
        {
            if (actualTime == null)
            {
            }

            if (actualTimeHundredths == null)
            {
            }

            if (cpTime == null)
            {
            }

            if (cpTimeHundredths == null)
            {
            }

            if (cpTimeDiff == null)
            {
            }

            if (cpTimeHundredthsDiff == null)
            {
            }

            ShowCheckpointTime(false);//Clear
            ShowCheckpointDiffTime(false);//Clear

            GM.OnUIEvent += ProcessUIEvent;
        }

        private void OnDisable()
        {
            GM.OnUIEvent -= ProcessUIEvent;
        }


        private void Update()
        {
            if (RaceManager.Instance.Race == null)
                return;

        

            // The two popup timers expire independently of each other.
            if (cpTimeTimer != 0 && Time.time > cpTimeTimer)
            {
                ShowCheckpointTime(false);
            }
            if (cpTimeDiffTimer != 0 && Time.time > cpTimeDiffTimer)
            {
                ShowCheckpointDiffTime(false);
            }



            float secs;
            if (result == -1)
            {
                secs = RaceManager.Instance.Race.RaceTime;
            }
            else
            {
                secs = result;
            }


            // Keeps only the fractional part, truncated to two digits. For example, 83.456 s gives
            // 45.6, which floors to 45.
            float hundredths = Mathf.Floor((secs - Mathf.Floor(secs)) * 100);


            actualTime.text = stringBuilder.GetTimeString(secs, false);
            stringBuilder.Clear();
            stringBuilder.Append(".");
            stringBuilder.Concat((int)hundredths, 2);
            actualTimeHundredths.text = stringBuilder.ToString();
        }


        public void ProcessUIEvent(string eventName, string data)
        {
            // ignore events not for us
            if (eventName == "checkpoint_time")
            {
                // The first five characters go to the main text and the rest to the hundredths
                // text. Data shorter than five characters makes Substring throw.
                string time = data.Substring(0, 5);
                string hundredths = data.Substring(5);
                ShowCheckpointTime(true, time, hundredths);
            }
            else if (eventName == "checkpoint_time_diff")
            {
                // The split falls one character later than for checkpoint_time. The leading
                // character decides the colour in ShowCheckpointDiffTime.
                string time = data.Substring(0, 6);
                string hundredths = data.Substring(6);
                ShowCheckpointDiffTime(true, time, hundredths);
            }
        }

        /// <summary>
        /// Returns early when hiding popups that are already hidden. Showing them sets a
        /// four-second expiry that Update checks.
        /// </summary>
        private void ShowCheckpointTime(bool active, string time = "", string hundredths = "")
        {
            if ((cpTime == null || cpTimeHundredths == null || !(active || cpTime.gameObject.activeSelf || cpTimeHundredths.gameObject.activeSelf)))
            {
                return;
            }
            cpTime.text = time;
            cpTime.gameObject.SetActive(active);
            cpTimeHundredths.text = hundredths;
            cpTimeHundredths.gameObject.SetActive(active);
            cpTimeTimer = active ? Time.time + 4.0f : 0; //= time + 4 s
        }

        private void ShowCheckpointDiffTime(bool active, string time = "", string hundredths = "")
        {
            if ((cpTimeDiff == null || cpTimeHundredthsDiff == null || !(active || cpTimeDiff.gameObject.activeSelf || cpTimeHundredthsDiff.gameObject.activeSelf)))
            {
                return;
            }
            // A leading "+" is shown in green. Anything else is shown in red, including the empty
            // string passed when hiding.
            if (time.StartsWith("+"))
            {
                cpTimeDiff.color = Color.green;
                cpTimeHundredthsDiff.color = Color.green;
            }
            else
            {
                cpTimeDiff.color = Color.red;
                cpTimeHundredthsDiff.color = Color.red;
            }

            cpTimeDiff.text = time;
            cpTimeDiff.gameObject.SetActive(active);
            cpTimeHundredthsDiff.text = hundredths;
            cpTimeHundredthsDiff.gameObject.SetActive(active);
            cpTimeDiffTimer = active ? Time.time + 4.0f : 0; //= time + 4 s
        }

    }
}
