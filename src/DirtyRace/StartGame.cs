using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;

/// <summary>
/// Perform menu operations
/// </summary>

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// Perform game start operations
    /// </summary>
    public class StartGame : MonoBehaviour
    {
        /// <summary>
        /// The time the logo should be displayed
        /// </summary>
        public float logoTime = 1f;

        /// <summary>
        /// Config language data
        /// </summary>
        public Language[] languages;

        /// <summary>
        /// Flag images
        /// </summary>
        public Sprite flagAustralian;
        public Sprite flagEnglish;
        public Sprite flagDanish;
        public Sprite flagHungarian;
        public Sprite flagTurkish;
        public Sprite flagUkranian;
        public Sprite flagCzech;
        public Sprite flagRomanian;
        public Sprite flagFrench;
        public Sprite flagGerman;
        public Sprite flagSpanish;
        public Sprite flagRussian;
        public Sprite flagPolish;
        public Sprite flagBrazilian;
        public Sprite flagDutch;


        // Private Members
        /// <summary>
        /// Menu states
        /// </summary>
        private enum State
        {
            NONE,
            LOGO,
            TITLE,
            PROFILE,
            INTRO,
            POSTCARD
        }

        private State                  state;                  // Current state
        private float                  time;                   // Local time
        private List<LocalizedText>    localizedTexts = new List<LocalizedText>();    // Array of localized texts
        private bool                   steamInitialized;
        private Image                  langFlag;               // Flag image
        private Text                   langText;               // Language text
        private int                    lang = 0;               // Active language index


        /// <summary>
        /// Unity enable method
        /// </summary>
        private void OnEnable()
        {
            // Ui events
            GM.OnUIEvent += new GM.GameEvent(ProcessUIEvent);

            // Generate system info
            GM.GenerateSystemInfoFile();

            // Flag indicating the Steam API was successfully initialized
            steamInitialized = SteamManager.Initialized;

            // Next() below moves NONE to LOGO, so the screen sequence always restarts from the
            // logo on enable.
            state       = State.NONE;

            // Check version
            Profile.Instance.CheckBuildVersion();

            // Apply the saved language and update text
            ApplySavedLanguage();
            // A step of zero applies the saved language without moving through the list.
            UpdateLanguage(0);

            // Init the audio manager
            AudioManager.Instance.Init();

            // Analytics event
            GM.Instance.Event(GameEventType.UI, "Analytics", "SystemInfo", 1f);

            // Next screen
            Next();
        }

        /// <summary>
        /// Unity disable method
        /// </summary>
        private void OnDisable()
        {
            // Ui events
            GM.OnUIEvent -= new GM.GameEvent(ProcessUIEvent);
        }

        /// <summary>
        /// Unity update method
        /// </summary>
        private void Update()
        {
            // Start Page?
            if (state == State.LOGO && GM.Instance.Time > time + logoTime)
            {
                // The logo advances by itself after logoTime seconds, measured from when Next()
                // entered LOGO.
                Next();
            }
        }


        /// <summary>
        /// Proces a UI event
        /// </summary>
        /// <param name="eventName">Event name</param>
        /// <param name="data">Event data</param>
        private void ProcessUIEvent(string eventName, string data)
        {
            // Event names must match the strings the UI sends exactly.
            switch (eventName)
            {
                case "Analytics":
                    // The analytics event is only raised when the event data is "SystemInfo", as
                    // OnEnable does.
                    if (data == "SystemInfo")
                    {
                        // analytics event
                        String name = data;
                        AnalyticsResult result;
                        Dictionary<string, object> param = new Dictionary<string, object>();
                        param.Add("version", GM.VersionNumber);
                        param.Add("os", SystemInfo.operatingSystem);
                        param.Add("gfx", SystemInfo.graphicsDeviceName);
                        param.Add("gfxmem", SystemInfo.graphicsMemorySize);
                        param.Add("cpu", SystemInfo.processorType);
                        param.Add("mem", SystemInfo.systemMemorySize);
                        param.Add("resolution", Screen.currentResolution.ToString());
                        param.Add("gfxtype", SystemInfo.graphicsDeviceType.ToString());
                        param.Add("procfreq", SystemInfo.processorFrequency);
                        param.Add("proccount", SystemInfo.processorCount);

                        // The result is stored but never read.
                        result = UnityEngine.Analytics.Analytics.CustomEvent(name, param);
                    }
                    break;

                case "Next":
                    Next();
                    break;

                case "SelectPlayer":
                    // Accepted but does nothing yet.
                    break;

                case "NextLang":
                    UpdateLanguage(1);
                    break;

                case "PrevLang":
                    UpdateLanguage(-1);
                    break;
            }
        }


        #region State control methods

        /// <summary>
        /// Handle the next state
        /// </summary>
        public void Next()
        {
            // Clear localized texts that might be present
            localizedTexts.Clear();
            
            // Stays null when no window is shown, as in POSTCARD, so no texts are gathered.
            GameObject localizedRootObject = null;

            switch (state)
            {
                // Each case hides the current window and shows the next: logo, title, profile,
                // Intro, GameIntro, then the garage.
                case State.NONE:
                    {
                        time    = GM.Instance.Time;
                        state   = State.LOGO;

                        // Records the start time for the logo timeout checked in Update.
                        localizedRootObject = GM.Instance.ShowWindow("GameLogo");
                    }
                    break;

                case State.LOGO:
                    {
                        // Logo responds to click
                        state = State.TITLE;

                        // Hide the logo window
                        GM.Instance.HideWindow("GameLogo");

                        // Show the title window
                        localizedRootObject = GM.Instance.ShowWindow("GameTitle");

                        // Language text
                        Transform tr = FindDeepChild(localizedRootObject.transform, "LangText");
                        // The language button parts may be absent; UpdateLanguage skips the flag
                        // and label unless both are found.
                        if (tr != null)
                        {
                            langText = tr.gameObject.GetComponent<Text>();
                        }

                        // Language flag
                        tr = FindDeepChild(localizedRootObject.transform, "LangFlag");
                        if (tr != null)
                        {
                            langFlag = tr.gameObject.GetComponent<Image>();
                        }
                    }
                    break;

                case State.TITLE:
                    {
                        state = State.PROFILE;

                        // hide title
                        GM.Instance.HideWindow("GameTitle");

                        // Show the profiles
                        localizedRootObject = GM.Instance.ShowWindow("GameProfile");
                    }
                    break;

                case State.PROFILE:
                    {
                        state = State.INTRO;

                        // hide profile
                        GM.Instance.HideWindow("GameProfile");

                        // Show options window
                        localizedRootObject = GM.Instance.ShowWindow("Intro");
                    }
                    break;

                case State.INTRO:
                    {
                        state = State.POSTCARD;

                        // hide options
                        GM.Instance.HideWindow("Intro");

                        // Show options window
                        localizedRootObject = GM.Instance.ShowWindow("GameIntro");
                    }
                    break;

                // State is not changed here; GoGarage unsubscribes first, so a later "Next" does
                // not re-enter this case.
                case State.POSTCARD:
                    {
                        // Hide postcard
                        GM.Instance.HideWindow("GameIntro");

                        // Go to the garage
                        GoGarage();
                    }
                    break;

            } // switch()

            // Collect all the localized texts
            if (localizedRootObject != null)
            {
                // The list is cleared at the start of Next, so only the newly shown window's texts
                // are refreshed.
                localizedTexts.AddRange(localizedRootObject.GetComponentsInChildren<LocalizedText>());
            }

            // Update the newly shown text
            UpdateLanguage(0);
        }

        /// <summary>
        /// Load a player
        /// </summary>
        /// <param name="player">Player name</param>
        /// <returns>Flag indicating profile load succesful</returns>
        private bool LoadPlayer(string player)
        {
            // Reserved for future use
            return false;
        }

        /// <summary>
        /// Go to the garage
        /// </summary>
        private void GoGarage()
        {
            // Ui events
            GM.OnUIEvent -= new GM.GameEvent(ProcessUIEvent);

            // Load true level
            GM.Instance.LoadLevel("Redland");

        }

        #endregion


        #region Language methods

        /// <summary>
        /// Update the language
        /// </summary>
        /// <param name="direction">Move direction</param>
        private void UpdateLanguage(int direction)
        {
            // The index wraps around at both ends; with 15 languages, -1 from 0 becomes 14.
            lang += direction;

            // Throws when languages is empty, since index 0 then does not exist.
            if (lang >= languages.Length)
            {
                lang = 0;
            }
            else if (lang < 0)
            {
                lang = languages.Length - 1;
            }

            // Set the active language
            I18n i18n = I18n.Instance;
            i18n.SetLang(languages[lang]);
            
            // Remember language
            Profile.Instance.currentLang = languages[lang];

            // Set cosmetic language button info
            if (langText && langFlag)
            {
                // The label is looked up by a key built from the enum name, e.g.
                // "common.language.ENG".
                langText.text = string.Format("common.language.{0}", languages[lang].ToString()).i18n();

                // Languages with no case keep the previous flag.
                switch (languages[lang])
                {
                    // Australian:
                    case Language.AUS:
                        // Australian uses the English flag; flagAustralian is never assigned here.
                        langFlag.sprite = flagEnglish;
                        break;

                    // English:
                    case Language.ENG:
                        langFlag.sprite = flagEnglish;
                        break;

                    // Hungarian:
                    case Language.HUN:
                        langFlag.sprite = flagHungarian;
                        break;

                    // Danish:
                    case Language.DAN:
                        langFlag.sprite = flagDanish;
                        break;

                    // Turkish:
                    case Language.TUR:
                        langFlag.sprite = flagTurkish;
                        break;

                    // Ukranian:
                    case Language.UKR:
                        langFlag.sprite = flagUkranian;
                        break;

                    // Czech:
                    case Language.CZE:
                        langFlag.sprite = flagCzech;
                        break;

                    // Romanian
                    case Language.ROM:
                        langFlag.sprite = flagRomanian;
                        break;

                    // French:
                    case Language.FRA:
                        langFlag.sprite = flagFrench;
                        break;

                    // German:
                    case Language.GER:
                        langFlag.sprite = flagGerman;
                        break;

                    // Spanish:
                    case Language.ESP:
                        langFlag.sprite = flagSpanish;
                        break;

                    // Russian:
                    case Language.RUS:
                        langFlag.sprite = flagRussian;
                        break;

                    // Polish:
                    case Language.POL:
                        langFlag.sprite = flagPolish;
                        break;

                    // Brazilian:
                    case Language.BRA:
                        langFlag.sprite = flagBrazilian;
                        break;

                    // Dutch:
                    case Language.NED:
                        langFlag.sprite = flagDutch;
                        break;
                }
            }

            // Update all texts
            foreach (LocalizedText text in localizedTexts)
            {
                text.UpdateText();
            }

        }

        /// <summary>
        /// Apply the saved language
        /// </summary>
        private void ApplySavedLanguage()
        {
            // Defaults to the first entry when the saved language is not in the list.
            lang = 0;

            for (int i = 0; i < languages.Length; i++)
            {
                if (languages[i] == Profile.Instance.currentLang)
                {
                    lang = i;
                    return;
                }
            }
        }

        #endregion


        #region Utils methods

        /// <summary>
        /// Recursively find a transform by name
        /// </summary>
        /// <param name="aParent">Parent</param>
        /// <param name="aName">Name</param>
        /// <returns>The found child, or null</returns>
        public static Transform FindDeepChild(Transform aParent, string aName)
        {
            // Checks direct children before going deeper, so a shallow match beats a deeper one
            // with the same name.
            Transform result = aParent.Find(aName);
            if (result != null)
            {
                return result;
            }

            // Depth first through children in order; returns the first match.
            foreach (Transform child in aParent)
            {
                result = FindDeepChild(child, aName);
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }

        #endregion

    } // Class StartGame
} //  Namespace JALVIVIK.DirtyRace
