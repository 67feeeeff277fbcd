/*
 * Drives a per-driver heads-up display for a SpeedLap race: lap and position counters, the
 * player's top speed, a checkpoint-speed popup that hides itself after a delay, the gold, silver
 * and bronze target speeds, and a list of driver rows. OnEnable reads the current race from
 * RaceManager, chooses the visible panels from its speedTrialMode, caches each driver's paint and
 * stripe colours, writes the target speed texts and subscribes to GM.OnUIEvent. OnDisable removes
 * that subscription. Update reads the race again each frame, expires the popup through cpTimeTimer
 * (which ProcessUIEvent and ShowCheckpointSpeed also set), rebuilds the rows when the driver count
 * changes, and refreshes the positions and rows every tenth tick.
 */
using UnityEngine;
using UnityEngine.UI;
using Rewired;

using DriverIdx = JALVIVIK.DirtyRace.SpeedRaceInfoHUD.DriverIdx;
using JALVIVIK.Vehicle;

using System.Collections.Generic;

using SpeedMode = JALVIVIK.DirtyRace.SpeedLap.SpeedMode;

namespace JALVIVIK.DirtyRace
{
    public class SpeedRaceInfoHUD : MonoBehaviour
    {
        /// <summary>
        /// Selects which entry of race.drivers this HUD reports: Player1 reads element 0 and
        /// Player2 reads element 1. Update skips the lap and position texts when the race has too
        /// few drivers for the chosen index.
        /// </summary>
        public enum DriverIdx
        {
            Player1 = 0,
            Player2 = 1
        }

        public DriverIdx                    driverIndex;
        public UnityEngine.UI.Text          lap;
        public UnityEngine.UI.Text          lapCount;
        public UnityEngine.UI.Text          lapTrialText;
        public UnityEngine.UI.Text          lapTrialCount;
        public UnityEngine.UI.Text          pos;
        public UnityEngine.UI.Text          driverCount;
        public UnityEngine.UI.Text          cpSpeed;
        /// <summary>
        /// Time.time at which the checkpoint-speed popup is hidden. A value of 0 means no popup is
        /// pending, so Update skips the expiry check.
        /// </summary>
        private float cpTimeTimer = 0;
        public UnityEngine.UI.Text          bestSpeed;

        public RectTransform positionsLabel;
        public RectTransform positionsSection;
        public RectTransform positionListTop;
        public RectTransform positionTemplate;
        public RectTransform positionDisplayBottom;

        public GameObject targetSpeeds;
        public GameObject positionDuel;
        public GameObject lapDuel;
        public GameObject lapTrial;

        public Text goldSpeed;
        public Image goldTropy;
        public Text silverSpeed;
        public Image silverTropy;
        public Text bronzeSpeed;
        public Image bronzeTropy;

        /// <summary>
        /// The current race cast to SpeedLap, or null when there is no race or it is another type.
        /// OnEnable, Update and SetFixSpeeds each read it again.
        /// </summary>
        SpeedLap race;

        /// <summary>
        /// The speedTrialMode last applied by MarkTarget, stored as an int, so Update redoes the
        /// dimming only when the mode changes.
        /// </summary>
        private int mode = 0;

        /// <summary>
        /// Colours are keyed by driver and filled only for drivers that have a car.
        /// </summary>
        Dictionary<Driver, Color> bodyColors = new Dictionary<Driver, Color>();
        Dictionary<Driver, Color> stripeColors = new Dictionary<Driver, Color>();
        /// <summary>
        /// Row instances created by RefreshUILayout, where index i holds the row for rank i+1.
        /// Their count is compared with the driver count to decide when to rebuild.
        /// </summary>
        List<RectTransform> positions = new List<RectTransform>();


        /// <summary>
        /// Frame counter shared by both every-tenth-frame checks in Update. It starts at -1, and in
        /// C# -1 % 10 is -1, so the first frame updates nothing. On the second frame tick is 0, so
        /// both the position text and the rows refresh.
        /// </summary>
        private int tick = -1;
        private void OnEnable()
        {
            // Dropping the row references makes RefreshUILayout see a count mismatch and rebuild
            // whenever the race has drivers.
            positions.Clear();
            if (lap == null)
            {
            }

            if (lapCount == null)
            {
            }

            if (pos == null)
            {
            }

            if (driverCount == null)
            {
            }

            if (positionsSection == null)
            {
            }

            if (positionListTop == null)
            {
            }

            if (positionTemplate == null)
            {
            }

            if (positionDisplayBottom == null)
            {
            }

            if (cpSpeed == null)
            {
            }

            bodyColors.Clear();
            stripeColors.Clear();
            // Hides a visible popup and resets its timer; if the popup is already hidden, this
            // call returns without changes.
            ShowCheckpointSpeed(false);//Clear
            if (RaceManager.Instance.Race != null)
            {
                race = RaceManager.Instance.Race as SpeedLap;
                // x is true for every mode except DUEL. It shows the target speeds and hides the
                // duel panels and the row list. The lap-trial panel is also hidden in PRACTICE.
                var x = race.speedTrialMode != SpeedMode.DUEL;
                targetSpeeds.SetActive(x);
                lapTrial.SetActive(x && race.speedTrialMode != SpeedMode.PRACTICE);
                lapDuel.SetActive(!x);
                positionDuel.SetActive(!x);
                positionsSection.gameObject.SetActive(!x);



                lapCount.text = "I " + race.numberOfLaps;
                lapTrialCount.text = "I " + race.numberOfLaps;
                driverCount.text = "I " + race.drivers.Count;


                // Drivers without a car get no colour entry, and Update then leaves the colour
                // swatches of their row untouched.
                if (bodyColors.Count == 0)
                {
                    stripeColors.Clear();
                    foreach (var driver in race.drivers)
                    {
                        if (driver.car != null)
                        {
                            JALVIVIK.Vehicle.Body body = (Body)driver.car.Get("Body", "Root");
                            bodyColors[driver] = body.Paintcolor;
                            // A Stripetype of 0 is treated as having no stripe, so the stripe
                            // swatch repeats the paint colour.
                            if (body.Stripetype != 0)
                            {
                                stripeColors[driver] = body.Stripecolor;
                            }
                            else
                            {
                                stripeColors[driver] = body.Paintcolor;
                            }
                        }
                    }
                }

            }
            // Runs even when no race exists; SetFixSpeeds reads the race itself and returns early
            // on null.
            SetFixSpeeds();
            // This subscription is paired with the removal in OnDisable, so disabling and
            // re-enabling the HUD does not register the handler twice.
            GM.OnUIEvent += ProcessUIEvent;
        }

        private void OnDisable()
        {
            GM.OnUIEvent -= ProcessUIEvent;
        }

        private void Update()
        {
            // The race is read every frame, so a race that starts after OnEnable is still picked
            // up here.
            race = RaceManager.Instance.Race as SpeedLap;
            if (race == null)
                return;


            // The best-speed text and the single row in non-duel modes always follow the GM
            // player, whatever driverIndex is set to.
            var p = GM.Instance.Player;

            if (cpTimeTimer != 0 && Time.time > cpTimeTimer)
            {
                ShowCheckpointSpeed(false);
            }

            // Called every frame, but it only does work when the row count differs from the driver
            // count.
            RefreshUILayout(race.drivers.Count);


            if (mode != (int)race.speedTrialMode && race.speedTrialMode != SpeedMode.DUEL)
            {
                MarkTarget();
            }


            if (race != null && race.drivers.Count > (int)driverIndex)
            {
                var driver = race.drivers[(int)driverIndex];
                if (driver == null)
                    return;
                // Shows the lap in progress as completed laps plus one, capped at numberOfLaps.
                // For example, with 3 laps and 3 completed, it shows 3 rather than 4.
                lap.text = min(driver.result.laps.Count + 1, race.numberOfLaps).ToString("0");
                lapTrialText.text = min(driver.result.laps.Count + 1, race.numberOfLaps).ToString("0");
                // Only update every 10th frame
                if (tick % 10 == 0)
                {
                    // Shows "-" until the driver has passed at least one checkpoint.
                    string position = (driver.result.checkpoints.Count == 0) ? "-" : driver.result.position.ToString("0");
                    pos.text = position;
                }

                float time = race.RaceTime;
                // The top speed is shown with two decimals only after the player has passed a
                // checkpoint.
                if (p.result.checkpoints.Count > 0)
                {
                    bestSpeed.text = string.Format(I18nExtension.i18n<string>("common.carinfo.kmh", p.result.topSpeed.ToString("F2")));
                }
                else
                {
                    bestSpeed.text = "--:--";
                }

            }


            // Post-increment: the check uses the old value of tick and then advances it, so this
            // block runs on the same frames as the position update above.
            if (tick++ % 10 == 0)
            {
                // Outside DUEL, only the GM player's row is filled. In DUEL, the list is replaced
                // by the race result order, so row i shows rank i+1.
                List<Driver> result = new List<Driver>();
                result.Add(p);

                if (race.speedTrialMode == SpeedMode.DUEL)
                {
                    result.Clear();
                    result.AddRange(RaceManager.Instance.Race.GetRaceResult());
                }

                for (int i = 0; i < result.Count; i++)
                {

                    var position = result[i];
                    // Children are matched by the names Num and Name, so renaming them in the
                    // template stops these updates.
                    Text[] posTexts = (positions[i]).gameObject.GetComponentsInChildren<Text>();
                    foreach (var text in posTexts)
                    {
                        if (text.name == "Num")
                        {
                            text.text = (i + 1).ToString();
                        }
                        else if (text.name == "Name")
                        {
                            text.text = position.Name;
                        }
                    }

                    Image[] posImages = (positions[i]).gameObject.GetComponentsInChildren<Image>();
                    // Rows for drivers with no cached colour keep whatever colours the template
                    // has.
                    if (bodyColors.ContainsKey(position))
                    {
                        foreach (var image in posImages)
                        {
                            if (image.name == "CarColor")
                            {
                                image.color = bodyColors[position];
                            }
                            else if (image.name == "StripeColor")
                            {
                                image.color = stripeColors[position];
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the rows only when the count changes. It removes every child of
        /// positionsSection except the template, top, bottom and label, then clones the template
        /// once per driver and stacks each clone below the header. For example, with a header
        /// height of 40 and a row height of 30, row 0 sits at y=-40, row 1 at y=-70, and the bottom
        /// marker at y=-100.
        /// </summary>
        private void RefreshUILayout(int rows)
        {
            if (positions.Count != rows)
            {

                for (int i = positionsSection.childCount - 1; i >= 0; i--)
                {
                    Transform obj = positionsSection.GetChild(i);
                    if (obj != positionTemplate  && obj != positionListTop && obj != positionDisplayBottom && obj != positionsLabel)
                    {
                        // Unity's Destroy takes effect at the end of the frame, so deactivating
                        // first hides the old row immediately.
                        obj.gameObject.SetActive(false);
                        Destroy(obj.gameObject);
                    }
                }
                positions.Clear();
                // With no drivers, this stays at zero and the bottom marker moves to the origin.
                Vector3 anchorPos = Vector3.zero;
                for (int i = 0; i < race.drivers.Count; i++)
                {
                    RectTransform go = Object.Instantiate(positionTemplate);
                    if (go != null)
                    {
                        go.transform.SetParent(positionsSection, false);
                        go.name = "Position" + i;
                        go.anchoredPosition = new Vector2(0, -positionListTop.sizeDelta.y + i * -positionTemplate.sizeDelta.y);
                        go.gameObject.SetActive(true);
                        positions.Add(go);
                        anchorPos = new Vector2(0, go.anchoredPosition.y - positionTemplate.sizeDelta.y);
                    }
                }
                positionDisplayBottom.anchoredPosition = anchorPos;
            }
        }

        public void ProcessUIEvent(string eventName, string data)
        {
            // ignore events not for us
            if (eventName == "checkpoint_speed")
            {
                ShowCheckpointSpeed(true, data);
            }
        }

        /// <summary>
        /// Returns early when asked to hide a popup that is already hidden. Showing the popup sets
        /// an expiry four seconds ahead, which Update checks; hiding it resets the timer to 0.
        /// </summary>
        private void ShowCheckpointSpeed(bool active, string speed = "")
        {
            if ((cpSpeed == null || !(active || cpSpeed.gameObject.activeSelf)))
            {
                return;
            }
            cpSpeed.text = string.Format(I18nExtension.i18n<string>("common.carinfo.kmh", speed));
            cpSpeed.gameObject.SetActive(active);
            cpTimeTimer = active ? Time.time + 4.0f : 0;
        }

        /// <summary>
        /// Dims every tier other than the selected one to white at 30% alpha. PRACTICE dims all
        /// three tiers, and DUEL falls through the switch without changes. Nothing here restores
        /// full colour.
        /// </summary>
        private void MarkTarget()
        {
            mode = (int)race.speedTrialMode;
            Color nocolor = Color.white;
            nocolor.a = 0.3f;
            switch (race.speedTrialMode)
            {
                case SpeedMode.GOLD:
                    silverSpeed.color = nocolor;
                    silverTropy.color = nocolor;
                    bronzeSpeed.color = nocolor;
                    bronzeTropy.color = nocolor;
                    break;
                case SpeedMode.SILVER:
                    goldSpeed.color = nocolor;
                    goldTropy.color = nocolor;
                    bronzeSpeed.color = nocolor;
                    bronzeTropy.color = nocolor;
                    break;
                case SpeedMode.BRONZE:
                    silverSpeed.color = nocolor;
                    silverTropy.color = nocolor;
                    goldSpeed.color = nocolor;
                    goldTropy.color = nocolor;
                    break;
                case SpeedMode.PRACTICE:
                    silverSpeed.color = nocolor;
                    silverTropy.color = nocolor;
                    goldSpeed.color = nocolor;
                    goldTropy.color = nocolor;
                    bronzeSpeed.color = nocolor;
                    bronzeTropy.color = nocolor;
                    break;
            }
        }

        /// <summary>
        /// Writes the three target speeds from the race's speed limits through the same
        /// localisation key used for the other speed texts.
        /// </summary>
        private void SetFixSpeeds()
        {
            if (race != RaceManager.Instance.Race as SpeedLap)
            {
                race = RaceManager.Instance.Race as SpeedLap;
            }
            if (race == null)
            {
                return;
            }

            goldSpeed.text = string.Format(I18nExtension.i18n<string>("common.carinfo.kmh", race.speedLimit1st.ToString()));
            silverSpeed.text = string.Format(I18nExtension.i18n<string>("common.carinfo.kmh", race.speedLimit2nd.ToString()));
            bronzeSpeed.text = string.Format(I18nExtension.i18n<string>("common.carinfo.kmh", race.speedLimit3rd.ToString()));
        }

        /// <summary>
        /// Returns the smaller value; when the two are equal, b is returned, which has the same
        /// value.
        /// </summary>
        private int min(int a, int b)
        {
            if (a < b)
            {
                return a;
            }
            else
            {
                return b;
            }
        }
    }
}
