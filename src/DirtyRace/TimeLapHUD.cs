/*
 * Drives the time-trial HUD every frame: the current lap, running, last and best lap times, a list
 * of finished laps, the gold, silver and bronze target times, and checkpoint split pop-ups.
 * OnEnable fills in the target times and subscribes to GM's UI events. Checkpoint messages from
 * those events show split texts, which Update hides again after four seconds. Update waits until a
 * player exists and the race manager's race is a TimeLap. It then resizes the lap list through
 * RefreshUILayout before filling its rows, and calls MarkTarget when the trial mode changes. All
 * text is built in one reused StringBuilder.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Text;
using System.Collections.Generic;

namespace JALVIVIK.DirtyRace
{
    public class TimeLapHUD : MonoBehaviour
    {
        // perplayer
        public Text lap;
        /// <summary>
        /// Shows the total number of laps; it is hidden in practice mode.
        /// </summary>
        public Text lapCount;
        public Text actualTime;
        public Text actualTimeHundredths;
        public Text bestTime;
        public Text bestTimeHundredths;
        public Text lastTime;
        public Text lastTimeHundredths;

        // checkpoint
        public Text cpTime;
        public Text cpTimeHundredths;
        public Text cpTimeDiff;
        public Text cpTimeHundredthsDiff;
        /// <summary>
        /// Time.time at which the checkpoint time hides itself; 0 means nothing is scheduled.
        /// </summary>
        private float cpTimeTimer = 0.0f;
        private float cpTimeDiffTimer = 0.0f;

        // target
        public RectTransform silverLine;
        public RectTransform bronzeLine;
        public RectTransform timeListBottom;
        public Text goldTime;
        public Text goldTimeHundredths;
        public Image goldTropy;
        public Text silverTime;
        public Text silverTimeHundredths;
        public Image silverTropy;
        public Text bronzeTime;
        public Text bronzeTimeHundredths;
        public Image bronzeTropy;
        public RectTransform timesLabel;
        public GameObject targetTimes;

        // position
        public RectTransform positionsSection;
        public RectTransform positionListTop;
        public RectTransform positionTemplate;
        public RectTransform positionDisplayBottom;

        // trial
        private TimeLap race;
        private Driver player;
        /// <summary>
        /// The trial mode, as an int, that MarkTarget last applied; it starts at 0, and MarkTarget
        /// runs only when the race's mode differs from it.
        /// </summary>
        private int mode;
        /// <summary>
        /// Most lap rows the list shows; with more finished laps, only the newest ones appear.
        /// </summary>
        public int lapsToDisplay = 10;

        // perf
        private StringBuilder stringBuilder = new StringBuilder(16);
        /// <summary>
        /// Row instances created by RefreshUILayout, in display order; Update fills them by index.
        /// </summary>
        private List<RectTransform> positions = new List<RectTransform>();

        private void Awake()
        {

        }

        private void OnEnable()
        {
            // The target times are read only here, so they stay empty if no TimeLap race exists
            // when the HUD is enabled.
            SetFixTimes();
            positions.Clear();
            player = GM.Instance.Player;

            // Paired with the removal in OnDisable, so a disabled HUD receives no checkpoint
            // events.
            GM.OnUIEvent += ProcessUIEvent;
            ShowCheckpointTime(false);
            ShowCheckpointDiffTime(false);
        }

        private void OnDisable()
        {
            GM.OnUIEvent -= ProcessUIEvent;
        }

        private void Update()
        {
            // The player may not exist yet at enable time, so it is fetched again until it
            // appears.
            if(player == null)
            {
                player = GM.Instance.Player;
            }

            if(player == null) return;
            race = RaceManager.Instance.Race as TimeLap;
            if(race == null) return;
		    
            float time;
            float hundredths;

            // checkpoint time timer
            if(cpTimeTimer > 0.0f)
            {
                // Checks the deadline set by ShowCheckpointTime; hiding resets the timer to 0, so
                // the check stops after it fires once.
                if(Time.time > cpTimeTimer)
                {
                    ShowCheckpointTime(false);
                }
            }

            // checkpoint diff time timer
            if(cpTimeDiffTimer > 0.0f)
            {
                if(Time.time > cpTimeDiffTimer)
                {
                    ShowCheckpointDiffTime(false);
                }
            }

            // UI

            RefreshUILayout((player.result.laps.Count <= lapsToDisplay) ? player.result.laps.Count : lapsToDisplay);
 		    
		    if(race.trialMode != TimeLap.TimetrialMode.PRACTICE)
		    {
                lapCount.gameObject.SetActive(true);
                stringBuilder.Clear();
                stringBuilder.Append("I ");
                // Concat writes the lap total as plain digits after the prefix, giving for example
                // "I 5".
                stringBuilder.Concat(race.numberOfLaps);
                lapCount.text = stringBuilder.ToString();
		    }
		    else
		    {
                lapCount.gameObject.SetActive(false);
		    }

		    // Fixed target
            targetTimes.SetActive(true);

		    // Fixed position
            positionListTop.gameObject.SetActive(player.result.laps.Count != 0);
            positionDisplayBottom.gameObject.SetActive(player.result.laps.Count != 0);
            timesLabel.gameObject.SetActive(player.result.laps.Count != 0);

            if(mode != (int)race.trialMode)
            {
                MarkTarget();
            }

            time = 0;
            hundredths = 0;

            if(race != null && race.drivers != null && race.drivers.Count > 0)
            {
                // The current lap, running time and last lap come from the race's first driver,
                // while the best time and the lap list come from the player's result.
                Driver driver = race.drivers[0];

                if(driver == null) return;
                // Finished laps plus one, capped at the race's lap count when that is positive:
                // after finishing all 3 of 3 laps it still shows 3. A lap count of 0 means no cap.
                int lap1 = driver.result.laps.Count + 1;
                if(race.numberOfLaps > 0)
                {
                    lap1 = lap1 < race.numberOfLaps ? lap1 : race.numberOfLaps;
                }
                stringBuilder.Clear();
                stringBuilder.Concat(lap1);
                lap.text = stringBuilder.ToString();

                // Shows zero until the driver has passed a checkpoint.
                time = driver.checkpointCount >0 ? driver.Laptime : 0.0f;
                stringBuilder.Clear();
                stringBuilder.AppendTime(time, false);
                actualTime.text = stringBuilder.ToString();

                // The fraction is cut, not rounded: 83.476 s gives "01:23" from AppendTime and 47
                // here, shown as ".47".
                hundredths = Mathf.Floor((time - Mathf.Floor(time)) * 100);
                stringBuilder.Clear();
                stringBuilder.Append(".");
                stringBuilder.Concat((int)hundredths, 2);
                actualTimeHundredths.text = stringBuilder.ToString();

                time = driver.result.LastLaptime;
                // A last lap time of exactly 0 means no lap yet, so placeholders are shown.
                if(time != 0.0f)
                {
                    stringBuilder.Clear();
                    stringBuilder.AppendTime(time, false);
                    lastTime.text = stringBuilder.ToString();

                    hundredths = Mathf.Floor((time - Mathf.Floor(time)) * 100);
                    stringBuilder.Clear();
                    stringBuilder.Append(".");
                    stringBuilder.Concat((int)hundredths, 2);
                    lastTimeHundredths.text = stringBuilder.ToString();
                }
                else
                {
                        lastTime.text = "--:--";
                        lastTimeHundredths.text = ".--";  
                }




                if(player.result.laps.Count != 0)
                {
                    // Starts at float.MaxValue so the first lap always becomes the running
                    // minimum.
                    time = float.MaxValue;

                    foreach(float laptime in player.result.laps)
                    {
                        time = laptime < time ? laptime : time;
                    }

                    stringBuilder.Clear();
                    stringBuilder.AppendTime(time, false);
                    bestTime.text = stringBuilder.ToString();

                    hundredths = Mathf.Floor((time - Mathf.Floor(time)) * 100);
                    stringBuilder.Clear();
                    stringBuilder.Append(".");
                    stringBuilder.Concat((int)hundredths, 2);
                    bestTimeHundredths.text = stringBuilder.ToString();
                }
                else
                {
                        bestTime.text = "--:--";
                        bestTimeHundredths.text = ".--";  
                }

                // With 14 laps and a cap of 10, rows 0 to 9 show laps[4] to laps[13], numbered 5
                // to 14; otherwise row i shows laps[i] as lap i + 1.
                bool multiple = player.result.laps.Count > lapsToDisplay;
                for(int i=0; i<positions.Count; i++)
                {
                    // Row texts are matched by GameObject name ("Num", "Time", "Hundredths");
                    // texts with other names are left untouched.
                    Text[] texts = positions[i].gameObject.GetComponentsInChildren<Text>();

                    time = multiple ? player.result.laps[player.result.laps.Count - lapsToDisplay + i] : player.result.laps[i];
                    hundredths = Mathf.Floor((time - Mathf.Floor(time)) * 100);

                    foreach(Text text in texts)
                    {
                        if(text.name == "Num")
                        {
                            int lapNumber = multiple ? player.result.laps.Count - lapsToDisplay + i + 1 : i + 1;

                            stringBuilder.Clear();
                            stringBuilder.Concat(lapNumber);
                            text.text = stringBuilder.ToString();
                        }
                        else if(text.name == "Time")
                        {
                            stringBuilder.Clear();
                            stringBuilder.AppendTime(time, false);
                            text.text = stringBuilder.ToString();
                        }
                        else if(text.name == "Hundredths")
                        {
                            stringBuilder.Clear();
                            stringBuilder.Append(".");
                            stringBuilder.Concat((int)hundredths, 2);
                            text.text = stringBuilder.ToString();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Splits the event data at a fixed position: five characters of time for a split, six for
        /// a difference so there is room for the sign. For example "01:23.45" gives "01:23" and
        /// ".45". Data shorter than the cut throws from Substring.
        /// </summary>
        public void ProcessUIEvent(string eventName, string data)
        {
            if(eventName == "checkpoint_time")
            {
                string time = data.Substring(0, 5);
                string hundredth = data.Substring(5);
                ShowCheckpointTime(true, time, hundredth);
            }
            else if(eventName == "checkpoint_time_diff")
            {
                string time = data.Substring(0, 6);
                string hundredth = data.Substring(6);
                ShowCheckpointDiffTime(true, time, hundredth);
            }
        }

        /// <summary>
        /// Dims every medal row except the target one by setting it to white at 30% alpha; practice
        /// dims all three. Nothing here sets the colours back to opaque.
        /// </summary>
        private void MarkTarget()
        {
            mode = (int)race.trialMode;
            Color color = Color.white;
            color.a = 0.3f;

            switch(race.trialMode)
            {
                case TimeLap.TimetrialMode.GOLD:
                    silverTime.color = color;
                    silverTimeHundredths.color = color;
                    silverTropy.color = color;
                    bronzeTime.color = color;
                    bronzeTimeHundredths.color = color;
                    bronzeTropy.color = color;
                    break;
                case TimeLap.TimetrialMode.SILVER:
                    goldTime.color = color;
                    goldTimeHundredths.color = color;
                    goldTropy.color = color;
                    bronzeTime.color = color;
                    bronzeTimeHundredths.color = color;
                    bronzeTropy.color = color;
                    break;
                case TimeLap.TimetrialMode.BRONZE:
                    silverTime.color = color;
                    silverTimeHundredths.color = color;
                    silverTropy.color = color;
                    goldTime.color = color;
                    goldTimeHundredths.color = color;
                    goldTropy.color = color;
                    break;
                case TimeLap.TimetrialMode.PRACTICE:
                    silverTime.color = color;
                    silverTimeHundredths.color = color;
                    silverTropy.color = color;
                    goldTime.color = color;
                    goldTimeHundredths.color = color;
                    goldTropy.color = color;
                    bronzeTime.color = color;
                    bronzeTimeHundredths.color = color;
                    bronzeTropy.color = color;
                    break;
            }

            // A zero silver limit hides the silver line and moves the bottom of the time list to a
            // fixed position.
            if(race.timeLimit2nd == 0.0f)
            {
                silverLine.gameObject.SetActive(false);
                timeListBottom.anchoredPosition = new Vector2(0, 143);
            }	

            if(race.timeLimit3rd == 0.0f)
            {
                bronzeLine.gameObject.SetActive(false);
            }	
        }

        /// <summary>
        /// Rebuilds the lap rows only when the wanted count changes. Every child of the section is
        /// destroyed except the template and the three fixed elements. Each is deactivated first
        /// because Destroy takes effect only at the end of the frame.
        /// </summary>
        private void RefreshUILayout(int rows)
        {
            if(player == null) return;

            // positions
            if(positions.Count != rows)
            {
                for(int p=positionsSection.childCount - 1; p>=0; p--)
                {
                    Transform t = positionsSection.GetChild(p);
                    if(t != positionTemplate && t != positionListTop && t != positionDisplayBottom && t != timesLabel)
                    {
                        t.gameObject.SetActive(false);
                        Destroy(t.gameObject);
                    }
                }
                positions.Clear();

                Vector3 vtf = Vector3.zero;

                for(int p=0; p<rows; p++)
                {
                    RectTransform trect = (RectTransform)Instantiate(positionTemplate);

                    if(trect != null)
                    {
                        trect.transform.SetParent(positionsSection, false);

                        stringBuilder.Clear();
                        stringBuilder.Append("Position");
                        stringBuilder.Concat(p);
                        trect.name = stringBuilder.ToString();

                        // Row p sits below the list top, one template height per row: with a top
                        // 40 high and rows 30 high, row 2 is at y -100.
                        trect.anchoredPosition = new Vector2(0, -positionListTop.sizeDelta.y + ((float)p  * -positionTemplate.sizeDelta.y));

                        trect.gameObject.SetActive(true);
                        positions.Add(trect);
                        // Ends one row height below the last row, where the bottom display is
                        // placed. With zero rows it stays at the origin.
                        vtf = new Vector2(0, trect.anchoredPosition.y - positionTemplate.sizeDelta.y);
                    }
                }

                positionDisplayBottom.anchoredPosition = vtf;
            }
        }

        /// <summary>
        /// Writes timeLimit1st, 2nd and 3rd into the gold, silver and bronze texts. The texts array
        /// pairs each time with its hundredths at indexes 2i and 2i+1.
        /// </summary>
        private void SetFixTimes()
        {
            race = RaceManager.Instance.Race as TimeLap;
            if(race == null)
            {
                return;
            }

		    Text[] texts = {goldTime, goldTimeHundredths, silverTime, silverTimeHundredths, bronzeTime, bronzeTimeHundredths};
		    float[] times = {race.timeLimit1st, race.timeLimit2nd, race.timeLimit3rd};

		    for(int i=0; i<3; i++)
		    {
			    Text timeText = texts[i * 2];
			    Text hundredthsText = texts[i * 2 + 1];

                float time = times[i];
                stringBuilder.Clear();
                stringBuilder.AppendTime(time, false);
                string text = stringBuilder.ToString();
                // actualTime receives each value as well, so it holds the third limit until Update
                // overwrites it.
                actualTime.text = text;
                timeText.text = text;

                float hundredths = Mathf.Floor((time - Mathf.Floor(time)) * 100);
                stringBuilder.Clear();
                stringBuilder.Append(".");
                stringBuilder.Concat((int)hundredths, 2);
                text = stringBuilder.ToString();
                actualTimeHundredths.text = text;
                hundredthsText.text = text;
		    }
        }

        private void ShowCheckpointTime(bool active, string time="", string hundredths="")
        {
            if(cpTime == null || cpTimeHundredths == null) return;
            // A hide request for texts that are already hidden returns early, leaving the timer as
            // it is.
            if(!active && !cpTime.gameObject.activeSelf && !cpTimeHundredths.gameObject.activeSelf) return;

            cpTime.text = time;
            cpTime.gameObject.SetActive(active);
            cpTimeHundredths.text = hundredths;
            cpTimeHundredths.gameObject.SetActive(active);

            // Showing keeps the text up for four seconds; hiding clears the deadline.
            cpTimeTimer = active ? Time.time + 4.0f : 0.0f;
        }

        private void ShowCheckpointDiffTime(bool active, string time="", string hundredths="")
        {
            if(cpTimeDiff == null || cpTimeHundredthsDiff == null) return;
            if(!active && !cpTimeDiff.gameObject.activeSelf && !cpTimeHundredthsDiff.gameObject.activeSelf) return;

            // A leading "+" turns the difference red and a leading "-" turns it green. Anything
            // else, including the empty text used when hiding, is white.
            if(time.StartsWith("+"))
            {
                cpTimeDiff.color = Color.red;
                cpTimeHundredthsDiff.color = Color.red;
            }
            else if(time.StartsWith("-"))
            {
                cpTimeDiff.color = Color.green;
                cpTimeHundredthsDiff.color = Color.green;
            }
            else
            {
                cpTimeDiff.color = Color.white;
                cpTimeHundredthsDiff.color = Color.white;
            }

            cpTimeDiff.text = time;
            cpTimeDiff.gameObject.SetActive(active);
            cpTimeHundredthsDiff.text = hundredths;
            cpTimeHundredthsDiff.gameObject.SetActive(active);

            cpTimeDiffTimer = active ? Time.time + 4.0f : 0.0f;
        }
    }
}
