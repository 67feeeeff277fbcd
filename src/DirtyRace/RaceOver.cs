/*
 * Drives the race-over results panel: on enable it hooks the menu button, looks up the Continue
 * button in some modes and fills the panel once; Update then refills it every frame from the
 * current race and the player's result. RefreshData picks one refresher from the player's result
 * mode. Each refresher sets the money and message labels and calls RefreshUILayout, which clones
 * lineTemplate under results until the row count matches. It then fills each row's child Text and
 * Image components by their GameObject names. Cup and brand-logo sprites are loaded from Resources
 * only when the shown sprite name differs. TimeLapComparer orders lap indices by lap time for the
 * time-trial list.
 */
using System;
using UnityEngine;
using System.Collections;  
using System.Collections.Generic;  
using UnityEngine.UI;
using System.Text;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{  
    /// <summary>
    /// Reads the GM and RaceManager singletons on enable, every frame and from the menu handler, so
    /// both must be available, with a current player, while the panel is enabled.
    /// </summary>
    public class RaceOver : MonoBehaviour {  
  
        /// <summary>
        /// Receives the bet, win, loss, disqualification or prize message; every writer checks it
        /// for null, so the panel also runs without it.
        /// </summary>
        public Text moneyLabel;  
        /// <summary>
        /// Win or lose headline, written only by the challenge and street race refreshers.
        /// </summary>
        public Text textLabel;

        public RectTransform background;
        /// <summary>
        /// Panel height for a single row; RefreshUILayout adds one template line height for each
        /// further row.
        /// </summary>
        public float backgroundHeight;
        /// <summary>
        /// Parent of the cloned rows; when the row count changes, every child except lineTemplate
        /// is destroyed.
        /// </summary>
        public Transform results;
        /// <summary>
        /// Row prefab cloned once per row; its height sets both row spacing and background growth.
        /// Children are matched by name: Order, Text, Time or Speed, Cup, Car, CarColor and
        /// StripeColor.
        /// </summary>
        public RectTransform lineTemplate;
        
        /// <summary>
        /// Used for the text of every row that is not the player's.
        /// </summary>
        public Material fontSilverMaterial;
        /// <summary>
        /// Used for the text of the player's own row, so the player stands out in the list.
        /// </summary>
        public Material fontGoldMaterial;

        /// <summary>
        /// Set in OnEnable only for challenge, street race and speed modes; only RefreshSpeedRace
        /// changes whether it can be clicked.
        /// </summary>
        private Button continueButton;
        /// <summary>
        /// Rows currently shown, in display order; RefreshUILayout compares its count with the
        /// wanted row count to decide whether to rebuild.
        /// </summary>
        private List<RectTransform> lines = new List<RectTransform>();
        /// <summary>
        /// Place labels indexed by row number, so twenty is the largest row count that gets a
        /// label.
        /// </summary>
        private string[] orders = {"1ST", "2ND", "3RD", "4TH", "5TH", "6TH", "7TH", "8TH", "9TH", "10TH", "11TH", "12TH", "13TH", "14TH", "15TH", "16TH", "17TH", "18TH", "19TH", "20TH"};

        /// <summary>
        /// Resources folder prefix joined to the names from GetCarSprite.
        /// </summary>
        private string logoPath = "UI/CarLogos/";
        /// <summary>
        /// Resources folder prefix for cup sprites and the green row background.
        /// </summary>
        private string raceoverPath = "UI/RaceOver/";

        /// <summary>
        /// One buffer shared by all per-frame GetTimeString calls instead of building a new string
        /// builder for every time.
        /// </summary>
        private StringBuilder stringBuilder = new StringBuilder(16);

        #region Monobehaviour Functions

        /// <summary>
        /// Registers the menu handler, finds the Continue button, adjusts the base height and fills
        /// the panel once, so it is populated before the first Update.
        /// </summary>
        private void OnEnable()
        {
            GM.Instance.RegisterMenuButtonHandler(OnMenuButtonDown);

            // Emptying the list makes the next RefreshUILayout see a count mismatch, so rows are
            // rebuilt on every enable unless zero rows are wanted.
            lines.Clear();

            // Check the race mode
            if (RaceManager.Instance.Race != null && GM.Instance.Player != null)
            {
                RaceResult result = GM.Instance.Player.result;
                if (result != null)
                {
                    // Only these three modes look up the Continue button; in other modes it stays
                    // null or keeps its value from an earlier enable.
                    if (result.mode == Race.Mode.CHALLENGE || result.mode == Race.Mode.STREETRACE || result.mode == Race.Mode.SPEED) {
                        // Passing true also returns inactive buttons, so Continue is found even
                        // while it is hidden.
                        Button[] buttons = GetComponentsInChildren<Button>(true);
						foreach (Button b in buttons) {
							if (b.name == "Continue") {
								continueButton = b;
							}
						}
                    }
                }
			}

            // A time trial with no bet and no disqualification leaves the money label empty, so
            // the panel is shortened by the label's height. The field itself is reduced, and
            // RefreshUILayout reads the reduced value.
            if (moneyLabel != null && GM.Instance.Player != null && GM.Instance.Player.result != null && GM.Instance.Player.result.mode == Race.Mode.TIME && GM.Instance.Player.result.bet == 0 && !GM.Instance.Player.result.disqualified) {
                backgroundHeight -= moneyLabel.rectTransform.sizeDelta.y;
            }

            // Fills the panel immediately so the first frame does not show the bare template.
            RefreshData();
        }

        private void OnDisable()
        {
            // Pairs with the registration in OnEnable, so a disabled panel no longer reacts to the
            // menu button.
            GM.Instance.UnregisterMenuButtonHandler(OnMenuButtonDown);
        }

        private void Update() {
            // Refreshing every frame lets the rows follow drivers who are still finishing and
            // results that change after the panel opens; sprite-name checks keep the repeated work
            // low.
            RefreshData();
        }

        #endregion Monobehaviour Functions

        /// <summary>
        /// Does nothing while there is no race; otherwise it dispatches on the player's result
        /// mode, and any mode not listed leaves the panel unchanged.
        /// </summary>
        private void RefreshData() {
            if (RaceManager.Instance.Race == null) {
                return;
            }

            switch (GM.Instance.Player.result.mode) {
			case Race.Mode.TIME:
    			RefreshTimeTrial();
    			break;
			case Race.Mode.RACE:
    			RefreshRace();
    			break;
			case Race.Mode.CHALLENGE:
    			RefreshChallenge();
    			break;
			case Race.Mode.STREETRACE:
    			RefreshStreetRace();
    			break;
			case Race.Mode.SPEED:
    			RefreshSpeedRace();
    			break;
			}
        }

        /// <summary>
        /// Time-trial view: lists up to three of the player's fastest laps, fastest first, with one
        /// player row and no opponents.
        /// </summary>
        private void RefreshTimeTrial()
        {
            Driver driver = GM.Instance.Player;

            // Shows at most three rows and at least one: 5 laps give 3 rows, 2 laps give 2, and 0
            // laps give a single row that shows an empty label and the DNF text.
            int rows = driver.result.laps.Count < 3 ? driver.result.laps.Count : 3;
            if (driver.result.laps.Count == 0) {
                rows = 1;
            }

            RefreshUILayout(rows);

            // Sorts lap indices rather than times so each row can still name its lap. Laps of
            // 62.5, 60.1 and 61.0 sort to indices 1, 2, 0 and show as LAP 2, LAP 3, LAP 1.
            List<int> bestLaps = new List<int>();
            for (int i = 0; i < driver.result.laps.Count; i++) {
                bestLaps.Add(i);
            }
            bestLaps.Sort(new TimeLapComparer(ref driver.result.laps));

            // Disqualification wins over everything; with no bet the label stays empty; otherwise
            // nonzero money means a win and zero means the bet was lost.
            if (moneyLabel != null) {

                if (driver.result.disqualified)
                    moneyLabel.text = "message.race_disqualified".i18n();
                else if(driver.result.bet == 0)
                    moneyLabel.text = string.Empty;
                else if (driver.result.money != 0)
                    moneyLabel.text = "message.you_win_a_bet".i18n(driver.result.money);
                else
                    moneyLabel.text = "message.you_lost_your_bet".i18n();
            }

            for (int i = 0; i < lines.Count; i++) {

                // Texts
                Text[] texts = lines[i].gameObject.GetComponentsInChildren<Text>();
                foreach (Text text in texts) {
                    if (text.name == "Order") {
                        text.text = orders[i];
                     
                    } else if (text.name == "Text") {

                        // Rows can outnumber laps only when there are no laps, and that row gets
                        // an empty label.
                        if (bestLaps.Count > i) {
                            text.text = "LAP " + (bestLaps[i] + 1);
                        } else {
                            text.text = string.Empty;
                        }

                    } else if (text.name == "Time") {

                        if (bestLaps.Count > i) {
                            text.text = stringBuilder.GetTimeString(driver.result.laps[bestLaps[i]], true);
                        } else {
                            text.text = "race.results.dnf".i18n();
                        }
                    }
                }

                // The car's Body part at Root supplies the brand used for the logo; without a car
                // the logo image is left as it is.
                Body body = null;
                if (driver.car != null) {
                    body = (Body)driver.car.Get("Body", "Root");
                }

                // Images
                Image[] images = lines[i].gameObject.GetComponentsInChildren<Image>();
                foreach (Image image in images) {
                    if (image.name == "Cup") {

                        // Cup
                        if (i == 0 && driver.result.position >= 1 && driver.result.position <= 3) {

                            string sprite = GetCupSprite(driver.result.position);
                            if (sprite == null) {
                                image.color = Color.clear;
                            }
                            else if (image.sprite.name != sprite) {
                                image.sprite = Resources.Load<Sprite>(raceoverPath + sprite);
                                image.color = (image.sprite != null) ? Color.white : Color.clear;
                            }

                            // The row's own Image becomes the green background for the cup row;
                            // the sprite-name check avoids reloading it every frame.
                            Image highlight = lines[i].gameObject.GetComponent<Image>();
                            if (highlight != null && highlight.sprite.name != "raceresult_textbg_green") {
                                highlight.sprite = Resources.Load<Sprite>(raceoverPath + "raceresult_textbg_green");
                                highlight.color = (highlight.sprite != null) ? Color.white : Color.clear;
                            }

                        }
                        else {
                            // Every other row hides its cup by making it fully transparent instead
                            // of removing it.
                            image.color = Color.clear;
                        }

                    } else if (body != null && image.name == "Car") {
                        // Brand Logo 
                        UpdateCarImage(image, body);
                    }
                }
            }
        }

        /// <summary>
        /// Standard race view: one row per driver from the race result, with the array index used
        /// as the place.
        /// </summary>
        private void RefreshRace()
        {

            Driver driver = GM.Instance.Player;

            Driver[] drivers = RaceManager.Instance.Race.GetRaceResult();
            // One row per driver returned by the race.
            RefreshUILayout(drivers.Length);

            // Disqualification is checked first, then mission races, which show a fixed message
            // instead of bet money, then win or loss by money.
            if (moneyLabel != null) {

                if (driver.result.disqualified) {
                    moneyLabel.text = "message.race_disqualified".i18n();
                }
                else if (RaceManager.Instance.Race.missionRace) {
                    moneyLabel.text = "message.project_event_over".i18n();
                }
                else if (driver.result.money != 0) {
                    moneyLabel.text = "message.you_win_a_bet".i18n(driver.result.money);
                }
                else {
                    moneyLabel.text = "message.you_lost_your_bet".i18n();
                }
            }

            for (int i = 0; i < lines.Count; i++) {

                // Texts
                Text[] texts = lines[i].gameObject.GetComponentsInChildren<Text>();
                foreach (Text text in texts) {
                    if (text.name == "Order") {

                        text.text = orders[i];
                        // Order, name and time all use gold for the player's row and silver for
                        // everyone else.
                        text.material = (drivers[i] == driver) ? fontGoldMaterial : fontSilverMaterial;

                    } else if (text.name == "Text") {

                        text.text = drivers[i].Name;
                        text.material = (drivers[i] == driver) ? fontGoldMaterial : fontSilverMaterial;

                    } else if (text.name == "Time") {

                        // A driver shows DNF unless their AI is in Finish mode and their result is
                        // marked finished.
                        if ((drivers[i].AI != AIMode.Finish && drivers[i].AI != AIMode.Finish) || !drivers[i].result.finished) {
                            text.text = "race.results.dnf".i18n();
                        } else {
                            text.text = stringBuilder.GetTimeString(drivers[i].result.time, true);
                        }
                        text.material = (drivers[i] == driver) ? fontGoldMaterial : fontSilverMaterial;
                    }
                }

                Body body = null;
                if (drivers[i].car != null) {
                    body = (Body)drivers[i].car.Get("Body", "Root");
                }

                // Images
                Image[] images = lines[i].gameObject.GetComponentsInChildren<Image>();
                foreach (Image image in images) {
                    if (image.name == "Cup") {

                        // Cup
                        if (i < 3) {
                                
                            string sprite = GetCupSprite(i + 1);
                            if (sprite == null) {
                                image.color = Color.clear;
                            }
                            else if (image.sprite.name != sprite) {
                                image.sprite = Resources.Load<Sprite>(raceoverPath + sprite);
                                image.color = (image.sprite != null) ? Color.white : Color.clear;
                            }

                        } else {
                            image.color = Color.clear;
                        }
                    }
                    else if (body != null) {
                        if (image.name == "Car") {
                            // Brand
                            UpdateCarImage(image, body);
                        } else if (image.name == "CarColor") {
                            // Brand color
                            UpdateCarColorImage(image, body);
                        } else if (image.name == "StripeColor") {
                            // Brand stripe color
                            UpdateStripeColorImage(image, body);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Speed-trial view: shows the player alone, or every driver in a duel, ranked by the race
        /// result and showing top speed instead of time.
        /// </summary>
        private void RefreshSpeedRace() {
            SpeedLap speedLap = (SpeedLap)RaceManager.Instance.Race;
            Driver driver = GM.Instance.Player;

            bool finished = true;
            // Outside duels the list holds only the player, so finished stays true and one row is
            // shown.
            Driver[] drivers = new Driver[]{driver};

            // In a duel the results are shown only once every driver's AI has reached Finish;
            // until then the panel waits.
            if (speedLap.speedTrialMode == SpeedLap.SpeedMode.DUEL) {

                drivers = speedLap.GetRaceResult();
                foreach (Driver d in drivers) {
                    if (d.AI != AIMode.Finish)
                        finished = false;
                }
            }

            if (finished) {

                //If I am in the challenge mode, correct the money
                if(speedLap.speedTrialMode == SpeedLap.SpeedMode.GOLD || speedLap.speedTrialMode == SpeedLap.SpeedMode.SILVER || speedLap.speedTrialMode == SpeedLap.SpeedMode.BRONZE)
                {
                    // Both branches write to moneyLabel only when it is assigned.
                    if (moneyLabel != null && driver.result.disqualified)
                        moneyLabel.text = "message.race_disqualified".i18n();

                    else if (moneyLabel != null) {

                        // Challenge-style speed trials report the bet like a time trial: empty
                        // with no bet, a win if money is nonzero, otherwise a loss.
                        if (driver.result.bet == 0)
                            moneyLabel.text = string.Empty;
                        else if (driver.result.money != 0)
                            moneyLabel.text = "message.you_win_a_bet".i18n(driver.result.money);
                        else
                            moneyLabel.text = "message.you_lost_your_bet".i18n();
                    }
                }else{
                    // Pot is driver count times the player's bet. With 5 drivers and a bet of 100
                    // the pot is 500; the 400 left after one stake splits 250 to first and 150 to
                    // second, and third gets back 100. With 2 drivers first takes the whole 200.
                    // Other counts pay nothing.
                    int totalBet = drivers.Length; float eachBet = driver.result.bet, totalPlus = totalBet * eachBet;
                    float firstPlayerMoney = 0, secondPlayerMoney = 0, thirdPlayerMoney = 0;

                    //5 players 
                    if (totalBet == 5)
                    {
                        firstPlayerMoney = (totalPlus - eachBet) * 0.625f;
                        secondPlayerMoney = (totalPlus - eachBet) * 0.375f;
                        thirdPlayerMoney = eachBet;
                    }
                    else if (totalBet == 2) {
                        //2 players 
                        firstPlayerMoney = totalPlus;
                    }

                    // Positions other than 1 to 3 leave money untouched. The value is recomputed
                    // every frame with the same inputs, so repeating it gives the same amount.
                    if (driver.result.position == 1)      driver.result.money = firstPlayerMoney;
                    else if (driver.result.position == 2) driver.result.money = secondPlayerMoney;
                    else if (driver.result.position == 3) driver.result.money = thirdPlayerMoney;

                    //Now write the message
                    if (moneyLabel != null) {

                        // Practice runs show a fixed end message instead of a bet outcome.
                        if (driver.result.disqualified)
                            moneyLabel.text = "message.race_disqualified".i18n();
                        else if(speedLap.speedTrialMode == SpeedLap.SpeedMode.PRACTICE)
                            moneyLabel.text = "message.speedtrial_over".i18n();
                        else if (driver.result.money != 0)
                            moneyLabel.text = "message.you_win_a_bet".i18n(driver.result.money);
                        else
                            moneyLabel.text = "message.you_lost_your_bet".i18n();
                    }
                }

            } else {

                // Until the opponent finishes, the player sees a waiting message unless
                // disqualified.
                if (moneyLabel != null) {

                    if (driver.result.disqualified)
                        moneyLabel.text = "message.race_disqualified".i18n();
                    else
                        moneyLabel.text = "message.waiting_for_opponent".i18n();
                }
            }

            if (continueButton != null) {
                // Continue is enabled once the results are final or the player is disqualified, so
                // a disqualified player need not wait for the opponent.
                continueButton.interactable = (finished || driver.result.disqualified);
            }

            // Layout follows the messages here, but rows still exist before the loop below fills
            // them.
            RefreshUILayout(drivers.Length);

            for (int i = 0; i < lines.Count; i++) {

                // Texts
                Text[] texts = lines[i].gameObject.GetComponentsInChildren<Text>();
                foreach (Text text in texts) {
                    if (text.name == "Order") {

                        text.text = orders[i];
                        text.material = (drivers[i] == driver) ? fontGoldMaterial : fontSilverMaterial;

                    } else if (text.name == "Text") {

                        text.text = drivers[i].Name;
                        text.material = (drivers[i] == driver) ? fontGoldMaterial : fontSilverMaterial;                      
                        
                    } else if (text.name == "Speed") {

                        // A driver with no checkpoints or no finish shows "--"; otherwise top
                        // speed is formatted with two decimals into the localized km/h text.
                        if (drivers[i].result.checkpoints.Count == 0 || !drivers[i].result.finished) {
                            text.text = "--";
                        } else {
                            text.text = string.Format("common.carinfo.kmh".i18n(drivers[i].result.topSpeed.ToString("F2")));
                        }
                        text.material = (drivers[i] == driver) ? fontGoldMaterial : fontSilverMaterial;
                    }
                }

                Body body = null;
                if (drivers[i].car != null) {
                    body = (Body)drivers[i].car.Get("Body", "Root");
                }

                // Images
                Image[] images = lines[i].gameObject.GetComponentsInChildren<Image>();
                foreach (Image image in images) {
                    if (image.name == "Cup") {

                        // Cup
                        if (i < 3)
                        {
                            string sprite;
                            // Duels place cups by row index; other speed modes use the player's
                            // own result position, so a single row can show any cup from first to
                            // third.
                            if (speedLap.speedTrialMode == SpeedLap.SpeedMode.DUEL)
                                sprite = GetCupSprite(i + 1);
                            else sprite = GetCupSprite(drivers[i].result.position);
                            // A position of 0 means no placing yet, so the cup stays hidden.
                            if (sprite == null || drivers[i].result.position == 0) {
                                image.color = Color.clear;
                            }
                            else if (image.sprite.name != sprite) {
                                image.sprite = Resources.Load<Sprite>(raceoverPath + sprite);
                                image.color = (image.sprite != null) ? Color.white : Color.clear;
                            }
                        } else {
                            image.color = Color.clear;
                        }
                    }
                    else if (body != null) {
                        if (image.name == "Car") {
                            UpdateCarImage(image, body);
                        } else if (image.name == "CarColor") {
                            UpdateCarColorImage(image, body);
                        } else if (image.name == "StripeColor") {
                            UpdateStripeColorImage(image, body);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Challenge view: lists the drivers with times, hides all cups and shows what was staked,
        /// either cash or a car.
        /// </summary>
        private void RefreshChallenge() {

            Driver driver = GM.Instance.Player;
            Challenge challenge = (Challenge)RaceManager.Instance.Race;

            // Returns without drawing if the current race is null.
            if (challenge == null) {
                return;
            }

            Driver[] drivers = challenge.GetRaceResult();
            RefreshUILayout(drivers.Length);

            if (moneyLabel != null) {

                // Cash challenges show the stake as a whole-dollar amount, sign removed, for
                // example a bet of -250 shows as $250.
                if (challenge.GetChallengeMode() == Challenge.ChallengeMode.CASH) {
                    moneyLabel.text = "$" + Mathf.Abs(driver.result.bet).ToString("0");
                } else {
                    // In car challenges a winner sees the opponent's car name and anyone else sees
                    // their own car's name, both as localization keys.
                    moneyLabel.text = driver.result.position == 1 ? ("vcomp.car." + driver.result.otherCar).i18n() : ("vcomp.car." + driver.car.Name).i18n();
                }
            }

            if (textLabel != null) {
                // Winning needs both first position and a finished result; first place without
                // finishing still reads as a loss.
                textLabel.text = (driver.result.position == 1 && driver.result.finished) ? "message.you_win".i18n() : "message.you_lost".i18n();
            }

            for (int i = 0; i < lines.Count; i++) {

                // Texts
                Text[] texts = lines[i].gameObject.GetComponentsInChildren<Text>();
                foreach (Text text in texts) {
                    if (text.name == "Order") {

                        text.text = orders[i];
                        text.material = (drivers[i] == driver) ? fontGoldMaterial : fontSilverMaterial;

                    } else if (text.name == "Text") {

                        text.text = drivers[i].Name;
                        text.material = (drivers[i] == driver) ? fontGoldMaterial : fontSilverMaterial;

                    } else if (text.name == "Time") {

                        if ((drivers[i].AI != AIMode.Finish && drivers[i].AI != AIMode.Finish) || !drivers[i].result.finished) {
                            text.text = "race.results.dnf".i18n();
                        } else {
                            text.text = stringBuilder.GetTimeString(drivers[i].result.time, true);
                        }
                        text.material = (drivers[i] == driver) ? fontGoldMaterial : fontSilverMaterial;
                    }
                }

                Body body = null;
                if (drivers[i].car != null) {
                    body = (Body)drivers[i].car.Get("Body", "Root");
                }

                // Images
                Image[] images = lines[i].gameObject.GetComponentsInChildren<Image>();
                foreach (Image image in images) {
                    if (image.name == "Cup") {

                        // Challenges never show cups.
                        image.color = Color.clear;

                    }
                    else if (body != null) {
                        if (image.name == "Car") {
                            UpdateCarImage(image, body);
                        } else if (image.name == "CarColor") {
                            UpdateCarColorImage(image, body);
                        } else if (image.name == "StripeColor") {
                            UpdateStripeColorImage(image, body);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Street race view: lists the drivers with times and money, with no cups and no
        /// disqualification message.
        /// </summary>
        private void RefreshStreetRace() {

            Driver driver = GM.Instance.Player;
            Race race = RaceManager.Instance.Race;

            Driver[] drivers = race.GetRaceResult();
            RefreshUILayout(drivers.Length);

            if (moneyLabel != null) {

                // Any nonzero money counts as a win; zero counts as a lost bet.
                if (driver.result.money != 0) {
                    moneyLabel.text = "message.you_win_a_bet".i18n(driver.result.money);
                }
                else {
                    moneyLabel.text = "message.you_lost_your_bet".i18n();
                }
            }

            if (textLabel != null) {
                // The headline depends only on position, unlike the challenge, which also requires
                // a finish.
                textLabel.text = (driver.result.position == 1) ? "message.you_win".i18n() : "message.you_lost".i18n();
            }

            for (int i = 0; i < lines.Count; i++) {

                // Texts
                Text[] texts = lines[i].gameObject.GetComponentsInChildren<Text>();
                foreach (Text text in texts) {
                    if (text.name == "Order") {

                        text.text = orders[i];
                        text.material = (drivers[i] == driver) ? fontGoldMaterial : fontSilverMaterial;

                    } else if (text.name == "Text") {

                        text.text = drivers[i].Name;
                        text.material = (drivers[i] == driver) ? fontGoldMaterial : fontSilverMaterial;

                    } else if (text.name == "Time") {

                        // Unlike the other modes, a driver whose AI stopped also gets a time, and
                        // DNF is shown only when their AI is in neither Finish nor Stop or they
                        // recorded no laps.
                        if ((drivers[i].AI != AIMode.Finish && drivers[i].AI != AIMode.Stop) || drivers[i].result.laps.Count == 0) {
                            text.text = "race.results.dnf".i18n();
                        } else {
                            text.text = stringBuilder.GetTimeString(drivers[i].result.time, true);
                        }
                        text.material = (drivers[i] == driver) ? fontGoldMaterial : fontSilverMaterial;
                    }
                }

                Body body = null;
                if (drivers[i].car != null) {
                    body = (Body)drivers[i].car.Get("Body", "Root");
                }

                // Images
                Image[] images = lines[i].gameObject.GetComponentsInChildren<Image>();
                foreach (Image image in images) {
                    if (image.name == "Cup") {

                        // Street races never show cups.
                        image.color = Color.clear;

                    }
                    else if (body != null) {
                        if (image.name == "Car") {
                            UpdateCarImage(image, body);
                        } else if (image.name == "CarColor") {
                            UpdateCarColorImage(image, body);
                        } else if (image.name == "StripeColor") {
                            UpdateStripeColorImage(image, body);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows the brand logo for the body's brand, or hides the image when GetCarSprite has no
        /// sprite for that brand.
        /// </summary>
        private void UpdateCarImage(Image image, Body body) {

            string sprite = GetCarSprite(body.Brand);
            if(sprite == null) {
                image.color = Color.clear;
            }
            else if (image.sprite.name != sprite) {
                image.sprite = Resources.Load<Sprite>(logoPath + sprite);
                image.color = (image.sprite != null) ? Color.white : Color.clear;

                // Logos differ in size, so the image is resized to the new sprite's native size,
                // and only when the sprite changes.
                image.SetNativeSize();
            }
        }

        private void UpdateCarColorImage(Image image, Body body) {
            // Tints the image with the car's paint color, set again on every refresh.
            image.color = body.Paintcolor;
        }

        private void UpdateStripeColorImage(Image image, Body body) {
            // Stripe type 0 means no stripe, so the stripe image takes the paint color and blends
            // with the body.
            if(body.Stripetype != 0) {
                image.color = body.Stripecolor;
            }
            else {
                image.color = body.Paintcolor;
            }
        }

        /// <summary>
        /// Rebuilds the rows only when the wanted count differs from the rows shown; with the same
        /// count the existing rows are kept and refilled by the caller.
        /// </summary>
        private void RefreshUILayout(int rows) {

            if (lines.Count != rows) {
                // Destroy the existing UI Lines
                for (int i = results.childCount - 1; i >= 0; i--) {
                    Transform child = results.GetChild(i);
                    // The template stays under results and is never destroyed, because it is the
                    // source for every clone.
                    if (child != lineTemplate) {
                        // Destroy takes effect at the end of the frame, so the old row is hidden
                        // at once to keep it from showing alongside the new rows.
                        child.gameObject.SetActive(false);
                        Destroy(child.gameObject);
                    }
                }

                lines.Clear();

                for (int i = 0; i < rows; i++) {
                    RectTransform line = Instantiate(lineTemplate);

                    if (line != null) {

                        #region Layout
                        // Passing false keeps the clone's local layout values instead of
                        // preserving its world position under the new parent.
                        line.transform.SetParent(results, false);
                        line.name = "Line" + i;
                        // Stacks rows downward by the template height: with a 40-unit line, row 2
                        // sits at y = -80.
                        line.anchoredPosition = new Vector2(0, i * -lineTemplate.sizeDelta.y);
                        line.gameObject.SetActive(true);
                        #endregion

                        lines.Add(line);
                    }
                }

                // Grows the panel from its one-row height. With 40-unit lines, a backgroundHeight
                // of 200 and 4 rows, the height becomes 3 × 40 + 200 = 320.
                background.sizeDelta = new Vector2(background.sizeDelta.x, (rows - 1) * lineTemplate.sizeDelta.y + backgroundHeight);
            }
        }

        /// <summary>
        /// Maps a brand to its logo sprite name; any brand not listed returns null, and the caller
        /// then hides the image.
        /// </summary>
        private string GetCarSprite(Brand brand) {

            if(brand == Brand.Magura)
                return "ico_carlogos_color_magura";
            if(brand == Brand.Buthanbang)
                return "ico_carlogos_color_buthanbang";
            if(brand == Brand.Jingu)
                return "ico_carlogos_color_jingu";
            if(brand == Brand.Narnoo)
                return "ico_carlogos_color_narnoo";
            if(brand == Brand.Walea)
                return "ico_carlogos_color_walea";
            if(brand == Brand.Wanja)
                return "ico_carlogos_color_wanja";
            if(brand == Brand.Panania)
                return "ico_carlogos_color_panania";
            if(brand == Brand.Camira)
                return "ico_carlogos_color_camira";
            if(brand == Brand.Kanji)
                return "ico_carlogos_color_kanji";

            // Return null and wipe the image on failure
            return null;
        }

        /// <summary>
        /// Maps places 1 to 3 to the gold, silver and bronze cup sprites; any other value returns
        /// null, and callers hide the cup.
        /// </summary>
        private string GetCupSprite(int position) {

            if(position == 1)
                return "ico_cups_gold";
            if(position == 2)
                return "ico_cups_silver";
            if(position == 3)
                return "ico_cups_bronze";
            
            // Return null and wipe the image on failure
            return null;
        }

        /// <summary>
        /// Street races leave the track, while all other modes advance with a Next race event. Then
        /// this panel is destroyed by its GameObject name.
        /// </summary>
        private void OnMenuButtonDown() {
            if (GM.Instance.Player.result.mode == Race.Mode.STREETRACE) {
                GM.Instance.Event(GameEventType.RACE, "LeaveTrack", string.Empty, 0);
            }
            else {
                GM.Instance.Event(GameEventType.RACE, "Next", string.Empty, 0);
            }

            GM.Instance.DestroyUI(name);
        }
    }

    /// <summary>
    /// Orders lap indices by the lap times given at construction, so sorting indices sorts laps
    /// from fastest to slowest.
    /// </summary>
    internal class TimeLapComparer : IComparer<int>
    {
        List<float> lapTimes;

        public TimeLapComparer(ref List<float> lapTimes) {
            // Takes its own copy of the list, so later changes to the driver's laps do not affect
            // a sort already set up.
            this.lapTimes = new List<float>(lapTimes);
        }

        public int Compare( int a, int b ){
            // The time difference is scaled to thousandths and truncated: 60.1 against 61.0 gives
            // -900, so lap a sorts first. Differences below one thousandth truncate to 0 and count
            // as equal.
            return (int)((lapTimes[a] - lapTimes[b]) * 1000f);
        }
    }
} //namespace
