using System.Collections.Generic;
using JALVIVIK.DirtyRace;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.Profiles
{
	/// <summary>Job 6: GM's dialogs, messages, popups and unlock notices and the UI that shows them.</summary>
	public class DialogTests : EngineTest
	{
		readonly List<string> uiEvents = new List<string>();
		DialogBox box;
		SpeechBubble bubble;

		public DialogTests()
		{
			I18n.Instance.SetLang(Language.ENG);
			GM.OnUIEvent += Record;
		}

		public override void Dispose()
		{
			GM.OnUIEvent -= Record;
			I18n.Instance.SetLang(Language.ENG);
			base.Dispose();
		}

		void Record(string name, string data)
		{
			uiEvents.Add(name + " " + data);
		}

		/// <summary>The dialog UI of the game's HUD: the manager with its answer box and speech bubble, both hidden.</summary>
		void BuildDialogs()
		{
			GameObject root = new GameObject("Dialogs", typeof(RectTransform));
			root.SetActive(false);
			DialogManager manager = root.AddComponent<DialogManager>();
			box = manager.dialogBox = Ui.Child<DialogBox>(root, "DialogBox");
			box.msgText = Ui.Child<Text>(box.gameObject, "Message");
			box.speakerText = Ui.Child<Text>(box.gameObject, "Speaker");
			box.actions = new[] { Ui.Child<Button>(box.gameObject, "Action1"), Ui.Child<Button>(box.gameObject, "Action2") };
			foreach (Button b in box.actions) b.gameObject.AddComponent<Text>();
			bubble = manager.speechBubble = Ui.Child<Image>(root, "SpeechBubble").gameObject.AddComponent<SpeechBubble>();
			bubble.speakerText = Ui.Child<Text>(bubble.gameObject, "Speaker");
			bubble.messageText = Ui.Child<Text>(bubble.gameObject, "Message");
			bubble.messageText.rectTransform.sizeDelta = new Vector2(400f, 60f);
			box.gameObject.SetActive(false);
			bubble.gameObject.SetActive(false);
			root.SetActive(true);
		}

		[Fact]
		public void ADialogWithAParameterAndAnswersShowsInTheBoxAndAnAnswerRaisesItsEvent()
		{
			BuildDialogs();
			GM.Instance.DialogWithParam<float>("Charlie", "buy_parkhouse", 1500f);
			EngineLoop.Step(0.02f);

			Assert.True(box.gameObject.activeSelf);
			Assert.Equal(("Charlie", "This parking house costs $1500. Do you want to buy it?"), (box.speakerText.text, box.msgText.text));
			Assert.Equal(("No", "Yes"), (box.actions[0].GetComponentInChildren<Text>().text, box.actions[1].GetComponentInChildren<Text>().text));
			box.OnAction(1);
			Assert.Contains("answer_reject_to_buy_parkhouse 1", uiEvents);
			Assert.False(box.gameObject.activeSelf);
		}
	
		/// <summary>The bubble's texts as they come up while the engine runs that long.</summary>
		List<string> Shown(float seconds)
		{
			List<string> shown = new List<string>();
			bool was = bubble.gameObject.activeSelf;
			for (float t = 0f; t < seconds; t += 0.1f)
			{
				EngineLoop.Step(0.1f);
				if (bubble.gameObject.activeSelf && !was) shown.Add(bubble.messageText.text);
				was = bubble.gameObject.activeSelf;
			}
			return shown;
		}

		[Fact]
		public void DialogsComeOneAtATimeWithoutRepeatsUntilCleared()
		{
			const string controls = "The controls have changed in this version. Please check them in the options.";
			BuildDialogs();
			GM.Instance.Dialog("Charlie", "check_control_settings");
			Assert.Equal(new[] { controls }, Shown(0.1f));
			GM.Instance.Dialog("Charlie", "check_control_settings");
			GM.Instance.Dialog("Sam", "Right, I will look.", false);
			GM.Instance.Dialog("Sam", "Right, I will look.", false);
			Assert.Equal(new[] { "Right, I will look." }, Shown(12f));

			GM.Instance.Dialog("Charlie", "check_control_settings");
			GM.Instance.Dialog("Sam", "Right, I will look.", false);
			Shown(0.1f);
			GM.Instance.DialogClear();
			Assert.False(bubble.gameObject.activeSelf);
			Assert.Empty(Shown(12f));
		}

		[Fact]
		public void AMessageShowsTranslatedInTheMessageBox()
		{
			GameObject root = new GameObject("MessageBoxGarage", typeof(RectTransform));
			root.SetActive(false);
			root.AddComponent<MessageBox>();
			Text text = Ui.Child<Text>(root, "Text");
			Ui.Child<Image>(root, "Background");
			root.SetActive(true);
			I18n.Instance.SetLang(Language.RUS);
			GM.Instance.MessageWithParam("message.laptime", "1:02.50");
			EngineLoop.Step(0.02f);
			Assert.Equal(("Время круга 1:02.50", true), (text.text, text.gameObject.activeSelf));
		}

		[Fact]
		public void APopupsAnswerIsRaisedUnderItsTextUntilItIsHidden()
		{
			Ui.Popup();
			GM.Instance.ShowPopupLocalized("Car", "Sell the car?", "No", "Yes");
			Popup popup = GM.Instance.GetUI("Popup").GetComponent<Popup>();
			Assert.Equal(("Car", "Yes"), (popup.title.text, popup.answer2.text));
			popup.OnAnswer2Click();
			Assert.Equal(new[] { "Sell the car? Yes" }, uiEvents);

			GM.Instance.HidePopup();
			EngineLoop.Step(0.02f);
			Assert.Null(GM.Instance.GetUI("Popup"));
			Assert.True(popup == null);
		}

		[Fact]
		public void UnlockNoticesFromAPromotionShowOneAfterTheOther()
		{
			Sprite skill = Sprite.Create(null, new Rect(0, 0, 32, 32), Vector2.zero);
			Ui.Prefab("UnlockMessage", root =>
			{
				UnlockMessage u = root.AddComponent<UnlockMessage>();
				foreach (System.Reflection.FieldInfo f in typeof(UnlockMessage).GetFields())
				{
					if (f.FieldType == typeof(Sprite)) f.SetValue(u, Sprite.Create(null, new Rect(0, 0, 32, 32), Vector2.zero));
				}
				(u.icon, u.text, u.anim, u.skillIcon) = (Ui.Child<Image>(root, "Icon"), Ui.Child<LocalizedText>(root, "Text"), root.AddComponent<Animator>(), skill);
			});
			JALVIVIK.DirtyRace.Profile.Instance.CreateProfile(1);
			(JALVIVIK.DirtyRace.Profile.Instance.mechanicpoints, JALVIVIK.DirtyRace.Profile.Instance.racepoints) = (150, 150);
			GM.Instance.UpdatePlayerProgress();
			EngineLoop.Step(0.02f);
			UnlockMessage notice = GM.Instance.GetUI("UnlockMessage").GetComponent<UnlockMessage>();
			Assert.Equal(("Amateur", true), (notice.text.text, notice.anim.GetBool("Open")));
			Assert.Same(skill, notice.icon.sprite);

			EngineLoop.Run(4f);
			Assert.Equal("Amateur", notice.text.text);
			EngineLoop.Run(0.6f);
			Assert.Equal("Pro", notice.text.text);
			EngineLoop.Run(4.6f);
			Assert.False(notice.anim.GetBool("Open"));
		}
	}
}
