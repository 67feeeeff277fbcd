using System.Linq;
using JALVIVIK.DirtyRace;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The dialog UI of the game's HUD, built as the engine builds it from the HUD prefab: the
	/// DialogManager with its answer box (four answer buttons with their labels, the n-th calling
	/// DialogBox.OnAction(n) when clicked) and its speech bubble, both hidden.
	/// </summary>
	public sealed class DialogUi
	{
		public readonly DialogBox box;
		public readonly SpeechBubble bubble;
		GameObject charlie;

		public DialogUi()
		{
			GameObject root = new GameObject("Dialogs", typeof(RectTransform));
			root.SetActive(false);
			DialogManager manager = root.AddComponent<DialogManager>();
			box = manager.dialogBox = Child<DialogBox>(root, "DialogBox");
			box.msgText = Child<Text>(box.gameObject, "Message");
			box.speakerText = Child<Text>(box.gameObject, "Speaker");
			box.actions = new Button[4];
			for (int i = 0; i < box.actions.Length; i++)
			{
				int id = i + 1;
				box.actions[i] = Child<Button>(box.gameObject, "Action" + id);
				box.actions[i].gameObject.AddComponent<Text>();
				box.actions[i].onClick.AddListener(() => box.OnAction(id));
			}
			bubble = manager.speechBubble = Child<Image>(root, "SpeechBubble").gameObject.AddComponent<SpeechBubble>();
			bubble.speakerText = Child<Text>(bubble.gameObject, "Speaker");
			bubble.messageText = Child<Text>(bubble.gameObject, "Message");
			bubble.messageText.rectTransform.sizeDelta = new Vector2(400f, 60f);
			box.gameObject.SetActive(false);
			bubble.gameObject.SetActive(false);
			root.SetActive(true);
		}

		static T Child<T>(GameObject parent, string name) where T : Component
		{
			GameObject go = new GameObject(name, typeof(RectTransform));
			go.transform.SetParent(parent.transform, false);
			return go.GetComponent<T>() ?? go.AddComponent<T>();
		}

		/// <summary>The answer box as it shows the next dialog with answers: "speaker: text", then the
		/// labels of its buttons. The engine runs meanwhile (at most 30 s) for the speech bubbles shown
		/// before it to pass.</summary>
		public string[] Shown()
		{
			for (int i = 0; i < 600 && !box.gameObject.activeSelf; i++)
			{
				EngineLoop.Step(i == 0 ? 0f : 0.05f);
			}
			Assert.True(box.gameObject.activeSelf, "no dialog with answers shows");
			return new[] { box.speakerText.text + ": " + box.msgText.text }
				.Concat(box.actions.Where(b => b.gameObject.activeSelf).Select(b => b.GetComponentInChildren<Text>().text)).ToArray();
		}

		/// <summary>The player clicks the answer button of that label in the shown dialog.</summary>
		public void Press(string answer)
		{
			Shown();
			Button button = box.actions.FirstOrDefault(b => b.gameObject.activeSelf && b.GetComponentInChildren<Text>().text == answer);
			Assert.True(button != null, "no answer \"" + answer + "\" in: " + box.msgText.text);
			button.OnPointerClick(new PointerEventData(EventSystem.current));
			// A frame, in which the manager takes the box's dialog as done and shows the next.
			EngineLoop.Step(0f);
		}

		/// <summary>The player lets the messages pass: the engine runs until no speech bubble has shown
		/// for a second, or a dialog with answers shows (at most 60 s).</summary>
		public void Pass()
		{
			for (int i = 0, idle = 0; i < 1200 && idle < 20 && !box.gameObject.activeSelf; i++)
			{
				EngineLoop.Step(0.05f);
				idle = bubble.gameObject.activeSelf ? 0 : idle + 1;
			}
		}

		/// <summary>The player clicks Charlie in the garage: the engine's mouse press and release on
		/// his collider, which the scene gives an ActivateAvatar (and the scene an event system).</summary>
		public void ClickCharlie()
		{
			if (charlie == null)
			{
				new GameObject("EventSystem").AddComponent<EventSystem>();
				charlie = new GameObject("Charlie", typeof(CapsuleCollider));
				charlie.AddComponent<ActivateAvatar>();
			}
			charlie.SendMessage("OnMouseDown");
			charlie.SendMessage("OnMouseUp");
		}
	}
}
