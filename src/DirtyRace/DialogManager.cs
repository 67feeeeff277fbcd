/*
 * Queues dialog UI events and shows them one at a time. ProcessUIEvent adds events to the queue or
 * clears it. While both the dialog box and the speech bubble are hidden, Update hands the next
 * Dialog to the box if it has answers, or to the bubble otherwise.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace JALVIVIK.DirtyRace
{
	public class DialogManager : MonoBehaviour
	{
		public DialogBox dialogBox;
		public SpeechBubble speechBubble;
		private Queue<Dialog> events;

		private Dialog activeDialog;
	

		void Awake()
		{

			events = new Queue<Dialog> ();
		}


		void OnEnable()
		{
			GM.OnUIEvent += this.ProcessUIEvent;
		}

		void OnDisable()
		{
			GM.OnUIEvent -= this.ProcessUIEvent;
		}


		void Update()
		{

			if ((dialogBox != null && dialogBox.gameObject != null && !dialogBox.gameObject.activeSelf) &&
			    (speechBubble != null && speechBubble.gameObject != null && !speechBubble.gameObject.activeSelf))
			{
				activeDialog = null;

				if (events != null && events.Count > 0)
				{
					activeDialog = events.Dequeue ();

					if (activeDialog.hasAnswer)
					{
						dialogBox.Set(activeDialog);
					}
					else
					{
						// The bubble is also told whether more dialogs are waiting.
						speechBubble.Set(activeDialog, events.Count > 0);
					}
				}
			}
		}
		



		public void ProcessUIEvent(string eventName, string data)
		{
			if (events == null)
			{
				return;
			}

			switch (eventName) 
			{
			case "Dialog":
			case "DialogNoTranslate":
			case "Job":
			case "Mission":
				var d = new Dialog (eventName,data);

				// A dialog is dropped if it equals the last queued one, or, when the queue is
				// empty, the one on screen. Update clears activeDialog once both views are hidden,
				// so the same dialog can be shown again after that.
				if(events.Count == 0 && activeDialog != null && d.IsEqual(activeDialog) ||
			   		events.Count > 0 && d.IsEqual(events.ElementAt(events.Count - 1)))
				{
					return;	
				}

				events.Enqueue (d);
				break;

			// The bubble is hidden and the queue emptied, but a dialog box that is showing is left
			// as it is.
			case "DialogClear":

				if (speechBubble != null && speechBubble.gameObject.activeSelf)
				{
					speechBubble.Hide ();
					activeDialog = null;
				}

				events.Clear ();

				break;

			default:
				break;
			}
		}
			

	}
}
