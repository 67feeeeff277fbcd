/*
 * Tests the login screen's three save slots. Each test builds the PlayerInfo, Popup and
 * GameProfile prefabs, shows the GameProfile window, then drives it with SelectProfile and Profile
 * UI events. SaveSlot writes a finished profile into a slot beforehand, and the assertions read
 * the PreviewLabs store keys, the slot labels and the player card.
 */
using JALVIVIK.DirtyRace;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using PlayerPrefs = PreviewLabs.PlayerPrefs;

namespace Tests.Profiles
{
	/// <summary>The login screen's three save slots (GameProfile, CardPlayer).</summary>
	public class SaveSlotTests : EngineTest
	{
		GameProfile screen;
		CardPlayer card;

		/// <summary>The "GameProfile" window as StartGame shows it, with the PlayerInfo card and the popup.</summary>
		void OpenScreen()
		{
			// English is set first, because the expected labels such as "Create", "Load" and
			// "EMPTY" are English texts.
			I18n.Instance.SetLang(Language.ENG);
			Ui.EventSystem();
			Ui.Prefab("PlayerInfo", root =>
			{
				Image panel = Ui.Child<Image>(root, "Panel");
				CardPlayer c = Ui.Child<CardPlayer>(panel.gameObject, "CardPlayer");
				c.NameInput = Ui.Child<InputField>(c.gameObject, "NameInput");
				c.NameValue = Ui.Child<Text>(c.gameObject, "NameValue");
				c.GenderValue = Ui.Child<Text>(c.gameObject, "GenderValue");
			});
			Ui.Popup();
			Ui.Prefab("GameProfile", root =>
			{
				GameProfile g = root.AddComponent<GameProfile>();
				g.profile1 = Ui.Child<Text>(root, "Profile1");
				g.profile2 = Ui.Child<Text>(root, "Profile2");
				g.profile3 = Ui.Child<Text>(root, "Profile3");
				g.answerA = Ui.Child<Button>(root, "AnswerA");
				g.textA = Ui.Child<Text>(g.answerA.gameObject, "Text");
				g.answerB = Ui.Child<Button>(root, "AnswerB");
				g.textB = Ui.Child<Text>(g.answerB.gameObject, "Text");
			});
			// One frame after ShowWindow lets the screen bring up the PlayerInfo card before the
			// test looks it up.
			screen = GM.Instance.ShowWindow("GameProfile").GetComponent<GameProfile>();
			EngineLoop.Step(0.02f);
			card = GM.Instance.GetUI("PlayerInfo").GetComponentInChildren<CardPlayer>();
		}

		/// <summary>
		/// Data names the button pressed: "AnswerA" for delete, "AnswerB" for create or load.
		/// </summary>
		static void Answer(string data)
		{
			GM.Instance.Event(GameEventType.UI, "Profile", data);
		}

		/// <summary>
		/// The slot is filled and saved the way a played profile would be. lastMode records the
		/// mode that slot was left in.
		/// </summary>
		static void SaveSlot(int index, string name, float balance, string lastMode = "")
		{
			JALVIVIK.DirtyRace.Profile profile = JALVIVIK.DirtyRace.Profile.Instance;
			profile.CreateProfile(index);
			profile.Name = name;
			JALVIVIK.DirtyRace.Profile.balance = balance;
			JALVIVIK.DirtyRace.Profile.lastMode = lastMode;
			profile.Save();
		}

		[Fact]
		public void NewGameOnAnEmptySlotSavesTheNamedProfile()
		{
			OpenScreen();
			// Slot 2 is empty, so its main button reads "Create".
			GM.Instance.Event(GameEventType.UI, "SelectProfile", "2");
			Assert.Equal("Create", screen.textB.text);
			card.NameInput.text = "Sam";
			// One NextAvatar step from the starting avatar makes the gender Female.
			card.NextAvatar();
			Assert.Equal("Female", card.GenderValue.text);
			Answer("AnswerB");

			Assert.Equal("Sam", PlayerPrefs.GetString("p2.name", null));
			// A new profile is expected to start with a balance of 5000, and the chosen slot is
			// stored as selectedIndex.
			Assert.Equal(5000f, PlayerPrefs.GetFloat("p2.balance", 0f));
			Assert.Equal((int)Gender.Female, PlayerPrefs.GetInt("p2.gender", -1));
			Assert.Equal(2, PlayerPrefs.GetInt("selectedIndex", 0));
		}

		[Fact]
		public void AUsedSlotShowsItsNameAndLoadsIntoTheLevelItWasLeftIn()
		{
			// Slot 3 is saved with the HOME mode, so loading it should travel to that mode.
			SaveSlot(3, "Ann", 777f, "HOME");
			OpenScreen();
			Assert.Equal(new[] { "EMPTY", "EMPTY", "Ann" }, new[] { screen.profile1.text, screen.profile2.text, screen.profile3.text });

			GM.Instance.Event(GameEventType.UI, "SelectProfile", "3");
			Assert.Equal("Load", screen.textB.text);
			Assert.Equal("Ann", card.NameValue.text);
			// The engine step lets the scene change to Redland complete before the assertions.
			Answer("AnswerB");
			EngineLoop.Step(0.02f);

			Assert.Equal(777f, JALVIVIK.DirtyRace.Profile.balance);
			Assert.Equal(GameController.Mode.HOME, GM.Instance.travelToGameMode);
			Assert.Equal("Redland", SceneManager.GetActiveScene().name);
		}

		[Fact]
		public void DeleteAsksFirstAndRemovesTheSlotOnlyOnYes()
		{
			SaveSlot(1, "Ann", 777f);
			OpenScreen();
			GM.Instance.Event(GameEventType.UI, "SelectProfile", "2");
			// Delete on an empty slot opens no popup.
			Answer("AnswerA");
			Assert.Null(GM.Instance.GetUI("Popup"));

			GM.Instance.Event(GameEventType.UI, "SelectProfile", "1");
			Answer("AnswerA");
			Popup popup = GM.Instance.GetUI("Popup").GetComponent<Popup>();
			Assert.Equal("Do you really want to delete this profile?", popup.text.text);
			// The first answer leaves the profile in place; only the second answer deletes it.
			popup.OnAnswer1Click();
			Assert.Equal("Ann", PlayerPrefs.GetString("p1.name", null));

			// After the delete, the slot reads "EMPTY" and its button reads "Create" again.
			popup.OnAnswer2Click();
			Assert.Equal("", PlayerPrefs.GetString("p1.name", null));
			Assert.Equal("EMPTY", screen.profile1.text);
			Assert.Equal("Create", screen.textB.text);
		}

		[Fact]
		public void NameCheckDropsQuotesAndTabs()
		{
			OpenScreen();
			GM.Instance.Event(GameEventType.UI, "SelectProfile", "1");
			// Setting the text must remove both quotes and the trailing tab, leaving "Sam".
			card.NameInput.text = "\"Sa\"m\t";
			Assert.Equal("Sam", card.NameInput.text);
		}
	}
}
