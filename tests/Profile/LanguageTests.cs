/*
 * Tests drive the title screen's language switch and the I18n lookups it feeds. StartToTitle
 * builds the GameTitle prefab, runs a StartGame object through the "Next" event and keeps the
 * window's language label, flag image and localized title for the assertions. Each test starts in
 * English with no current language on the profile, so StartGame has to pick one itself. Dispose
 * puts I18n back to English because its instance carries over from one test to the next.
 */
using JALVIVIK.DirtyRace;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using PlayerPrefs = PreviewLabs.PlayerPrefs;
using Profile = JALVIVIK.DirtyRace.Profile;

namespace Tests.Profiles
{
	/// <summary>The language switch on the title screen, I18n and LocalizedText.</summary>
	public class LanguageTests : ProfileTest
	{
		/// <summary>
		/// The two flags are separate objects, so Assert.Same can tell which one the flag image is
		/// showing.
		/// </summary>
		static readonly Sprite english = Sprite.Create(null, new Rect(0, 0, 64, 32), Vector2.zero);
		static readonly Sprite russian = Sprite.Create(null, new Rect(0, 0, 64, 32), Vector2.zero);
		Text langText;
		Image langFlag;
		LocalizedText title;

		/// <summary>
		/// NONE clears the profile's language, so the language StartGame chooses comes from its own
		/// list or from the saved store.
		/// </summary>
		public LanguageTests()
		{
			I18n.Instance.SetLang(Language.ENG);
			Profile.Instance.currentLang = Language.NONE;
		}

		public override void Dispose()
		{
			I18n.Instance.SetLang(Language.ENG);
			base.Dispose();
		}

		/// <summary>The start screen's StartGame on its way from the logo to the title window.</summary>
		void StartToTitle()
		{
			// Removing the previous Start object and GameTitle window lets one test reach the
			// title screen twice.
			Object.DestroyImmediate(GameObject.Find("Start"));
			GM.Instance.DestroyUI("GameTitle");
			Ui.Prefab("GameTitle", root =>
			{
				Ui.Child<Text>(root, "LangText");
				Ui.Child<Image>(Ui.Child<RectTransform>(root, "LangButton").gameObject, "LangFlag");
				Ui.Child<LocalizedText>(root, "Title").Key = "common.gameprofile.create";
			});
			GameObject start = new GameObject("Start");
			// StartGame is added to an inactive object, so its language list and flags are set
			// before the object is enabled.
			start.SetActive(false);
			StartGame game = start.AddComponent<StartGame>();
			game.languages = new[] { Language.ENG, Language.RUS };
			(game.flagEnglish, game.flagRussian) = (english, russian);
			start.SetActive(true);
			GM.Instance.Event(GameEventType.UI, "Next");
			// The label is found by name rather than by type, so no other text in the window can
			// be picked up in its place.
			GameObject window = GM.Instance.GetUI("GameTitle");
			(langText, langFlag, title) = (window.transform.Find("LangText").GetComponent<Text>(), window.GetComponentInChildren<Image>(), window.GetComponentInChildren<LocalizedText>());
		}

		[Fact]
		public void NextAndPreviousLanguageLoadThatLanguagesTexts()
		{
			StartToTitle();
			Assert.Equal(("English", "Create"), (langText.text, title.text));

			// A single NextLang step moves from English to Russian, the second entry in the list.
			GM.Instance.Event(GameEventType.UI, "NextLang");
			Assert.Equal(("Русский", "Создать", Language.RUS), (langText.text, title.text, Profile.Instance.currentLang));
			Assert.Same(russian, langFlag.sprite);
			// The lookup here is for a key that is not on screen, so the check covers the whole
			// loaded text table.
			Assert.Equal("Удалить", "common.gameprofile.delete".i18n());

			GM.Instance.Event(GameEventType.UI, "PrevLang");
			Assert.Equal(("English", "Create", "Delete"), (langText.text, title.text, "common.gameprofile.delete".i18n()));
		}

		[Fact]
		public void TheSavedLanguageIsTakenAtTheNextStartAndAnUnknownOneFallsBackToTheFirst()
		{
			// Only the saved store carries Russian into the next run, because the in-memory
			// language is reset to NONE first.
			Profile.Instance.CreateProfile(1);
			Profile.Instance.currentLang = Language.RUS;
			Profile.Instance.Save();
			NextRun();
			Profile.Instance.currentLang = Language.NONE;
			StartToTitle();
			Assert.Equal(("Русский", "Создать"), (langText.text, title.text));

			// An unknown stored name must fall back to the list's first entry, English.
			PlayerPrefs.SetString("language", "Klingon");
			Profile.Instance.currentLang = Language.NONE;
			StartToTitle();
			Assert.Equal(("English", Language.ENG), (langText.text, Profile.Instance.currentLang));
		}

		[Fact]
		public void AMissingKeyReadsAsItselfAndAParameterFillsTheText()
		{
			// A key with no translation comes back as the key text itself.
			Assert.Equal("common.gameprofile.none", "common.gameprofile.none".i18n());
			Assert.Equal("1 gold, 0 silver, 4 bronze", string.Format("common.playerinfo.rewardsvalue".i18n(), 1, 0, 4));
			Assert.Equal("Lap time 1:02.50", "message.laptime".i18n("1:02.50"));
		}

		[Fact]
		public void MoneyAndNumbersAreAustralianInEveryLanguage()
		{
			// Russian is active, yet the expected strings still use a leading "$", comma thousands
			// separators and a point for decimals.
			I18n.Instance.SetLang(Language.RUS);
			// With the second argument false, 1234.56 rounds to "$1,235"; a negative amount puts
			// the minus sign before the "$".
			Assert.Equal(("$1,234.56", "$1,235", "-$50.00"), (I18n.Currency(1234.56f), I18n.Currency(1234.56f, false), I18n.Currency(-50f)));
			Assert.Equal(("2,500.75", "2,501"), (I18n.Number(2500.75f), I18n.Number(2500.75f, false)));
		}

		[Fact]
		public void RussianSwapsTheLatinFontsOnceAndMovesTheTextUpByItsOffset()
		{
			Font kalam = new Font { name = "Kalam-Regular" };
			Resources.AddAsset("Fonts/Kalam-Regular", kalam);
			GameObject go = new GameObject("Label", typeof(RectTransform));
			// The object stays inactive until the label's font and size are set, so the first
			// localization pass sees Pangolin at size 40.
			go.SetActive(false);
			LocalizedText label = go.AddComponent<LocalizedText>();
			(label.font, label.fontSize) = (new Font { name = "Pangolin-Regular" }, 40);
			Profile.Instance.currentLang = Language.RUS;
			go.SetActive(true);
			// The test calls UpdateText again after activation, and Pangolin must still end up
			// replaced by the Kalam font it registered, with y at 2.
			label.UpdateText();

			Assert.Same(kalam, label.font);
			Assert.Equal(2f, label.rectTransform.anchoredPosition.y, 4);
		}
	}
}
