/*
 * Shows one Dialog in a panel with a speaker line, a message and up to actions.Length buttons, and
 * turns clicks and the menu button into UI events through GM. Set clears the menu action, fills
 * the panel according to the dialog type and activates it. The Set* helpers write the button
 * captions plus the parallel actionEvents and actionDialogs slots, which OnAction reads by 1-based
 * button id. Init must run before those slots are used, and Awake, SetMission and SetDialog each
 * make sure it has.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Globalization;

namespace JALVIVIK.DirtyRace
{
    [RequireComponent(typeof(RectTransform))]
    public class DialogBox : MonoBehaviour
    {
        public Text msgText;
        public Text speakerText;
        public Button[] actions;

        private string actionMenu;
        private string speaker;
        private string msgId;
        private string[] actionEvents;
        private string[] actionDialogs;
        private float delay;

        private bool inited;

        /// <summary>
        /// The setter shows the localized name under "drivers.&lt;lowercased speaker&gt;.name" when
        /// that key exists, and the raw speaker string otherwise.
        /// </summary>
        public string Speaker
        {
            get { return speaker; }
            set
            {
                speaker = value;

                string speakerI18nKey = string.Format("drivers.{0}.name",speaker.ToLower());

                if (I18n.Instance.ContainsKey(speakerI18nKey))
                {
                    speakerText.text = speakerI18nKey.i18n();
                }
                else
                {
                    speakerText.text = speaker;
                }
            }
        }

        public string MessageId
        {
            get { return msgId; }
            set { msgId = value; msgText.text = msgId; }
        }

        string Message
        {
            get { return msgText.text; }
            // Setting literal text clears msgId, so MessageId no longer names the text on screen.
            set { msgText.text = value; this.msgId = string.Empty; }
        }

        void Awake()
        {
            if (!inited)
            {
                Init();
            }
        }

        void OnDisable()
        {
            // The handler is unregistered only when a menu action is set; SetMission and SetDialog
            // register the handler at the same point where they set actionMenu.
            if (this.actionMenu != null)
            {
                GM.Instance.UnregisterMenuButtonHandler(OnMenuButtonDown);
            }
        }

        void Init()
        {
            // The arrays are one slot longer than actions because ids are 1-based: button k-1 uses
            // slot k, and OnAction never reads slot 0.
            actionEvents = new string[actions.Length + 1];
            actionDialogs = new string[actions.Length + 1];
            delay = 0;
            inited = true;
        }

        public void SetAction(int id, string textId, string eventName)
        {
            if (id > 0 && id <= actions.Length)
            {
                actions[id - 1].GetComponentInChildren<Text>().text = textId.i18n();
                actionEvents[id] = eventName;
            }

        }

        /// <summary>
        /// Fires the button's event with the id as data. If the button has a follow-up dialog, it
        /// also fires a "Dialog" UI event with data "speaker,dialogId". Both events use the current
        /// delay, and the box hides whatever id was passed.
        /// </summary>
        public void OnAction(int id)
        {
            if (id > 0 && id <= actions.Length)
            {
                if (actionEvents[id] != null && actionEvents[id].Length > 0)
                {
                    GM.Instance.Event(GameEventType.UI, actionEvents[id], id.ToString(), delay);
                }
                if (actionDialogs[id] != null && actionDialogs[id].Length > 0)
                {
                    GM.Instance.Event(GameEventType.UI, "Dialog", this.Speaker + "," + actionDialogs[id], delay);
                }
            }
            this.gameObject.SetActive(false);
        }

        public void Set(Dialog dialog)
        {
            // actionMenu is cleared first so a menu action from the previous dialog does not carry
            // over to a type that sets none.
            this.actionMenu = null;

            switch (dialog.type)
			{
                case Dialog.DialogType.Dialog:
                    SetDialog(dialog.data);
                    break;
                case Dialog.DialogType.Job:
                    SetJob(dialog.data);
                    break;
				case Dialog.DialogType.DialogNoTranslate:
					SetText(dialog.data);
					break;
				case Dialog.DialogType.Mission:
					SetMission(dialog.data);
				break;

            }

            this.gameObject.SetActive(true);
        }

        void SetText(string[] data)
        {
            // Any other field count leaves the previous speaker and message in place, but the
            // buttons are hidden either way.
            if (data.Length == 2)
            {
                this.Speaker = data[0];
				this.Message = data[1];
            }
			for (int i = 0; i < actions.Length; i++)
			{
				actions[i].gameObject.SetActive(false);
			}
        }

        void SetJob(string[] data)
        {
            if (data.Length == 2)
            {
                this.Speaker = data[0];
                this.Message = (data[1] + ".text").i18n();
            }
			for (int i = 0; i < actions.Length; i++)
			{
				actions[i].gameObject.SetActive(false);
			}
        }

        void SetMission(string[] data)
        {
            if (!inited)
            {
                Init();
            }

			if (data.Length >= 2)
			{
                this.Speaker = data[0];
                this.Message = data[1];
            }

			for (int i = 0; i < actions.Length; i++)
			{
				actions[i].gameObject.SetActive(false);
			}

			// After speaker and message, the fields come in caption/event pairs, and an odd
			// trailing field is ignored: 7 fields give (7-2)/2 = 2 pairs. Pairs fill the buttons
			// downward, so pair 0 goes to button 1 (slot 2) and pair 1 goes to button 0 (slot 1).
			int actionCount = (data.Length - 2) / 2;
			int actionIndex = actionCount -1;

			for(int i=0; i< actionCount; i++)
			{
				int startIndex = 2 + i * 2;
                if (data.Length > startIndex)
                {
                    actions[actionIndex].GetComponentInChildren<Text>().text = data[startIndex].i18n();
					actionEvents[actionIndex+1] = data[startIndex + 1];
					actionDialogs[actionIndex+1] = string.Empty;
					actions[actionIndex].gameObject.SetActive(true);
					actionIndex--;
					
                }
			}

			// The menu button triggers the event of the last pair, which is the one on button 0.
			// With no pairs, the menu button just closes the box.
			if (actionCount > 0)
			{
				actionMenu = data[2 + (actionCount- 1) * 2 +1];
			}else{
				actionMenu = "close_dialog";
			}
			
			GM.Instance.RegisterMenuButtonHandler(OnMenuButtonDown);
        }

        void SetDialog(string[] data)
        {

            // The fields are the speaker, the dialog id under "dialog.", and an optional argument
            // passed to the message lookup.
            if (data.Length > 1)
            {
                if (!inited)
                {
                    Init();
                }

                var i18nKey = "dialog." + data[1];

                this.Speaker = data[0];

                if (data.Length > 2)
                {
                    this.Message = (i18nKey + ".text").i18n(data[2]);
                }
                else
                {
                    this.Message = (i18nKey + ".text").i18n();
                }

                delay = 0;

                string delayKey = i18nKey + ".delay";

                if (I18n.Instance.ContainsKey(delayKey))
                {
                    try
                    {
                        // A missing or unparsable "<id>.delay" leaves the delay at 0.
                        // InvariantCulture lets "0.5" parse under any locale.
                        delay = float.Parse((delayKey).i18n(), CultureInfo.InvariantCulture);
                    }
                    catch { }
                }

                for (int i = 0; i < actions.Length; i++)
                {
                    actions[i].gameObject.SetActive(false);
                }

                // Caption keys are checked from the highest number down, and each found caption
                // goes to the next free button j. With 3 buttons and captions 1 and 2, caption 2
                // lands on button 0 and caption 1 on button 1. After the increment, j is that
                // button's 1-based id, so its event and follow-up dialog go into the slot OnAction
                // reads for it.
                int j = 0;
                for (int i = actions.Length - 1; i >= 0; i--)
                {
                    string key = i18nKey + ".action_text" + (i + 1);

                    if (I18n.Instance.ContainsKey(key))
                    {
                        actions[j].GetComponentInChildren<Text>().text = key.i18n();
                        actions[j].gameObject.SetActive(true);
                        j++;
                    }

                    key = i18nKey + ".action_event" + (i + 1);

                    if (I18n.Instance.ContainsKey(key))
                    {
                        actionEvents[j] = (key).i18n();
                    }
                    else
                    {
                        actionEvents[j] = string.Empty;
                    }

                    key = i18nKey + ".action_dialog" + (i + 1);

                    if (I18n.Instance.ContainsKey(key))
                    {
                        actionDialogs[j] = (key).i18n();
                    }
                    else
                    {
                        actionDialogs[j] = string.Empty;
                    }
                }

                string action_menu = i18nKey + ".action_menu";

                if (I18n.Instance.ContainsKey(action_menu))
                {
                    actionMenu = action_menu.i18n();
                    GM.Instance.RegisterMenuButtonHandler(OnMenuButtonDown);
                }
            }
        }


        private void OnMenuButtonDown()
        {
            // A "close_dialog" action only hides the box. Any other value is fired as a UI event
            // with data "menuButton" before the box hides.
            if (actionMenu == "close_dialog")
            {
                this.gameObject.SetActive(false);
            }
            else if (actions != null)
            {
                GM.Instance.Event(GameEventType.UI, actionMenu, "menuButton", delay);
                this.gameObject.SetActive(false);
            }
        }
    }
}
