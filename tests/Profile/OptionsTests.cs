/*
 * Tests the Options window, using a copy built the way its prefab would be: every public widget
 * field gets a named child, the sliders get ranges, and each widget event is wired to its handler.
 * Changes go through the widgets, and the results are read from Profile and its
 * VisualQualitySettings, from engine settings and from the factories. Save followed by NextRun and
 * LoadProfile checks what survives a restart. Key rebinding runs through Rewired's keyboard, and
 * Press steps the engine loop one frame while a key is held.
 */
using System.Reflection;
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using Rewired;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Profile = JALVIVIK.DirtyRace.Profile;
using Quality = JALVIVIK.DirtyRace.Profile.VisualQualitySettings;

namespace Tests.Profiles
{
	/// <summary>The Options screen's handlers, Profile's settings and the saved key maps.</summary>
	public class OptionsTests : ProfileTest
	{
		readonly Profile profile = Profile.Instance;
		Joystick joystick;

		public OptionsTests()
		{
			I18n.Instance.SetLang(Language.ENG);
			// Screen and quality start at 1920x1080 and level 5, so the step tests have a known
			// starting point. The assertions take these to be the last entries of their lists.
			Screen.SetResolution(1920, 1080, true);
			QualitySettings.SetQualityLevel(5, true);
			profile.CreateProfile(1);
			profile.Name = "Sam";
		}

		public override void Dispose()
		{
			// The joystick and the static key map setting both outlive the test object, so they
			// are cleared here for later tests.
			if (joystick != null) ReInput.controllers.RemoveJoystick(joystick);
			PlayerController.KeymapSettings = string.Empty;
			base.Dispose();
		}

		/// <summary>
		/// The options window as the engine makes it from its prefab: every widget set, the handlers
		/// wired to the widgets' events, then enabled.
		/// </summary>
		static Options Open()
		{
			GameObject root = new GameObject("Options", typeof(RectTransform));
			root.SetActive(false);
			Options o = root.AddComponent<Options>();
			// Every public GameObject field gets a named child, except bindingTemplate. That one
			// is a prefab the window copies rows from, not a child of the window.
			foreach (FieldInfo f in typeof(Options).GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				// Ui.Child returns the RectTransform the new child already has, and adds the
				// component otherwise.
				if (f.FieldType == typeof(GameObject) && f.Name != "bindingTemplate") f.SetValue(o, Ui.Child<RectTransform>(root, f.Name).gameObject);
				else if (typeof(Component).IsAssignableFrom(f.FieldType)) f.SetValue(o, Ui.Child(root, f.Name, f.FieldType));
			}
			// Each binding row has a Button plus two texts, "Text" and "Text_Key". The rebinding
			// test reads both texts.
			o.bindingTemplate = Ui.Prefab("BindingRow", row =>
			{
				row.AddComponent<Button>();
				Ui.Child<Text>(row, "Text");
				Ui.Child<Text>(row, "Text_Key");
			});
			(o.steeringSensitivity.maxValue, o.selectedSensitivity.minValue, o.selectedSensitivity.maxValue) = (2.8f, 1f, 3f);
			(o.selectedDeadzone.maxValue, o.farClippingPlaneSlider.minValue, o.farClippingPlaneSlider.maxValue) = (0.5f, 500f, 3000f);

			// The values the tests set, such as 2000 for draw distance or 1.4 for sensitivity, fit
			// only inside the ranges set above, since Unity sliders default to 0..1.
			o.volumeSlider.onValueChanged.AddListener(o.OnVolumeValueChanged);
			o.menuMusicSlider.onValueChanged.AddListener(o.OnMenuMusicVolumeValueChanged);
			o.raceMusicSlider.onValueChanged.AddListener(o.OnRaceMusicVolumeValueChanged);
			o.farClippingPlaneSlider.onValueChanged.AddListener(o.OnFarClippingValueChanged);
			// The handlers take no argument, so the slider's value is dropped here.
			o.steeringSensitivity.onValueChanged.AddListener(v => o.OnSteeringSensitivityChanged());
			o.selectedSensitivity.onValueChanged.AddListener(v => o.OnSensitivityChanged());
			o.steeringGamma.onValueChanged.AddListener(v => o.OnGammaValueChanged());
			o.selectedDeadzone.onValueChanged.AddListener(v => o.OnDeadZoneChanged());
			o.autoShifter.onValueChanged.AddListener(o.OnAutoShifterValueChanged);
			o.steeringWheel.onValueChanged.AddListener(o.OnSteeringWheelValueChanged);
			o.hShiftMode.onValueChanged.AddListener(o.OnHShifterModeValueChanged);
			o.vSyncToggle.onValueChanged.AddListener(v => o.OnVsyncValueChanged());
			o.fullscreenToggle.onValueChanged.AddListener(v => o.OnFullcreenValueChanged());
			// The minus and plus buttons pass a step of -1 or +1 to the same handler.
			o.resolutionMinusButton.onClick.AddListener(() => o.OnResolutionValueChanged(-1));
			o.resolutionPlusButton.onClick.AddListener(() => o.OnResolutionValueChanged(1));
			o.qualityMinusButton.onClick.AddListener(() => o.OnQualityValueChanged(-1));
			o.qualityPlusButton.onClick.AddListener(() => o.OnQualityValueChanged(1));
			o.antiAliasMinusButton.onClick.AddListener(() => o.OnAntiAliasValueChanged(-1));
			o.antiAliasPlusButton.onClick.AddListener(() => o.OnAntiAliasValueChanged(1));

			// One engine frame after activation lets the window fill its widgets before a test
			// touches them.
			root.SetActive(true);
			EngineLoop.Step(0.02f);
			return o;
		}

		[Fact]
		public void OptionsChangesAreKeptBySave()
		{
			Options o = Open();
			o.volumeSlider.value = 0.4f;
			o.menuMusicSlider.value = 0.2f;
			o.raceMusicSlider.value = 0.7f;
			// No listener is wired to sfxSlider in Open, so the 0.9 reaching Profile.sfxVolume
			// depends on Options itself.
			o.sfxSlider.value = 0.9f;
			o.resolutionMinusButton.onClick.Invoke();
			o.qualityMinusButton.onClick.Invoke();
			o.antiAliasPlusButton.onClick.Invoke();
			o.vSyncToggle.isOn = true;
			o.fullscreenToggle.isOn = false;
			o.farClippingPlaneSlider.value = 2000f;
			o.steeringSensitivity.value = 1.4f;
			o.hShiftMode.isOn = true;
			// The window is closed before Save, as a player would close it.
			o.gameObject.SetActive(false);
			profile.Save();

			NextRun();
			profile.LoadProfile(1);
			Assert.Equal((0.4f, 0.2f, 0.7f, 0.9f), (Profile.volume, Profile.menuMusicVolume, Profile.raceMusicVolume, Profile.sfxVolume));
			// One step down from 1920x1080 gives 1600x900, and one step down from level 5 gives 4.
			// One anti-alias step up is expected to give 1.
			Assert.Equal((1600, 900, 4, 1), (Quality.currentScreenWidth, Quality.currentScreenHeight, Quality.currentQualityLevel, Quality.currentAntialiasLevel));
			Assert.Equal((1, 0, 2000f), (Quality.vSyncToggle, Quality.fullscreenToggle, Quality.drawDistance));
			Assert.Equal((1.4f, true), (Profile.KeyboardSensitivity, Profile.UseHShift));
		}

		[Fact]
		public void TheShifterTogglesExcludeEachOther()
		{
			Options o = Open();
			// Turning H-shift on must switch the automatic shifter off and disable the auto
			// clutch.
			o.autoShifter.isOn = true;
			o.hShiftMode.isOn = true;
			Assert.Equal((false, false, true, false), (o.autoShifter.isOn, profile.autoShifter, Profile.UseHShift, VFactory.useAutoClutch));

			// Turning the automatic shifter back on must clear H-shift and turn the auto clutch on
			// again.
			o.autoShifter.isOn = true;
			Assert.Equal((false, true, false, true), (o.hShiftMode.isOn, profile.autoShifter, Profile.UseHShift, VFactory.useAutoClutch));
		}

		[Fact]
		public void GraphicsStepsStopAtTheEndsAndQualitySetsHeadlightsAndDrawDistance()
		{
			Options o = Open();
			Assert.Equal(("1920x1080", "Fantastic"), (o.resolutionButtonLabel.text, o.qualityButtonLabel.text));
			// At the last resolution and the top quality level, both plus buttons are disabled
			// while both minus buttons stay usable.
			Assert.Equal((false, true, false, true), (o.resolutionPlusButton.interactable, o.resolutionMinusButton.interactable, o.qualityPlusButton.interactable, o.qualityMinusButton.interactable));

			o.resolutionMinusButton.onClick.Invoke();
			Assert.Equal((1600, 900, true), (Screen.width, Screen.height, o.resolutionPlusButton.interactable));

			// Quality 4 keeps headlight shadows and sets a draw distance of 1460. Quality 3 drops
			// the shadows and sets 1040.
			o.qualityMinusButton.onClick.Invoke();
			Assert.Equal((true, true, 1460f, true), (VFactory.Instance.headLightShadows, VFactory.Instance.headLightOptim, CameraManager.Instance.drawDistance, o.qualityPlusButton.interactable));
			o.qualityMinusButton.onClick.Invoke();
			Assert.Equal((false, true, 1040f, 3), (VFactory.Instance.headLightShadows, VFactory.Instance.headLightOptim, CameraManager.Instance.drawDistance, QualitySettings.GetQualityLevel()));
		}

		[Fact]
		public void AChosenQualityStaysWhenVsyncFullscreenOrTheResolutionChange()
		{
			Options o = Open();
			o.qualityMinusButton.onClick.Invoke();
			// Toggling vsync or fullscreen, or changing the resolution, must leave the chosen
			// level 4 in place rather than reapplying another level.
			o.vSyncToggle.isOn = !o.vSyncToggle.isOn;
			Assert.Equal(4, QualitySettings.GetQualityLevel());
			o.fullscreenToggle.isOn = !o.fullscreenToggle.isOn;
			Assert.Equal(4, QualitySettings.GetQualityLevel());
			o.resolutionMinusButton.onClick.Invoke();
			Assert.Equal((4, QualitySettings.names[4]), (QualitySettings.GetQualityLevel(), o.qualityButtonLabel.text));
		}

		[Fact]
		public void AJoystickHasItsOwnSensitivityAndTheOnlyDeadZone()
		{
			// The joystick is added before Open, so the window picks it as the selected controller
			// and shows the dead zone panel.
			joystick = ReInput.controllers.AddJoystick("Wheel", System.Guid.Empty, 2, 4);
			Options o = Open();
			Assert.Equal(("Wheel", true), (o.selectedController.text, o.deadzone.activeSelf));
			o.selectedDeadzone.value = 0.25f;
			o.steeringSensitivity.value = 0.8f;
			// With the joystick selected, the sensitivity slider writes only the joystick's value,
			// and the keyboard stays at 0.56. A dead zone of 0.25 on a slider whose maximum is 0.5
			// must read "50".
			Assert.Equal((0.25f, "50", 0.8f, 0.56f), (joystick.calibrationMap.Axes[1].deadZone, o.deadzoneLabel.text, Profile.JoystickSensitivity, Profile.KeyboardSensitivity));

			// Switching to the keyboard hides the dead zone panel and loads the keyboard's own
			// sensitivity into the slider.
			o.OnActiveControllerValueChanged(1);
			Assert.Equal(("Keyboard", false, 0.56f), (o.selectedController.text, o.deadzone.activeSelf, o.steeringSensitivity.value));
		}

		[Fact]
		public void ControlsGoBackToDefaultsOnlyWhenThePopupSaysReset()
		{
			// The popup prefab has to be registered before the reset event, because the event
			// shows that popup.
			Ui.Popup();
			Options o = Open();
			o.steeringSensitivity.value = 2f;
			GM.Instance.Event(GameEventType.UI, "controls_reset");
			Popup popup = GM.Instance.GetUI("Popup").GetComponent<Popup>();
			Assert.Equal("Reset the controls to their defaults?", popup.text.text);

			// The first answer leaves the changed sensitivity as it is; only the second answer
			// resets it.
			popup.OnAnswer1Click();
			Assert.Equal(2f, Profile.KeyboardSensitivity);
			popup.OnAnswer2Click();
			Assert.Equal((0.56f, 0.56f), (Profile.KeyboardSensitivity, o.steeringSensitivity.value));
		}

		[Fact]
		public void AReboundKeyIsSavedAsTheKeyMapsAndLoadedBack()
		{
			Player player = ReInput.players.GetPlayer(0);
			player.GetButton("Horn");
			ControllerMap keys = PlayerController.FindKeyboardControllerMap(ReInput.controllers.Keyboard);
			// H is bound to Horn directly in the keyboard map, so the row shows a known key before
			// rebinding.
			keys.CreateElementMap(ReInput.mapping.GetAction("Horn").id, Pole.Positive, KeyboardKeyCode.H, ModifierKeyFlags.None);

			Options o = Open();
			Transform row = o.bindingPanel.Find("Horn");
			Assert.Equal(("Horn", "H"), (row.Find("Text").GetComponent<Text>().text, row.Find("Text_Key").GetComponent<Text>().text));
			// Clicking the row starts listening for a key and changes its key text to the prompt.
			o.OnClickInputAction(row.GetComponent<Button>());
			Assert.Equal("Press a key", row.Find("Text_Key").GetComponent<Text>().text);
			// Holding J for one frame is the key press the listening row takes as its new binding.
			Press(KeyboardKeyCode.J);
			Assert.Equal("J", o.bindingPanel.Find("Horn").Find("Text_Key").GetComponent<Text>().text);
			o.gameObject.SetActive(false);
			profile.Save();

			NextRun();
			// KeymapSettings is cleared after NextRun, so the J binding can come only from the
			// loaded profile.
			PlayerController.KeymapSettings = string.Empty;
			profile.LoadProfile(1);
			Assert.True(Press(KeyboardKeyCode.J) && !Press(KeyboardKeyCode.H));
		}

		/// <summary>Holds the key for a frame; whether the player's horn was on meanwhile.</summary>
		static bool Press(KeyboardKeyCode key)
		{
			// The key stays down through one engine step, so Rewired sees it before the horn
			// button is read.
			ReInput.controllers.Keyboard.SetKey(key, true);
			EngineLoop.Step(0.02f);
			bool horn = ReInput.players.GetPlayer(0).GetButton("Horn");
			ReInput.controllers.Keyboard.SetKey(key, false);
			return horn;
		}
	}
}
