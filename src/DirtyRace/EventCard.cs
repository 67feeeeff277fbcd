/*
 * Builds one selectable event card in the race lobby from localized data keyed by
 * "events.<eventID>.*". Assigning eventID runs UpdateCard, which fills in the title, mode icons,
 * badge, lock state, bet and reward ranges, the cup and the limitation rows. It reads progress
 * from RaceManager and text from I18n. SetLimitationInfos stores the raw limitation string in
 * limitations. The static IsValidRace checks a driver's car against that string and returns
 * readable error lines. EventCardComparer orders cards by the localized order value, with practice
 * cards placed before their race.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using JALVIVIK.Vehicle;
using JALVIVIK;
using System.Globalization;

namespace JALVIVIK.DirtyRace
{

    public class EventCard : MonoBehaviour
    {
        public RectTransform dataSheet;
        public RectTransform lockedGroup;
        public Text lockedText;
        public Text missionTitle;
        public Text title;

        public Text bestResults;
        public Image timetrialIcon;
        public Image raceIcon;
        public Image challengeIcon;
        public Image practiceIcon;
        public Text laps;
        public Text bet;
        public Text rewards;

        public Image cup;
        public Image reverseIcon;

        public Image raceBadge;
        public Image[] limitationIcons;
        public Text[] limitationTexts;

        public Sprite defaultBackground;
        public Sprite defaultBackgroundOver;

        public Sprite missionBackground;
        public Sprite missionBackgroundOver;

        public Sprite nolimitIcon;
        public Sprite carIcon;
        public Sprite tireIcon;
        public Sprite powerIcon;
        public Sprite weightIcon;
        public Sprite skillIcon;

        public Sprite waleaIcon;
        public Sprite wanjaIcon;
        public Sprite buthanbangIcon;
        public Sprite jinguIcon;
        public Sprite maguraIcon;
        public Sprite pananiaIcon;
        public Sprite narnooIcon;

        public Sprite dragBadge;
        public Sprite amateurBadge;
        public Sprite proBadge;
        public Sprite revheadBadge;
        public Sprite projectBadge;

        public Image unlockTrackBackground;
        public Image unlockTrackImalona;
        public Image unlockTrackGutta;
        public Image unlockTrackYanaginForest;
        public Image unlockTrackMountYanagin;
        public Image unlockTrackDoogaMine;
        public Image unlockTrackBoodjaLake400;
        public Image unlockTrackBoodjaLake800;
        public Image unlockTrackBoodjaLake1600;
        public Image unlockTrackBulletRun;

        public Sprite goldCup;
        public Sprite silverCup;
        public Sprite bronzeCup;

        /// <summary>
        /// The one event ID that gets no localized lookup: UpdateCard shows it as its own title
        /// with the mission background, and order ranks it -1.
        /// </summary>
        public const string multiplayerEventID = "multiplayer";
        private string m_eventID;

        /// <summary>
        /// Starts true, and UpdateCard can only set it to false, when the event's "usebets" entry
        /// is "0".
        /// </summary>
        public bool usebets = true;
        /// <summary>
        /// Starts locked; UpdateCard unlocks a card only when it is practice, a mission, or its
        /// race appears among RaceManager's available races, and blocked overrides all of these.
        /// </summary>
        private bool m_locked = true;

        /// <summary>
        /// These flags are read inside UpdateCard, so set them before assigning eventID, or call
        /// UpdateCard again afterwards; otherwise the card is built with the old values.
        /// </summary>
        public bool practice;
        public bool mission;
        public bool blocked;

        /// <summary>
        /// Finishing place taken from the matching available race: 0 shows no cup, 1 to 3 show
        /// gold, silver or bronze, and anything higher hides the cup.
        /// </summary>
        private int m_position;

        public Button backgroundButton;

        public string prize = string.Empty;
        /// <summary>
        /// Comma-separated "kind:value" rules copied from localization by SetLimitationInfos, or
        /// empty when the event has none; this is the string to hand to IsValidRace.
        /// </summary>
        public string limitations;

        /// <summary>
        /// Setting the ID rebuilds the whole card at once, so each assignment costs a full round of
        /// lookups.
        /// </summary>
        public string eventID {
            get {
                return m_eventID;
            }
            set {
                m_eventID = value;
                UpdateCard();
            }
        }

        /// <summary>
        /// Text after the first underscore, e.g. "Gutta_race2_b" gives "race2_b"; with no
        /// underscore it is empty, and UpdateCard compares this against each available race's race
        /// name.
        /// </summary>
        public string race {
            get {
                int index = eventID.IndexOf('_');
                if (index == -1) {
                    return string.Empty;
                }
                return eventID.Substring(index + 1);
            }
        }

        /// <summary>
        /// Multiplayer and mission cards return -1 so they sort ahead of all regular events; other
        /// cards parse the localized "order" entry as an integer.
        /// </summary>
        public int order {
            get {
                if (eventID == multiplayerEventID || mission) {
                    return -1;
                } else {
                    var v = I18nExtension.i18n(string.Format("events.{0}.order", eventID));
                    return int.Parse(v);
                }
            }
        }

        public bool locked {
            get {
                return m_locked;
            }
            set {
                this.m_locked = value;
            }
        }

        public int position {
            get {
                return this.m_position;
            }
            set {
                this.m_position = value;
            }
        }

        void Awake() {
        }

        /// <summary>
        /// Rebuilds every visible part of the card from localized data and race progress; the
        /// multiplayer card takes an early path that skips everything after the background and icon
        /// setup.
        /// </summary>
        public void UpdateCard() {

            // The multiplayer card uses its ID as its title and returns early, so its data sheet,
            // lock state and limitations are never touched here.
            if (eventID == multiplayerEventID) {
                title.text = multiplayerEventID;
                gameObject.name = title.text;

                backgroundButton.image.sprite = missionBackground;
                SpriteState ss = new SpriteState();
                ss.highlightedSprite = missionBackgroundOver;
                ss.pressedSprite = missionBackgroundOver;
                backgroundButton.spriteState = ss;

                cup.enabled = false;
                reverseIcon.enabled = false;

                return;
            } else if (mission) {
                backgroundButton.image.sprite = missionBackground;
                SpriteState ss = new SpriteState();
                ss.highlightedSprite = missionBackgroundOver;
                ss.pressedSprite = missionBackgroundOver;
                backgroundButton.spriteState = ss;
            }

            var id = string.Format("events.{0}", eventID);
            // Practice cards read "practice_title" instead of "title", but a mission flagged as
            // practice still uses the normal title.
            if (practice && !mission) {
                title.text = I18nExtension.i18n(id + ".practice_title");
            } else {
                title.text = I18nExtension.i18n(id + ".title");
            }
            gameObject.name = title.text;

            var mode = I18nExtension.i18n(id + ".mode");
            // "SPEED" events share the race icon, and practice cards hide all three mode icons so
            // that only the practice icon shows.
            timetrialIcon.enabled = (mode == "TIME")  && !practice;
            raceIcon.enabled = (mode == "RACE" || mode == "SPEED") && !practice;
            challengeIcon.enabled = (mode == "CHALLENGE")  && !practice;
            practiceIcon.enabled = practice;

            SetReverseIcon(id + ".reverse");
            // The returned badge key is used later: a "drag" badge keeps RACE rewards at the plain
            // 2x multiplier.
            var badge = SetBadgeIcon(id + ".badge");

            if (practice || mission) {
                locked = false;
            } else {
				
                // The card unlocks when any available race has the same race name, and its
                // position is taken from that race; if several match, the last one wins.
                var races = RaceManager.Instance.GetAvailableRaces(true);
                foreach (var r in races) {
                    if (r.race == race) {
                        locked = false;
                        m_position = r.position;
                    }
                }
            }

            // Applied after the unlock checks, so a blocked card stays locked even when it is
            // practice, a mission or an available race.
            if (blocked) {
                locked = true;
            }

            dataSheet.gameObject.SetActive(!locked);
            lockedGroup.gameObject.SetActive(locked);

            if (!locked) {
                if (!practice) {
                    // Track-unlock images are only switched on here, never off, so a reused card
                    // keeps images from an earlier event.
                    SetTrackBadge(id + ".unlock");

                    laps.text = I18nExtension.i18n(id + ".laps");
                    // Setting "usebets" to "0" replaces the bet range with "--" and shows the
                    // mission reward text instead of numbers.
                    if(I18n.Instance.ContainsKey(id + ".usebets") && I18nExtension.i18n(id + ".usebets") == "0"){
                        usebets = false;
                        rewards.text = I18nExtension.i18n("race.lobby.reward_mission");
                        bet.text = "--";

                    }
                    else
                    {
                        // Format used when the event has no "bet" entry: low value first, then
                        // high.
                        var f = "{0} - {1}";
                        if (I18n.Instance.ContainsKey(id + ".bet")) {
                            f = I18nExtension.i18n(id + ".bet");
                        }

                        // Bet bounds are parsed with the invariant culture, so the localized
                        // values must use "." as the decimal separator in every language.
                        var betHigh = float.Parse(I18nExtension.i18n(id + ".bet_high"), System.Globalization.CultureInfo.InvariantCulture);
                        var betLow = float.Parse(I18nExtension.i18n(id + ".bet_low"), System.Globalization.CultureInfo.InvariantCulture);

                        bet.text = string.Format(f, I18n.Currency(betLow, false), I18n.Currency(betHigh, false));

                        f = "{0} - {1}";
                        if (I18n.Instance.ContainsKey(id + ".rewards")) {
                            f = I18nExtension.i18n(id + ".rewards");
                        }

                        // Rewards default to twice the bet. RACE events without a drag badge get 4
                        // × 0.625 = 2.5 times the bet instead: bets 100–400 give 250–1000 rather
                        // than 200–800.
                        var rewardsLow = betLow * 2;
                        var rewardsHigh = betHigh * 2;
                        if (mode == "RACE" && badge != "drag") {
                            rewardsLow = betLow * 4 * 0.625f;
                            rewardsHigh = betHigh * 4 * 0.625f;
                        }
                        rewards.text = string.Format(f, I18n.Currency(rewardsLow, false), I18n.Currency(rewardsHigh, false));
                    }

                    // Cup sprite follows the finishing position found above, so an unlocked card
                    // with no recorded place shows no cup.
                    if (m_position == 0) {
                        cup.enabled = false;
                    } else {
                        cup.enabled = true;
                        if (m_position == 1) {
                            cup.sprite = goldCup;
                        } else if (m_position == 2) {
                            cup.sprite = silverCup;
                        } else if (m_position == 3) {
                            cup.sprite = bronzeCup;
                        } else {
                            cup.sprite = null;
                            cup.enabled = false; //Because position can be greater than 3
                        }
                    }

                } else {
                    // Practice cards show dashes for laps, bet and rewards, and also hide the best
                    // results text and the cup.
                    laps.text = "-";
                    rewards.text = "-";
                    bet.text = "-";
                    bestResults.enabled = false;
                    cup.sprite = null;
                    cup.enabled = false;
                }
                // Limitation rows are filled for every unlocked card, practice ones included.
                SetLimitationInfos();

            } else {
                if (blocked) {
                    lockedText.text = I18nExtension.i18n("race.lobby.blocked");
                } else {

                    // The "requirement" entry holds another event ID. Its track prefix, position
                    // and title fill the unlock text's {1}, {0} and {2}. Without that entry, the
                    // locked text is left as it was.
                    var requirement = id + ".requirement";
                    if (I18n.Instance.ContainsKey(requirement)) {

                        var text = I18nExtension.i18n(requirement);
                        var r = I18nExtension.i18n(string.Format("race.{0}.name", EventCard.GetTrackName(text)));
                        var p = I18nExtension.i18n(string.Format("events.{0}.position", text));
                        var e = I18nExtension.i18n(string.Format("events.{0}.title", text));

                        lockedText.text = string.Format(I18nExtension.i18n("race.lobby.unlock_text"), p, r, e);
                    }
                }
            }
        }

        /// <summary>
        /// Places the card at local (x, y) and sets its scale back to 1; a card with no
        /// RectTransform is left unchanged.
        /// </summary>
        public void SetPosition(float x, float y) {
            var rt = GetComponent<RectTransform>();
            if(rt == null){
                return;
            }
            rt.localScale = Vector3.one;
            rt.localPosition = new Vector2(x, y);
        }

        // Internals

        private void SetReverseIcon(string id) {
            // The reverse icon shows only when the "reverse" entry exists and equals "1".
            if (I18n.Instance.ContainsKey(id) && I18nExtension.i18n(id) == "1") {
                reverseIcon.enabled = true;
            } else {
                reverseIcon.enabled = false;
            }
        }

        /// <summary>
        /// Sets the badge sprite and returns the badge key. Missions always get the project badge
        /// and return "project". An event without a badge entry hides the badge and returns null.
        /// </summary>
        string SetBadgeIcon(string id) {

            if (mission) {

                raceBadge.sprite = projectBadge;
                raceBadge.enabled = true;
                return "project";

            } else if (I18n.Instance.ContainsKey(id)) {
                var badge = I18nExtension.i18n(id);
                // A badge value not listed below leaves the previous sprite in place, but the
                // badge is still enabled and its key returned.
                switch (badge) {
                    case "walea":
                        raceBadge.sprite = waleaIcon;
                        break;
                    case "wanja":
                        raceBadge.sprite = wanjaIcon;
                        break;
                    case "buthanbang":
                        raceBadge.sprite = buthanbangIcon;
                        break;
                    case "magura":
                        raceBadge.sprite = maguraIcon;
                        break;
                    case "jingu":
                        raceBadge.sprite = jinguIcon;
                        break;
                    case "panania":
                        raceBadge.sprite = pananiaIcon;
                        break;
                    case "narnoo":
                        raceBadge.sprite = narnooIcon;
                        break;
                    case "drag":
                        raceBadge.sprite = dragBadge;
                        break;
                    case "amateur":
                        raceBadge.sprite = amateurBadge;
                        break;
                    case "pro":
                        raceBadge.sprite = proBadge;
                        break;
                    case "revhead":
                        raceBadge.sprite = revheadBadge;
                        break;
                }
                raceBadge.enabled = true;
                return badge;
            } else {
                raceBadge.enabled = false;
                return null;
            }
        }

        /// <summary>
        /// Hides all rows, then shows one row per limitation, or a single "nolimit" row when the
        /// event has no limitations entry.
        /// </summary>
        void SetLimitationInfos() {
            string id = string.Format("events.{0}.limitations", eventID);

            // Rows are cleared first so that a card rebuilt for another event does not keep rows
            // from the earlier event; this indexes limitationTexts by the icon count, so both
            // arrays need the same length.
            for (int i = 0; i < limitationIcons.Length; i++) {
                limitationIcons[i].enabled = false;
                limitationTexts[i].enabled = false;
            }

            if (I18n.Instance.ContainsKey(id)) {
                limitations = I18nExtension.i18n(id);
                // Row i shows entry i, e.g. "maxpower:150,tire:Gravel" fills rows 0 and 1.
                string[] limits = limitations.Split(',');

                for (int i = 0; i < limits.Length; i++) {
                    SetLimitation(i, limits[i]);
                }
            } else {
                limitations = string.Empty;
                // Clearing limitations lets IsValidRace accept any car for this event.
                SetLimitation(0, "nolimit:nolimit");
            }
        }

        /// <summary>
        /// For each comma-separated event in the "unlock" entry, takes its track prefix and, if
        /// RaceManager reports that track as locked, shows the shared background and that track's
        /// image.
        /// </summary>
        void SetTrackBadge(string id){
            if(I18n.Instance.ContainsKey(id)){
                string[] limits = I18nExtension.i18n(id).Split(',');
                foreach (var item in limits){
                    var name = GetTrackName(item);
                    var tracks = RaceManager.Instance.IsLocked(name);
                    if(tracks){
                        unlockTrackBackground.enabled = true;
                        switch(name){
                            // A locked "Redland" hides the shared background rather than showing a
                            // track image.
                            case "Redland":
                                unlockTrackBackground.enabled = false;
                                break;
                            case "Imalona":
                                unlockTrackImalona.enabled = true;
                                break;
                            case "Gutta":
                                unlockTrackGutta.enabled = true;
                                break;
                            case "Yanagin":
                                unlockTrackYanaginForest.enabled = true;
                                break;
                            case "MountYanagin":
                                unlockTrackMountYanagin.enabled = true;
                                break;
                            case "DoogaMine":
                                unlockTrackDoogaMine.enabled = true;
                                break;
                            case "BoodjaLake400":
                                unlockTrackBoodjaLake400.enabled = true;
                                break;
                            case "BoodjaLake800":
                                unlockTrackBoodjaLake800.enabled = true;
                                break;
                            case "BoodjaLake1600":
                                unlockTrackBoodjaLake1600.enabled = true;
                                break;
                            case "BulletRun":
                                unlockTrackBulletRun.enabled = true;
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Splits a "kind:value" rule and sets the icon and text of one row. An unknown kind shows
        /// the icon with its previous sprite and an empty text.
        /// </summary>
        void SetLimitation(int index, string limitation) {
            string[] lim = limitation.Split(':');
            string val = String.Empty;
            limitationIcons[index].enabled = true;
            switch (lim[0]) {
                case "nolimit":
                    // With no limit, mission cards say the project car is required instead of
                    // showing the no-limit text.
                    if (mission) {
                        val = I18nExtension.i18n("race.limits.projectcar");
                        limitationIcons[index].sprite = carIcon;
                    } else {
                        val = I18nExtension.i18n(string.Format("race.limits.{0}", lim[0]));
                        limitationIcons[index].sprite = nolimitIcon;
                    }
                    break;
                case "maxpower":
                    // The numeric value is passed into the localized template, so "maxpower:150"
                    // is shown through the "race.limits.maxpower" text with 150 inserted.
                    val = I18nExtension.i18n<string>(string.Format("race.limits.{0}", lim[0]), lim[1]);
                    limitationIcons[index].sprite = powerIcon;
                    break;
                case "minweight":
                    val = I18nExtension.i18n<string>(string.Format("race.limits.{0}", lim[0]), lim[1]);
                    limitationIcons[index].sprite = weightIcon;
                    break;
                case "tire":
                    // The tire value is itself a localization key under "race.limits", so the tire
                    // type is shown translated.
                    val = I18nExtension.i18n(string.Format("race.limits.{0}", lim[1]));
                    limitationIcons[index].sprite = tireIcon;
                    break;
                case "car":
                    // Car limitations show the raw value without translating it.
                    val = lim[1];
                    limitationIcons[index].sprite = carIcon;
                    break;
                case "skill":
                    // The skill value is lowercased to build its key, e.g. "Pro" looks up
                    // "common.playerinfo.pro".
                    val = I18nExtension.i18n(string.Format("common.playerinfo.{0}", lim[1].ToLower()));
                    limitationIcons[index].sprite = skillIcon;
                    break;
            }
            limitationTexts[index].enabled = true;
            limitationTexts[index].text = val;
        }

        /// <summary>
        /// Returns the part before the first underscore, e.g. "Gutta_race2" gives "Gutta"; it
        /// returns null for null, empty or underscore-free input.
        /// </summary>
        public static string GetTrackName(string eventName) {
            if (!string.IsNullOrEmpty(eventName)) {
                int i = eventName.IndexOf('_');
                if (i != -1) {
                    return eventName.Substring(0, i);
                }
            }
            return null;
        }

        /// <summary>
        /// Returns an empty string when the car meets every rule. Otherwise it returns one "\n-
        /// label: value" line for each broken rule, in the order the rules are listed.
        /// </summary>
        public static string IsValidRace(Driver driver, string limitations, bool mission) {
            string errors = string.Empty;
            // An empty limitation string, as SetLimitationInfos stores for events without limits,
            // means no checks.
            if (limitations.Length == 0) {
                return errors;
            }
            string[] lims = limitations.Split(',');
            foreach (var item in lims) {
                string[] l = item.Split(':');

                switch (l[0]) {
                    // "nolimit" ends the check at once, and any errors already collected from
                    // earlier rules are returned as they are.
                    case "nolimit":
                        return errors;
						
                    case "maxpower":
                        // Power is rounded before the comparison: with "maxpower:150", 150.4
                        // passes because it rounds to 150, but 150.6 rounds to 151 and fails.
                        if (Mathf.Round(driver.car.Power) > int.Parse(l[1])) {
                            var limit  = I18nExtension.i18n("race.limits.power");
                            var value = I18nExtension.i18n<string>(string.Format("race.limits.{0}", l[0]), l[1]);
                            errors += string.Format("\n- {0}: {1}", limit, value);
                        }
                        break;
                    case "minweight":
                        if (Mathf.Round(driver.car.Mass) < int.Parse(l[1])) {
                            var value = I18nExtension.i18n<string>(string.Format("race.limits.{0}", l[0]), l[1]);
                            errors += string.Format("\n- {0}: {1}", I18nExtension.i18n("race.limits.weight"), value);
                        }
                        break;
                    case "tire":
                        // All four wheel mounts are checked; a mount without a tire is skipped,
                        // and any mounted tire of another type fails the rule once.
                        string[] ms = new string[]{"SuspensionMountFL", "SuspensionMountFR","SuspensionMountRL","SuspensionMountRR"};
                        bool isTireValid = true;
                        foreach (var sm in ms){
                            var tire = (JALVIVIK.Vehicle.Tire)driver.car.Get("Tire", sm);
                            if(tire != null){
                                if (tire.Type.ToString() != l[1]) {
                                    isTireValid = false;
                                }
                            }
                        }
                        if (!isTireValid) {
                            errors += string.Format("\n- {0}: {1}", I18nExtension.i18n("race.limits.tire"), I18nExtension.i18n(string.Format("race.limits.{0}", l[1])));
                        }
                        break;
                    case "car":
                        // Brand rules are not enforced for missions, but they are checked for
                        // every other event.
                        if (driver.car.carBrand.ToString() != l[1] && !mission) {
                            errors += string.Format("\n- {0}: {1}", I18nExtension.i18n("race.limits.car"), l[1]);
                        }
                        break;
                    case "skill":
                        string skill = l[1].ToUpper();
                            // A skill name that is empty or does not parse leaves the requirement
                            // at NONE, so the comparison uses the enum's lowest named value.
                            Driver.Skills sk = Driver.Skills.NONE;
						try {
							if (!string.IsNullOrEmpty (skill)) {
                                sk = (Driver.Skills) System.Enum.Parse(typeof(Driver.Skills), skill);
							}
						} catch (System.Exception) {
						}
                        // Compares by enum order, so any driver skill at or above the required one
                        // passes.
                        if (driver.Skill < sk) {
                            errors += string.Format("\n- {0} {1}", I18nExtension.i18n("common.playerinfo.skill"), I18nExtension.i18n(string.Format("common.playerinfo.{0}", skill.ToLower())));
                        }
                        break;
                }
            }
            return errors;
        }
    }

    /// <summary>
    /// Sorts by order ascending; on equal order a practice card is put before a card that is not
    /// practice, so the practice card sits before its race.
    /// </summary>
    public class EventCardComparer : IComparer<EventCard>
    {
        public int Compare(EventCard a, EventCard b)
        {
            if (a.order == b.order) {
                if (a.practice && !b.practice) {
                    return -1;
                } else if (b.practice && !a.practice) {
                    return 1;
                } else {
                    return 0;
                }
            }

            // Subtracting the orders gives a negative, zero or positive result that puts lower
            // orders first, e.g. -1 for multiplayer and mission cards ahead of 3.
            return a.order - b.order;
        }
    }
}
