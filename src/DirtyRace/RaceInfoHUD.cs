/*
 * Drives the in-race HUD every frame. When RaceManager's race object changes, it locates the
 * player driver, writes the lap and driver totals, and captures each car's body and stripe
 * colours. Each frame it shows the player's lap, the race time with hundredths and the GM player's
 * best lap. Every tenth frame it updates the position and redraws a standings list of rows cloned
 * from a template, tinted with the captured colours. Checkpoint time and split text arrive as GM
 * UI events and hide themselves four seconds later.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    public class RaceInfoHUD : MonoBehaviour
    {
        public Text lap;
        public Text lapCount;
        public Text pos;
        public Text driverCount;
        public Text actualTime;
        public Text actualTimeHundredths;
        public Text cpTime;
        public Text cpTimeHundredths;
        public Text cpTimeDiff;
        public Text cpTimeHundredthsDiff;
        /// <summary>
        /// Time.time at which the checkpoint time is hidden; 0 means no hide is pending, and the
        /// diff timer below works the same way.
        /// </summary>
        float cpTimeTimer;
        float cpTimeDiffTimer;
        public Text bestTime;
        public Text bestTimeHundredths;

        public RectTransform positionsLabel;
        public RectTransform positionsSection;
        public RectTransform positionListTop;
        public RectTransform positionTemplate;
        public RectTransform positionDisplayBottom;

        private Race race;
        private int driverIndex;
        /// <summary>
        /// Colours are keyed by driver and read from each car's body part; they tint that driver's
        /// standings row.
        /// </summary>
        private Dictionary<Driver, Color> bodyColors = new Dictionary<Driver, Color>();
        private Dictionary<Driver, Color> stripeColors = new Dictionary<Driver, Color>();
        /// <summary>
        /// A single builder is reused for all per-frame number formatting.
        /// </summary>
        private System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder(16);

        /// <summary>
        /// Row i of this list shows place i + 1 in the standings.
        /// </summary>
        private List<RectTransform> positions = new List<RectTransform>();

        void OnEnable()
        {
            // Cleared so that, after re-enabling, the rows and colours are rebuilt for whatever
            // race is current.
            positions.Clear();
            bodyColors.Clear();
            stripeColors.Clear();

            ShowCheckpointTime(false);
            ShowCheckpointDiffTime(false);

            // Checkpoint strings come only through this GM event and go to ProcessUIEvent.
            GM.OnUIEvent += ProcessUIEvent;
        }

        /// <summary>
        /// Starts at -1, and -1 % 10 is -1 in C#, so the first frame skips both throttled blocks;
        /// after that the position and list refresh on every tenth frame.
        /// </summary>
        int tick = -1;
        void Update()
        {
            if (RaceManager.Instance.Race == null) // We may have returned to menu by not starting.
                return;

            // The player index and colours are read again only when RaceManager switches to a
            // different race object.
            if (race != RaceManager.Instance.Race)
            {
                race = RaceManager.Instance.Race;
                if (race)
                {
                    // Get Player Info
                    for (int i = 0; i < race.drivers.Count; ++i)
                    {
                        if (RaceManager.Instance.Race.drivers[i].isPlayer)
                        {
                            driverIndex = i;
                            break;
                        }
                    }

                    lapCount.text = "I " + race.numberOfLaps;
                    driverCount.text = "I " + race.drivers.Count;

                    // Colours fill only while the dictionary is empty, so a race change within one
                    // enable keeps the first colours; the stripe falls back to the paint colour
                    // when Stripetype is 0.
                    if (bodyColors.Count == 0)
                    {
                        stripeColors.Clear();
                        foreach (Driver d in race.drivers)
                        {
                            if (d.car != null)
                            {
                                // A driver without a car gets no colour entry, and its standings
                                // row keeps the template's colours.
                                JALVIVIK.Vehicle.Body b = (JALVIVIK.Vehicle.Body)d.car.Get("Body", "Root");
                                bodyColors[d] = b.Paintcolor;
                                if (b.Stripetype != 0)
                                {
                                    stripeColors[d] = b.Stripecolor;
                                }
                                else
                                {
                                    stripeColors[d] = b.Paintcolor;
                                }
                            }
                        }
                    }
                }
            }

            if (cpTimeTimer != 0 && Time.time > cpTimeTimer)
                ShowCheckpointTime(false);

            if (cpTimeDiffTimer != 0 && Time.time > cpTimeDiffTimer)
                ShowCheckpointDiffTime(false);

            // The rows are rebuilt only when the driver count differs from the number of rows.
            RefreshUILayout(race.drivers.Count);

            if (race != null && race.drivers.Count > driverIndex)
            {
                Driver player = race.drivers[driverIndex];
                if (player == null)
                    return;

                stringBuilder.Clear();
                // The lap shown is completed laps plus one, capped at the total: with 3 laps and 3
                // completed it shows 3, not 4.
                stringBuilder.Concat(min(player.result.laps.Count + 1, race.numberOfLaps));
                lap.text = stringBuilder.ToString();

                if (tick % 10 == 0)
                {
                    // A position of 0 means none is assigned yet, and it is shown as 1.
                    int position = (player.result.position != 0) ? player.result.position : 1;
                    stringBuilder.Clear();
                    stringBuilder.Concat(position);
                    pos.text = stringBuilder.ToString();
                }

                float time = race.RaceTime;
                stringBuilder.Clear();
                stringBuilder.AppendTime(time, false);
                actualTime.text = stringBuilder.ToString();
                // The fractional part is scaled and floored: 83.456 seconds gives 45.
                float hundredths = Mathf.Floor((time - Mathf.Floor(time)) * 100);
                stringBuilder.Clear();
                stringBuilder.Append(".");
                stringBuilder.Concat((int)hundredths, 2);
                actualTimeHundredths.text = stringBuilder.ToString();

                // The best lap comes from GM.Instance.Player's results, not from the driver found
                // at driverIndex.
                Driver ActiveDriver = GM.Instance.Player;
                if (ActiveDriver.result.laps.Count != 0)
                {
                    // Seeding with MaxValue lets the first lap win; for laps 62.5 and 60.1 the
                    // result is 60.1.
                    float bestLapTime = float.MaxValue;
                    foreach (float laptime in ActiveDriver.result.laps)
                    {
                        bestLapTime = (laptime < bestLapTime) ? laptime : bestLapTime;
                    }

                    stringBuilder.Clear();
                    stringBuilder.AppendTime(bestLapTime, false);
                    bestTime.text = stringBuilder.ToString();
                    hundredths = Mathf.Floor((bestLapTime - Mathf.Floor(bestLapTime)) * 100);
                    stringBuilder.Clear();
                    stringBuilder.Append(".");
                    stringBuilder.Concat((int)hundredths, 2);
                    bestTimeHundredths.text = stringBuilder.ToString();
                }
                else
                {
                    // Placeholders stay until the first lap is completed.
                    bestTime.text = "--:--";
                    bestTimeHundredths.text = ".--";
                }
            }

            if (tick++ % 10 == 0)
            {
                // Refresh Position List
                Driver[] sortedDrivers = RaceManager.Instance.Race.GetRaceResult();
                // Each returned driver indexes positions[i], so this relies on RefreshUILayout
                // having created at least that many rows.
                for (int i = 0; i < sortedDrivers.Length; ++i)
                {
                    Driver driver = sortedDrivers[i];
                    Text[] texts = positions[i].gameObject.GetComponentsInChildren<Text>();
                    foreach (Text t in texts)
                    {
                        if (t.name == "Num")
                        {
                            stringBuilder.Clear();
                            stringBuilder.Concat(i + 1);
                            t.text = stringBuilder.ToString();
                        }
                        else if (t.name == "Name")
                        {
                            t.text = driver.Name;
                        }
                    }

                    Image[] images = positions[i].gameObject.GetComponentsInChildren<Image>();
                    if (bodyColors.ContainsKey(driver))
                    {
                        foreach (Image img in images)
                        {
                            if (img.name == "CarColor")
                            {
                                img.color = bodyColors[driver];
                            }
                            else if (img.name == "StripeColor")
                            {
                                img.color = stripeColors[driver];
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears every child of the section except the four fixed ones, then clones the template
        /// once per driver. The clones stack downward below the list top, and the bottom display
        /// moves under the last row.
        /// </summary>
        private void RefreshUILayout(int rows)
        {
            if (positions.Count != rows)
            {
                for (int i = positionsSection.childCount - 1; i >= 0; --i)
                {
                    Transform t = positionsSection.GetChild(i);
                    if (t != positionTemplate && t != positionListTop && t != positionDisplayBottom && t != positionsLabel)
                    {
                        // Deactivating first hides the row at once, because Destroy only takes
                        // effect at the end of the frame.
                        t.gameObject.SetActive(false);
                        GameObject.Destroy(t.gameObject);
                    }
                }
                positions.Clear();
                Vector3 listbot = Vector3.zero;
                for (int i = 0; i < race.drivers.Count; ++i)
                {
                    RectTransform rt = Instantiate(positionTemplate);
                    if (rt != null)
                    {
                        rt.transform.SetParent(positionsSection, false);
                        rt.name = "Position" + i;
                        // With a list-top height of 30 and a template height of 20, row 2 sits at
                        // y -70, and listbot ends at -90.
                        rt.anchoredPosition = new Vector2(0, -positionListTop.sizeDelta.y + i * -positionTemplate.sizeDelta.y);
                        rt.gameObject.SetActive(true);
                        positions.Add(rt);
                        listbot = new Vector2(0, rt.anchoredPosition.y - positionTemplate.sizeDelta.y);
                    }
                }
                positionDisplayBottom.anchoredPosition = listbot;
            }
        }

        /// <summary>
        /// The data is split at fixed offsets; a string shorter than the offset makes Substring
        /// throw ArgumentOutOfRangeException.
        /// </summary>
        public void ProcessUIEvent(string eventName, string data)
        {
            if (eventName == "checkpoint_time")
            {
                string str = data.Substring(0, 5);    // 0 - 5
                string sHundredths = data.Substring(5);    // 5 - 7

                ShowCheckpointTime(true, str, sHundredths);

            }
            else if (eventName == "checkpoint_time_diff")
            {
                // The diff string takes one more leading character than the plain time, and its
                // first character is checked for a sign.
                string str = data.Substring(0, 6);    // 0 - 6
                string sHundredths = data.Substring(6);    // 6 - 8

                ShowCheckpointDiffTime(true, str, sHundredths);
            }
        }

        private void ShowCheckpointTime(bool active, string time = "", string hundredths = "")
        {
            // Returns when a field is unassigned or when hiding text that is already hidden, so
            // the repeated hide calls from OnEnable and Update change nothing.
            if (cpTime == null || cpTimeHundredths == null || (!active && !cpTime.gameObject.activeSelf && !cpTimeHundredths.gameObject.activeSelf))
                return;

            cpTime.text = time;
            cpTime.gameObject.SetActive(active);
            cpTimeHundredths.text = hundredths;
            cpTimeHundredths.gameObject.SetActive(active);

            // A shown value stays for four seconds; Update then calls this with false, which
            // resets the timer to 0.
            cpTimeTimer = active ? Time.time + 4.0f : 0.0f;
        }

        private void ShowCheckpointDiffTime(bool active, string time = "", string hundredths = "")
        {
            if (cpTimeDiff == null || cpTimeHundredthsDiff == null || (!active && !cpTimeDiff.gameObject.activeSelf && !cpTimeHundredthsDiff.gameObject.activeSelf))
                return;

            // Only a leading "+" gives green; anything else is red, including the empty string
            // passed when hiding.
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

            cpTimeDiffTimer = active ? Time.time + 4.0f : 0.0f;
        }

        /// <summary>
        /// Used by the lap display to cap the lap number at the race's lap count.
        /// </summary>
        int min(int a, int b) { return (a < b) ? a : b; }
    }
}
