/*
 * Shows queued text messages one at a time in a child Text over a child Image. Messages arrive as
 * the data of a Message UI event or through AddMessage. Update times them against
 * Environment.TickCount in milliseconds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
	internal class Message
	{
		public string text;
		public int minTime;
		public int maxTime;
		
		public Message(string text, float minTime, float maxTime)
		{
			this.text = text;
			// Seconds become milliseconds to match TickCount; 3f becomes 3000.
			this.minTime = (int)(minTime*1000);
			this.maxTime = (int)(maxTime*1000);
		}
	}
	
	public class MessageBox : MonoBehaviour
	{
		public float minTime = 3f;
		public float maxTime = 6f;

		private Queue<Message> messages = new Queue<Message>();
		Message activeMessage;

		Image background;
		Text message;

		private int lastChange = 0;

		private void Awake() 
		{
			message = GetComponentInChildren<Text>();
			message.text = string.Empty;
			background = GetComponentInChildren<Image>();
			Hide();
		}

		private void OnEnable ()
		{
			GM.OnUIEvent += ProcessUIEvent;
		}

		private void OnDisable ()
		{
			GM.OnUIEvent -= ProcessUIEvent;
		}
		
		private void ProcessUIEvent(string eventName, string data)
		{
			if (eventName == "Message")
			{
				AddMessage(data);
			}
		}

		/// <summary>
		/// A message with others waiting is replaced after minTime; the last one stays until
		/// maxTime, then the box hides. With the defaults, a lone message shows for 6 s and one
		/// followed by others for 3 s.
		/// </summary>
		private void Update() 
		{
			if (activeMessage == null && messages.Count > 0)
			{
				ShowNextMessage();
			}
			else
			if (activeMessage != null && messages.Count > 0)
			{
				if ((lastChange + activeMessage.minTime) < System.Environment.TickCount)
				{
					ShowNextMessage();
				}
			}
			else
			if (activeMessage != null && messages.Count == 0 && (lastChange + activeMessage.maxTime) < System.Environment.TickCount)
			{
				activeMessage = null;
				Hide();
			}
		}

		public void AddMessage(string text)
		{
			// The times are copied from the fields when the message is queued, so later changes
			// don't affect waiting messages.
			messages.Enqueue(new Message(text, minTime, maxTime));
		}
		
		private void ShowNextMessage()
		{
			lastChange = System.Environment.TickCount;

			activeMessage = messages.Dequeue();
			message.text = activeMessage.text;
			background.gameObject.SetActive(true);
			message.gameObject.SetActive(true);
		}

		private void Hide()
		{
			background.gameObject.SetActive(false);
			message.gameObject.SetActive(false);
		}
	}
}
