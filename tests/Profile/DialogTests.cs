/*
 * Checks how GM's dialogs, translated messages, popups and unlock notices reach the UI built in
 * each test. It reads the UI events GM raises through the list Record fills and drives time with
 * EngineLoop. The language is set to English on construction and again on Dispose, because one
 * test switches it to Russian. Shown samples the speech bubble in 0.1 s steps and keeps each text
 * that newly appears, so repeats and ordering can be counted.
 */
using System.Collections.Generic;
using JALVIVIK.DirtyRace;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.Profiles
{
	/// <summary>GM's dialogs, messages, popups and unlock notices and the UI that shows them.</summary>
	public class DialogTests : EngineTest
	{
		readonly List<string> uiEvents = new List<string>();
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
			bubble = new DialogUi().bubble;
		}

		[Fact]
		public void ADialogWithAParameterAndAnswersShowsInTheBoxAndAnAnswerRaisesItsEvent()
		{
			DialogUi dialogs = new DialogUi();
			GM.Instance.DialogWithParam<float>("Charlie", "buy_parkhouse", 1500f);

			Assert.Equal(new[] { "Charlie: This parking house costs $1500. Do you want to buy it?", "No", "Yes" }, dialogs.Shown());
			dialogs.Press("No");
			Assert.Contains("answer_reject_to_buy_parkhouse 1", uiEvents);
			Assert.False(dialogs.box.gameObject.activeSelf);
		}
	
		/// <summary>The bubble's texts as they come up while the engine runs that long.</summary>
		List<string> Shown(float seconds)
		{
			List<string> shown = new List<string>();
			// Only a switch from hidden to shown counts, so a bubble that stays up over several
			// steps is listed once.
			bool was = bubble.gameObject.activeSelf;
			// With 0.1 s this runs a single step; 12 s gives about 120 steps.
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
			// Passing false shows Sam's text as written; the repeated Charlie dialog and the
			// second identical Sam line add nothing, so only one new text comes up in 12 s.
			GM.Instance.Dialog("Sam", "Right, I will look.", false);
			GM.Instance.Dialog("Sam", "Right, I will look.", false);
			Assert.Equal(new[] { "Right, I will look." }, Shown(12f));

			GM.Instance.Dialog("Charlie", "check_control_settings");
			GM.Instance.Dialog("Sam", "Right, I will look.", false);
			Shown(0.1f);
			// Clearing hides the bubble and drops the queued Sam line, so nothing comes up
			// afterwards.
			GM.Instance.DialogClear();
			Assert.False(bubble.gameObject.activeSelf);
			Assert.Empty(Shown(12f));
		}

		/// <summary>A long message that has a short word, then text with no space, is shown in pieces
		/// instead of freezing the game.</summary>
		[Fact]
		public void AShortWordBeforeALongUnbrokenTextIsSplitWithoutHanging()
		{
			BuildDialogs();
			GM.Instance.Dialog("Sam", "OK " + new string('x', 300), false);
			// Run off the test thread and waited on for 5 s, so a hang in splitting fails the test
			// instead of stopping the run.
			var shown = System.Threading.Tasks.Task.Run(() => Shown(0.1f));
			Assert.True(shown.Wait(5000), "splitting the text hangs");
			Assert.Equal(new[] { "OK" }, shown.Result);
		}

		[Fact]
		public void AMessageShowsTranslatedInTheMessageBox()
		{
			GameObject root = new GameObject("MessageBoxGarage", typeof(RectTransform));
			// Kept inactive until its children exist, since Unity runs the MessageBox's Awake only
			// when the object becomes active.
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
			// Unity's overloaded == treats a destroyed object as null, which Assert.Null, checking
			// the plain reference, would not.
			Assert.True(popup == null);
		}

		[Fact]
		public void UnlockNoticesFromAPromotionShowOneAfterTheOther()
		{
			Sprite skill = Sprite.Create(null, new Rect(0, 0, 32, 32), Vector2.zero);
			Ui.Prefab("UnlockMessage", root =>
			{
				UnlockMessage u = root.AddComponent<UnlockMessage>();
				// Every Sprite field gets a sprite so none is left empty; skillIcon is then set to
				// the one sprite checked on the icon.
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
			// The first notice stays about 4 s; by 4.6 s the second has replaced it, and 4.6 s
			// later it has closed.
			EngineLoop.Run(0.6f);
			Assert.Equal("Pro", notice.text.text);
			EngineLoop.Run(4.6f);
			Assert.False(notice.anim.GetBool("Open"));
		}
	}
}
