/*
 * Shows one dialog line in a bubble that fades in, steps through pieces of the text sized to fit
 * the message box, and fades out. Set initializes on first use, resolves the speaker and text
 * through I18n, reads the optional follow-up event, dialog and delay keys, and restarts the timer.
 * Update runs every timing step from lastChange, advancing pieces by their cumulative end times
 * and calling Hide when the lifetime has passed. Hide then raises any follow-up events. OnClick
 * ends the current piece early and reschedules the rest.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;
using System.Globalization;
namespace JALVIVIK.DirtyRace
{

    public class SpeechBubble : MonoBehaviour
    {

        public Text speakerText;
        public Text messageText;

        /// <summary>
        /// Base seconds a piece stays up in quick mode and in normal mode; CalcMessageTime adds a
        /// bonus for length.
        /// </summary>
        public float timeInSecMin = 2.5f;
        public float timeInSecMax = 4.5f;
        public float fadeTime = 0.3f;

        private Image background;
        /// <summary>
        /// Time.time at the last Set; every timing check measures from here.
        /// </summary>
        private float lastChange;
        /// <summary>
        /// Total lifetime: the end time of the last piece plus two fade times.
        /// </summary>
        private float timeInSec;
        private Color bgColor;
        private Color speakerColor;
        private Color messageColor;
        private Color clearColor;
        private string eventId;
        private string dialogId;
        private float delay;
        private string speaker;
        private bool inited;

        /// <summary>
        /// Each piece's timeInSec is a cumulative end time counted from lastChange, not a duration.
        /// </summary>
        private List<Message> splits = new List<Message>();
        private int activeSplit;
        private struct Message
        {
            public string text;
            public float timeInSec;
            public bool quickMode;
        }

        /// <summary>
        /// Looks up drivers.&lt;lowercased speaker&gt;.name and falls back to the raw speaker
        /// string when no translation exists.
        /// </summary>
        public string Speaker
        {
            get { return speaker; }
            set
            {
                speaker = value;
                string key = string.Format("drivers.{0}.name", speaker.ToLower());
                if (I18n.Instance.ContainsKey(key))
                {
					speakerText.text = key.i18n ();
                }
                else
                    speakerText.text = speaker;
            }
        }
        /// <summary>
        /// The authored colours are stored before everything is set transparent, so Update can fade
        /// back to them. The object is deactivated here and Set reactivates it.
        /// </summary>
        private void Init()
        {
            background = GetComponent<Image>();

            //clickable only on image
            background.alphaHitTestMinimumThreshold = 0.050f;

            inited = true;
            gameObject.SetActive(false);
            dialogId = string.Empty;
            eventId = string.Empty;
            delay = 0;
            activeSplit = 0;

            bgColor = background.color;
            speakerColor = speakerText.color;
            messageColor = messageText.color;
            clearColor = new Color(1, 1, 1, 0);
            background.color = clearColor;
            speakerText.color = clearColor;
            messageText.color = clearColor;
        }
        void Update()
        {
            if (!inited)
                return;
            float interval = Time.time - lastChange;
            // Fade-in phase: with fadeTime 0.3 and interval 0.15, fading is 0.5.
            if (interval < this.fadeTime)
            {
                float fading = interval / this.fadeTime;
                background.color = Color.Lerp(clearColor, bgColor, fading);
                speakerText.color = Color.Lerp(clearColor, speakerColor, fading);
                messageText.color = Color.Lerp(clearColor, messageColor, fading);
            }
            else if (interval > timeInSec - fadeTime || activeSplit >= splits.Count)
            {
                // Fade-out: with timeInSec 5 and interval 4.85, fading is 0.5. When this branch
                // runs early because every piece is shown, fading is above 1, and Color.Lerp
                // clamps it, so colours stay full.
                float fading = (timeInSec - interval) / this.fadeTime;
                background.color = Color.Lerp(clearColor, bgColor, fading);
                speakerText.color = Color.Lerp(clearColor, speakerColor, fading);
                messageText.color = Color.Lerp(clearColor, messageColor, fading);
            }
            else
            {
                background.color = bgColor;
                speakerText.color = speakerColor;
                messageText.color = messageColor;

                if (activeSplit < splits.Count)
                {
                    // Moves to the next piece once its cumulative end has passed; at most one step
                    // per frame.
                    if (interval > splits[activeSplit].timeInSec)
                    {
                        activeSplit++;
                        if (activeSplit < splits.Count)
                        {
                            messageText.text = splits[activeSplit].text;
                        }
                    }
                }
            }

            if (lastChange + timeInSec < Time.time)
            {
                Hide();
            }

        }

        /// <summary>
        /// data[0] is the speaker. For untranslated and mission dialogs, data[1] is the message
        /// itself; otherwise it forms the text key and data[2], when present, is passed to the
        /// translation. With fewer than two entries the previous text and events stay, but the
        /// timer still restarts.
        /// </summary>
        public void Set(Dialog dialog, bool quickMode)
        {
            if (!inited)
            {
                Init();
            }
            if (dialog.data.Length >= 2)
            {
                this.Speaker = dialog.data[0];
                if (dialog.type == Dialog.DialogType.DialogNoTranslate)
                {
                    SplitMessage(dialog.data[1], quickMode);
                }  
                else if (dialog.type == Dialog.DialogType.Mission)
                {
                    SplitMessage(dialog.data[1], quickMode);
                }
                else
                {
                    string key = string.Format("{0}.{1}.text", dialog.typeKey, dialog.data[1]);
                    if (dialog.data.Length == 2)
                    {
                        if (!string.IsNullOrEmpty(key))
                        {
							
                            SplitMessage(key.i18n(), quickMode);
                        }
                    }
                    else
                    {
						SplitMessage(key.i18n(dialog.data[2]), quickMode);
                    }
                }
                // Follow-up keys are looked up for every dialog type, including those whose text
                // is not translated.
                var keyAction = string.Format("{0}.{1}.action_event1", dialog.typeKey, dialog.data[1]);
                if (I18n.Instance.ContainsKey(keyAction))
                {
					eventId = keyAction.i18n ();
                }
                else
                    eventId = string.Empty;
                keyAction = string.Format("{0}.{1}.action_dialog1", dialog.typeKey, dialog.data[1]);
                if (I18n.Instance.ContainsKey(keyAction))
                {
					dialogId = keyAction.i18n ();
                }
                else
                    dialogId = string.Empty;

                // Delay is reset on each Set and parsed with the invariant culture, so "1.5" is
                // read the same everywhere; a value that fails to parse leaves 0.
                delay = 0;
                keyAction = string.Format("{0}.{1}.delay", dialog.typeKey, dialog.data[1]);
                if (I18n.Instance.ContainsKey(keyAction))
                {
                    try
                    {
						delay = float.Parse (keyAction.i18n (), CultureInfo.InvariantCulture);
                    }
                    catch
                    {
                    }
                }
            }

            this.lastChange = Time.time;

            gameObject.SetActive(true);
        }
        public void Hide()
        {
            gameObject.SetActive(false);
            // The event gets the speaker as data, and the Dialog event gets "speaker,dialogId";
            // both use the parsed delay.
            if (eventId.Length > 0)
            {
                GM.Instance.Event(GameEventType.UI, eventId, this.Speaker, delay);
            }
            if (dialogId.Length > 0)
            {
                GM.Instance.Event(GameEventType.UI, "Dialog", this.Speaker + "," + dialogId, delay);
            }
        }

        /// <summary>
        /// Rövidebb üzenetdarabkákra szedi az üzenetet, hogy az animáció alatt is jól értelmezhető maradjon az üzenet
        /// </summary>
        /// <param name="text"></param>
        private void SplitMessage(string text, bool quickMode)
        {
            // Tries piece lengths of text.Length/split + 5 for split = 1, 2, 3 and so on, and
            // measures each piece by putting it in messageText and comparing preferredHeight with
            // the rect height, until all pieces fit. For 100 characters the first try allows 105
            // and the second 55. Empty text yields no pieces and leaves timeInSec unchanged.
            splits.Clear();
            activeSplit = 0;

            bool correct = false;
            int split = 1;
            while (!correct)
            {
                splits.Clear();
                string[] texts = Split(text, text.Length / split + 5);
                correct = true;
                foreach (string t in texts)
                {
                    messageText.text = t;

                    if (messageText.preferredHeight > messageText.rectTransform.rect.size.y)
                    {
                        correct = false;
                        break;
                    }
                }
                if (correct)
                {
                    float lastAmount = 0;
                    foreach (string t in texts)
                    {
                        Message message = new Message();
                        message.quickMode = quickMode;
                        message.text = t;
                        // End times add up: two quick pieces of at most 30 characters with
                        // timeInSecMin 2.5 end at 2.5 and 5.0.
                        message.timeInSec = lastAmount + CalcMessageTime(message.text, message.quickMode);
                        lastAmount = message.timeInSec;

                        splits.Add(message);
                    }
                }
                split++;
            }

            if (splits.Count > 0)
            {
                messageText.text = splits[0].text;
                // Continuing the example with fadeTime 0.3, the lifetime is 5.0 + 0.6 = 5.6
                // seconds.
                timeInSec = splits[splits.Count - 1].timeInSec + (fadeTime * 2);
            }

        }
        private float CalcMessageTime(string text, bool quickMode)
        {
            float sec = quickMode ? timeInSecMin : timeInSecMax;

            int charPerSec = 30; //charackter per sec
            if (text.Length > charPerSec)
            {
                // Integer division: 75 characters add 75/30 = 2 seconds, while 30 characters or
                // fewer add nothing.
                sec += text.Length / charPerSec;
            }
            return sec;
        }

        /// <summary>
        /// Szöveg feldarabolása. Ha elérné a maxLent hossz valahol vágja le, de inkább próbálja az utolsó whitespace helyén
        /// </summary>
        private string[] Split(string text, int maxLength)
        {
            List<string> strs = new List<string>();
            int i = 0;
            while (text.Length > i)
            {
                // Cuts at the last space or tab inside the window, or hard-cuts at maxLength when
                // there is none. The final piece takes the remainder. For "aaa bbb ccc" with
                // maxLength 5 the pieces are "aaa", "bbb" and "ccc", since Trim removes the
                // whitespace carried into each later piece.
                int split = (i + maxLength) < text.Length ? text.Substring(i, maxLength).LastIndexOfAny(" \t".ToCharArray()) : text.Length - i;
                split = (split <= 0) ? maxLength : split;
                strs.Add(text.Substring(i, split).Trim());
                i += split;

            }

            return strs.ToArray();
        }

        public void OnClick()
        {
            float interval = Time.time - lastChange;
            //printálás csak addig lehetséges, amíg van még ki nem írt darabka szöveg, és ha még van legalább fadeTime az animációból
            if (activeSplit < splits.Count && interval + fadeTime < timeInSec)
            {
                //aktív split lezárása
                Message act = splits[activeSplit];
                act.timeInSec = interval;
                if (activeSplit == splits.Count - 1)
                {
                    act.timeInSec += fadeTime;
                }
                splits[activeSplit] = act;
                float lastAmount = act.timeInSec;

                timeInSec = timeInSecMin;
                for (int i = activeSplit + 1; i < splits.Count; i++)
                {

                    //üzenetdarabok átbeállítása 
                    act = splits[i];
                    // Later pieces are rescheduled one after another from the new end time.
                    act.timeInSec = lastAmount + CalcMessageTime(act.text, act.quickMode);
                    lastAmount = act.timeInSec;
                    splits[i] = act;
                }

                // The lifetime becomes the new end of the last piece without the 2*fadeTime margin
                // SplitMessage adds. For a last piece ended at 4.0 this gives 4.3, so the fade-out
                // starts at once.
                timeInSec = lastAmount;


            }

        }
    }

}
