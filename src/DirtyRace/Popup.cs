/*
 * Shows a dialog with two answers and reports the choice as a GM UI event. The event name is the
 * dialog's text key and the data is the chosen answer key, or MenuButton when the menu button is
 * pressed instead. The menu button handler is registered only while the popup is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    public class Popup : MonoBehaviour
    {
        public Text title;
        public Text text;
        public Text answer1;
        public Text answer2;

        string text_id;
        string answer1_id;
        string answer2_id;

        void Start()
        {
            if(title == null)
                Debug.LogError("Script not configured: title");
            if (text == null)
                Debug.LogError("Script not configured: text");
            if (answer1 == null)
                Debug.LogError("Script not configured: answer1");
            if (answer2 == null)
                Debug.LogError("Script not configured: answer2");
        }       

        void OnEnable()
        {
            GM.Instance.RegisterMenuButtonHandler(OnMenuButtonDown);
        }

        void OnDisable()
        {
            GM.Instance.UnregisterMenuButtonHandler(OnMenuButtonDown);
        }

        //------------ PUBLIC METHODS -----------//

        public void Init(string title_id, string _text_id, string _answer1_id, string _answer2_id)
        {
            // The keys are kept unlocalized, so a click sends the keys rather than the displayed
            // text; Init must run before any answer is clicked.
            text_id = _text_id;
            answer1_id = _answer1_id;
            answer2_id = _answer2_id;

            title.text = I18nExtension.i18n(title_id);
            text.text = I18nExtension.i18n(text_id);
            answer1.text = I18nExtension.i18n(answer1_id);
            answer2.text = I18nExtension.i18n(answer2_id);
        }       

		public void InitLocalized(string title_localized, string text_localized, string answer1_localized, string answer2_localized)
		{
			// Here the shown strings double as identifiers, so listeners receive the displayed
			// text as the event name and data.
			text_id = text_localized;
			answer1_id = answer1_localized;
			answer2_id = answer2_localized;
			
			title.text = title_localized;
			text.text = text_localized;
			answer1.text = answer1_localized;
			answer2.text = answer2_localized;
		}

		public void OnAnswer1Click()
        {
            GM.Instance.Event(GameEventType.UI, text_id, answer1_id, 0);
        }

        public void OnAnswer2Click()
        {
            GM.Instance.Event(GameEventType.UI, text_id, answer2_id, 0);
        }

        //------------ PRIVATE METHODS -----------//

        void OnMenuButtonDown()
        {
            GM.Instance.Event(GameEventType.UI, text_id, "MenuButton", 0);
        }
    }
}
