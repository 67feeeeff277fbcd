/*
 * Drives the options menu: it mirrors audio, graphics, driving and controller settings into UI
 * widgets and writes changes back to Profile, AudioManager, CameraManager, QualitySettings and the
 * loaded player. OnEnable loads everything through LoadPlayerPrefs. That method fills the
 * resolution list and applies quality and anti-aliasing, then selects the active controller, which
 * refreshes the controller sliders and rebuilds the key-binding rows. Rebinding takes two steps: a
 * row click sets polling and pollingRow, then Update waits for input from the current controller,
 * validates it and rebuilds the rows. OnDisable reports controller settings to Analytics, copies
 * graphics choices into the profile and hands control back to the player.
 */
using JALVIVIK.Vehicle;
using Rewired;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;

namespace JALVIVIK.DirtyRace
{
	public class Options : MonoBehaviour
	{
		#region public
		/// <summary>
		/// Switched off and on again after a controls reset so the components under it rerun
		/// OnDisable and OnEnable.
		/// </summary>
		public GameObject controls;
		public Slider volumeSlider;
        public Slider menuMusicSlider;
        public Slider raceMusicSlider;
        public Slider sfxSlider;
        public Slider farClippingPlaneSlider;
		public ScrollRect scrollRect;
		public Toggle autoShifter;
        public Toggle steeringWheel;
		public Toggle hShiftMode;
		public Text selectedController;
		public GameObject bindingTemplate;
		public RectTransform bindingPanel;
		public Slider steeringSensitivity;
		public Slider selectedSensitivity;
		public Slider steeringGamma;
		public Slider selectedDeadzone;
		public LocalizedText sensitivityLabel;
		public LocalizedText deadzoneLabel;
		public LocalizedText gammaLabel;
		public LocalizedText inputSensitivityLabel;
		public Text resolutionButtonLabel;
		public Text qualityButtonLabel;	
		public Text antiAliasButtonLabel;
		public Button antiAliasMinusButton;
		public Button antiAliasPlusButton;
		public Button qualityMinusButton;
		public Button qualityPlusButton;
		public Button resolutionMinusButton;
		public Button resolutionPlusButton;
		public Toggle vSyncToggle;
		public Toggle fullscreenToggle;
		/// <summary>
		/// Scrolling content whose height shrinks by joyOffset when a keyboard is the active
		/// controller.
		/// </summary>
		public RectTransform content;
		public GameObject inputSensitivity;
		public GameObject deadzone;
		public RectTransform resetToDefaults;
		/// <summary>
		/// Vertical space taken by the joystick-only sensitivity and deadzone rows; with a keyboard
		/// the content shrinks by this much and the binding panel and reset button move up by it.
		/// </summary>
		public float joyOffset;
		#endregion
		#region private
		/// <summary>
		/// Layout values captured in Awake, so each controller switch sets absolute positions from
		/// them instead of adding joyOffset again on every switch.
		/// </summary>
		private float originalHeight;
		private float originalBindingPos;
		private float originalResetPos;
		/// <summary>
		/// Index into resolutions; -1 means the current screen size has not been found in the list
		/// yet.
		/// </summary>
		private int currentResolutionNumber = -1;
		private int currentAntialiasLevel;
		private int currentQualityLevel;
		/// <summary>
		/// Highest quality index (names length minus one), not the number of levels.
		/// </summary>
		private int qualityLevels;
		private List<Resolution> resolutions;
		private Resolution currentResolution;
		/// <summary>
		/// Offset of the next binding row from the template's position, reset to zero before each
		/// rebuild.
		/// </summary>
		private Vector2 nextBindingPosition;
		/// <summary>
		/// True from a click on a binding row until input arrives from the current controller;
		/// pollingRow is the row being rebound, and its name is the action.
		/// </summary>
		private bool polling;
		private GameObject pollingRow;
		/// <summary>
		/// Rows in the first binding column: half the action count, rounded up.
		/// </summary>
		private int numBindingRows;
		#endregion

		#region MonoBehaviour

		void Awake()
		{
			// Missing references are only logged and execution carries on.
			if(autoShifter == null)
				Debug.LogError("Script not configured: autoShifter");
            if (scrollRect == null)
				Debug.LogError("Script not configured: scrollRect");
            if (steeringWheel == null)
				Debug.LogError("Script not configured: steeringWheel");
            if (hShiftMode == null)
				Debug.LogError("Script not configured: hShiftMode");
			if (selectedController == null)
				Debug.LogError("Script not configured: selectedController");
			if (bindingTemplate == null)
				Debug.LogError("Script not configured: bindingTemplate");
			if (bindingPanel == null)
				Debug.LogError("Script not configured: bindingPanel");
			if (steeringSensitivity == null)
				Debug.LogError("Script not configured: steeringSensitivity");
			if (steeringGamma == null)
				Debug.LogError("Script not configured: steeringGamma");
			if (selectedSensitivity == null)
				Debug.LogError("Script not configured: selectedSensitivity");
			if (selectedDeadzone == null)
				Debug.LogError("Script not configured: selectedDeadzone");
			if (volumeSlider == null)
				Debug.LogError("Script not configured: volumeSlider");
			if (menuMusicSlider == null)
				Debug.LogError("Script not configured: menuMusicSlider ");
            if (raceMusicSlider == null)
                Debug.LogError("Script not configured: raceMusicSlider ");
            if (sfxSlider == null)
                Debug.LogError("Script not configured: sfxSlider ");
			if (farClippingPlaneSlider == null)
				Debug.LogError("Script not configured: farClippingPlaneSlider");
			if (resolutionButtonLabel == null)
				Debug.LogError("Script not configured: resolutionButtonLabel");
			if (qualityButtonLabel == null)
				Debug.LogError("Script not configured: qualityButtonLabel");
			if (antiAliasButtonLabel == null)
				Debug.LogError("Script not configured: antiAliasButtonLabel");
			if (antiAliasMinusButton == null)
				Debug.LogError("Script not configured: antiAliasMinusButton");
			if (antiAliasPlusButton == null)
				Debug.LogError("Script not configured: antiAliasPlusButton");
			if (qualityMinusButton == null)
				Debug.LogError("Script not configured: qualityMinusButton");
			if (qualityPlusButton == null)
				Debug.LogError("Script not configured: qualityPlusButton");
			if (resolutionMinusButton == null)
				Debug.LogError("Script not configured: resolutionMinusButton");
			if (resolutionPlusButton == null)
				Debug.LogError("Script not configured: resolutionPlusButton");
			if (vSyncToggle == null)
				Debug.LogError("Script not configured: vSyncToggle");
			if (fullscreenToggle == null)
				Debug.LogError("Script not configured: fullscreenToggle");
			if (controls == null)
				Debug.LogError("Script not configured: controls");
			if (content == null)
				Debug.LogError("Script not configured: content");
			if (inputSensitivity == null)
				Debug.LogError("Script not configured: inputSensitivity");
			if (deadzone == null)
				Debug.LogError("Script not configured: deadzone");
			if (resetToDefaults == null)
				Debug.LogError("Script not configured: resetToDefaults");
			if (sensitivityLabel == null)
				Debug.LogError("Script not configured: sensitivityLabel");
			if (deadzoneLabel == null)
				Debug.LogError("Script not configured: deadzoneLabel");
			if (gammaLabel == null)
				Debug.LogError("Script not configured: gammaLabel");
			if (inputSensitivityLabel == null)
				Debug.LogError("Script not configured: inputSensitivityLabel");
			// These captures must happen here, because OnEnable runs next and calls
			// LoadPlayerPrefs, whose controller refresh reads them.
			originalHeight = content.sizeDelta.y;
			originalBindingPos = bindingPanel.anchoredPosition.y;
			originalResetPos = resetToDefaults.anchoredPosition.y;
		}

		void Start()
		{
			// The shifter and steering toggles can only be edited when a player exists; without
			// one they keep their scene values and are locked.
			if (GM.Instance.Player != null)
			{
				autoShifter.isOn = GM.Instance.Player.AutoShifter;
				autoShifter.interactable = true;
				steeringWheel.isOn = Profile.DirectSteering;
				steeringWheel.interactable = true;
				hShiftMode.isOn = Profile.UseHShift;
				hShiftMode.interactable = true;
			} 
			else 
			{
				autoShifter.interactable = false;
				steeringWheel.interactable = false;
				hShiftMode.interactable = false;
			}
			// Start runs after the first OnEnable, so these slider values are set after
			// LoadPlayerPrefs has run.
			volumeSlider.value = AudioManager.Instance.Volume;
			menuMusicSlider.value = AudioManager.Instance.MenuMusicVolume;
			raceMusicSlider.value = AudioManager.Instance.RaceMusicVolume;
			sfxSlider.value = AudioManager.Instance.SFXVolume;
			farClippingPlaneSlider.value = CameraManager.Instance.drawDistance;
			nextBindingPosition = Vector2.zero;
			numBindingRows = 0;
		}

		void OnEnable()
		{
			// Paired with the decrement in OnDisable so the count balances across opening and
			// closing.
			GM.Instance.MenuRefCount++;
			LoadPlayerPrefs();
			
			// The player's car is deactivated while the menu is open and reactivated in OnDisable.
			if (GM.Instance.gameController != null && GM.Instance.gameController.player != null)
            {
                GM.Instance.gameController.player.IsActive = false;
            }
			
			if (scrollRect != null)
			{
			    // Layout is forced before scrolling so the normalized position 1 (the top) applies
			    // to the current content size.
			    Canvas.ForceUpdateCanvases();
			    scrollRect.verticalNormalizedPosition = 1.0f;
			}

			// Subscribed only while enabled; OnDisable removes the handler so a closed menu
			// ignores reset popups.
			GM.OnUIEvent += ProcessUIEvent;
		}

		void OnDisable()
		{
			// Each time the menu closes, the controller tuning and connected controllers are
			// reported under this event name.
			string eventName = "Controls";
			Dictionary<string, object> eventData = new Dictionary<string, object> 
			{ 
				{"steering_sensitivity", Profile.SteeringSensitivity}, 
				{"gamma", Profile.SteeringGamma},
				{"input_sensitivity", Profile.JoystickAxisSensitivity},
				{"dead_zone", Profile.JoystickDeadzone},
				{"joystick_count", PlayerController.GetControllersCount()},
				{"joysticks", PlayerController.GetControllersName()}
			};
			Analytics.CustomEvent(eventName, eventData);

			SavePlayerprefs();
			GM.Instance.Event(GameEventType.UI, "options_closed", string.Empty, 0.0f);
			GM.OnUIEvent -= ProcessUIEvent;
			if (GM.Instance.gameController != null && GM.Instance.gameController.player != null)
			{
				GM.Instance.gameController.player.IsActive = true;
			}

			GM.Instance.MenuRefCount--;
			
			if (sfxSlider != null)
			{
			    // The SFX volume is applied only here, on close, from the slider's last value.
			    AudioManager.Instance.SFXVolume = sfxSlider.value;
			}
			GM.Instance.ResetFPS();
		}

		void Update()
		{
			if (polling)
			{
				// Polls every frame while waiting; input from any controller other than the
				// current one is ignored and polling continues.
				ControllerPollingInfo info = PlayerController.RequestPollingInfo();
				if (info.success && PlayerController.currentController.id == info.controllerId)
				{
					if (!UpdatePollingObject(info))
					{
						PlayerController.DeleteAemForAction(pollingRow.name);
					}
					// Whether the input was accepted or not, polling ends and the rows are rebuilt
					// so the key labels show the stored bindings.
					polling = false;
					pollingRow = null;
					OnBindingChanged();
				}
			}
		}
		#endregion
		/// <summary>
		/// Handles GM UI events: controls_reset opens a confirmation popup, and the reset answer
		/// from that popup resets the controls.
		/// </summary>
		private void ProcessUIEvent(string eventName, string data)
		{
			if (eventName == "controls_reset")
			{
				GM.Instance.ShowPopup("options.reset_to_defaults.title", "options.reset_to_defaults.text", "options.reset_to_defaults.cancel", "options.reset_to_defaults.reset");
			}
			
			// Popup reports a click with its text key as the event name and the answer key as
			// data, so this matches the reset answer of the popup opened above; the cancel answer
			// does nothing here.
			if (eventName == "options.reset_to_defaults.text" && data == "options.reset_to_defaults.reset")
			{
                Profile.Instance.ResetControlsToDefault();
				// Reloads every widget from the reset profile before the controls object is
				// cycled.
				LoadPlayerPrefs();
				controls.SetActive(false);
				controls.SetActive(true);
			}
		}

		#region UI Event Handlers

		/// <summary>
		/// Creates one row for action under bindingPanel and lays rows out in two columns: the
		/// first column takes numBindingRows rows, then the next row starts at the top of a second
		/// column, offset by the row width plus 10.
		/// </summary>
		private void AddBindingRow(string action)
        {
            GameObject newBinding = GameObject.Instantiate(bindingTemplate) as GameObject;
            if (newBinding != null)
            {
                // false keeps the template's local layout instead of preserving its world position
                // under the new parent.
                newBinding.transform.SetParent(bindingPanel, false);
                // The row's name is the action key; OnClickInputAction and Update read it back as
                // the action to rebind.
                newBinding.name = action;
                RectTransform rt = newBinding.GetComponent<RectTransform>();

                if (rt == null)
                {
                    return;
                }

                rt.anchoredPosition = bindingTemplate.GetComponent<RectTransform>().anchoredPosition + nextBindingPosition;

                // Example with rows 30 high, 5 actions and numBindingRows 3: y goes -32, -64, -96;
                // at -96 the check below is met, so rows 4 and 5 go at x = width + 10 with y 0 and
                // -32.
                nextBindingPosition.y -= rt.sizeDelta.y + 2;
                // Only the first column wraps; the second keeps growing downward.
                if (nextBindingPosition.x == 0)
                {
                    if (nextBindingPosition.y <= (rt.sizeDelta.y + 2) * -numBindingRows)
                    {
                        nextBindingPosition = new Vector2(rt.sizeDelta.x + 10, 0);
                    }
                }

                Text[] rowTexts = newBinding.GetComponentsInChildren<Text>();

                foreach (Text T in rowTexts)
                {
                    // Child texts are told apart by name: Text gets the localized action label,
                    // Text_Key gets the current binding or the unassigned label.
                    if (T.name == "Text")
                    {
                        T.text = I18nExtension.i18n(string.Format("options.actions.{0}", newBinding.name));
                    }
                    else if (T.name == "Text_Key")
                    {
                        string bind = PlayerController.BindingForAction(action);
                        if (string.IsNullOrEmpty(bind))
                        {
                            T.text = I18nExtension.i18n("options.unassigned");
                        }
                        else
                        {
                            T.text = bind;
                        }
                    }
                }
				newBinding.SetActive(true);
            }
        }

        /// <summary>
        /// Slider callbacks push values straight to AudioManager; the SFX slider has no live
        /// handler here and is applied in OnDisable.
        /// </summary>
        public void OnVolumeValueChanged(float value)
        {
            AudioManager.Instance.Volume = value;
        }
        
        public void OnMenuMusicVolumeValueChanged(float value)
        {
            AudioManager.Instance.MenuMusicVolume = value;
        }

        public void OnRaceMusicVolumeValueChanged(float value)
        {
            AudioManager.Instance.RaceMusicVolume = value;
        }

        /// <summary>
        /// Rebuilds every binding row from scratch for the active controller.
        /// </summary>
        private void OnBindingChanged()
        {
            // Destroy is deferred to the end of the frame, so the old rows are still children
            // while the new ones are added.
            for (int i = bindingPanel.childCount - 1; i >= 0; i--)
            {
                Destroy(bindingPanel.GetChild(i).gameObject);
            }
            nextBindingPosition = Vector2.zero;
            PlayerController.InitActiveController();
            // Half the actions, rounded up: 7 actions give 4 rows in the first column and 3 in the
            // second.
            numBindingRows = (PlayerController.KeymapActions.Length + 1) / 2;

            foreach (string action in PlayerController.KeymapActions)
            {
                AddBindingRow(action);
            }
        }

		/// <summary>
		/// A click while polling cancels the pending rebind instead of starting another:
		/// DeleteAemForAction is called for the polled action and the rows are rebuilt. Otherwise
		/// the clicked row's Text_Key shows the polling prompt and Update starts waiting for input.
		/// </summary>
		public void OnClickInputAction(Button button)
		{
			if (polling)
			{
				// stop polling
				if (pollingRow != null)
				{
					PlayerController.DeleteAemForAction(pollingRow.name);
					pollingRow = null;
				}
				polling = false;
				OnBindingChanged();
			}
			else if (button != null)
			{
				Text[] rowText = button.gameObject.GetComponentsInChildren<Text>();
				foreach (Text rt in rowText)
				{
					switch (rt.name)
					{
						case "Text_Key":
							{
								// The button's GameObject name is used as the action, so the
								// button must sit on the row object named in AddBindingRow.
								string actionName = button.gameObject.name;
								rt.text = PlayerController.PollingLabelForAction(actionName);
								polling = true;
								pollingRow = button.gameObject;
							}
							break;
					}
				}
			}
		}

		/// <summary>
		/// Returns whether ValidatePoll accepts the polled input for pollingRow's action, and false
		/// when no row is being polled.
		/// </summary>
		private bool UpdatePollingObject(ControllerPollingInfo info)
		{
			if (pollingRow == null)
			{
				return false;
			}
			string action = pollingRow.name;
			return PlayerController.ValidatePoll(action, info);
		}
		/// <summary>
		/// Auto shifter and H-shift exclude each other: turning one on switches the other toggle
		/// off.
		/// </summary>
		public void OnAutoShifterValueChanged(bool value)
		{
			// Does nothing without a loaded player.
			if (GM.Instance.Player != null)
			{
				GM.Instance.Player.AutoShifter = value;
				if (value)
				{
					hShiftMode.isOn = false;
				}
			}
		}

		public void OnSteeringWheelValueChanged(bool value)
        {
            // Unlike the H-shift handler, this writes to Profile only when a player exists.
            if (GM.Instance.Player != null)
            {
                Profile.DirectSteering = value;
            }
        }

        public void OnHShifterModeValueChanged(bool value)
		{
			Profile.UseHShift = value;
            if (value)
            {
                autoShifter.isOn = false;
            }
		}

        #region Controller settings
		/// <summary>
		/// direction is passed to SetActiveController, and LoadPlayerPrefs passes 0.
		/// </summary>
		public void OnActiveControllerValueChanged(int direction)
		{
			// Switching is refused while a rebind is pending, since Update only accepts input from
			// the current controller.
			if (polling)
			{
				return;
			}
			PlayerController.SetActiveController(direction);
			if (PlayerController.currentController != null)
			{
				selectedController.text = PlayerController.currentController.name;
			}
			else
			{
				selectedController.text = I18nExtension.i18n("options.controls.nocontroller");
			}

			if (PlayerController.currentController != null)
			{
				// Other controller types leave the layout and row visibility as they were.
				switch (PlayerController.currentController.type) 
				{
	            case ControllerType.Joystick:
	                content.sizeDelta = new Vector2(content.sizeDelta.x, originalHeight);
	                bindingPanel.anchoredPosition = new Vector2(bindingPanel.anchoredPosition.x, originalBindingPos);
	                resetToDefaults.anchoredPosition = new Vector2(resetToDefaults.anchoredPosition.x, originalResetPos);
	                inputSensitivity.SetActive(true);
	                deadzone.SetActive(true);
	                break;
	            case ControllerType.Keyboard:
	                content.sizeDelta = new Vector2(content.sizeDelta.x, originalHeight - joyOffset);
	                bindingPanel.anchoredPosition = new Vector2(bindingPanel.anchoredPosition.x, originalBindingPos + joyOffset);
	                resetToDefaults.anchoredPosition = new Vector2(resetToDefaults.anchoredPosition.x, originalResetPos + joyOffset);
	                inputSensitivity.SetActive(false);
	                deadzone.SetActive(false);
	                break;
				}
			}

            // With init true each handler loads the new controller's profile values into the
            // sliders instead of saving them, then the binding rows are rebuilt.
            OnSteeringSensitivityChanged(true);
			OnSensitivityChanged(true);
			OnGammaValueChanged(true);
			OnDeadZoneChanged(true);
			OnBindingChanged();
		}

		/// <summary>
		/// init copies the Profile value for the current controller type into the slider; otherwise
		/// the slider value is saved to that Profile field.
		/// </summary>
		public void OnSteeringSensitivityChanged(bool init = false)
		{
			if (PlayerController.currentController != null)
			{
				switch(PlayerController.currentController.type)
				{
					case ControllerType.Keyboard:
					if (init)
					{
						steeringSensitivity.value = Profile.KeyboardSensitivity;
					}
					else
					{
						Profile.KeyboardSensitivity = steeringSensitivity.value;
					}
					// Shown as a percentage of 2.8: 1.4 reads 50 and 2.8 reads 100.
					sensitivityLabel.text = string.Format("{0:F0}", Profile.KeyboardSensitivity * 100 / 2.8f);
					break;
					case ControllerType.Joystick:
					if (init)
					{
						steeringSensitivity.value = Profile.JoystickSensitivity;
					}
					else
					{
						Profile.JoystickSensitivity = steeringSensitivity.value;
					}
					sensitivityLabel.text = string.Format("{0:F0}", Profile.JoystickSensitivity * 100 / 2.8f);
					break;
				}
			}
		}

		/// <summary>
		/// Axis sensitivity is stored only for joysticks; with a keyboard the slider is left as it
		/// is, but it stays interactable and the label still shows the joystick value.
		/// </summary>
		public void OnSensitivityChanged(bool init = false)
		{
			if (PlayerController.currentController != null)
			{
				switch(PlayerController.currentController.type)
				{
					case ControllerType.Keyboard:
					break;
					case ControllerType.Joystick:
					if (init)
					{
						selectedSensitivity.value = Profile.JoystickAxisSensitivity;
					}
					else
					{
						Profile.JoystickAxisSensitivity = selectedSensitivity.value;
					}
					break;
				}

				selectedSensitivity.interactable = true;
				// Label is value * 50 - 50: 1 reads 0 and 2 reads 50.
				inputSensitivityLabel.text = string.Format("{0:F0}", Profile.JoystickAxisSensitivity * 50 - 50);
			}
			else
			{
				selectedSensitivity.interactable = false;
			}
		}

		public void OnGammaValueChanged(bool init = false)
		{
            if (PlayerController.currentController != null)
            {
                switch (PlayerController.currentController.type)
                {
                    case ControllerType.Keyboard:
                        if (init)
                        {
                            steeringGamma.value = Profile.KeyboardGamma;
                        }
                        else
                        {
							Profile.KeyboardGamma = steeringGamma.value;
                        }
                        // Shown as a percentage: gamma 1.5 reads 150.
                        gammaLabel.text = string.Format("{0:F0}", Profile.KeyboardGamma * 100);
                        break;
                    case ControllerType.Joystick:
                        if (init)
                        {
                            steeringGamma.value = Profile.JoystickGamma;
                        }
                        else
                        {
							Profile.JoystickGamma = steeringGamma.value;
                        }
                        gammaLabel.text = string.Format("{0:F0}", Profile.JoystickGamma * 100);
                        break;
                }

                steeringGamma.interactable = true;
            }
            else
            {
                steeringGamma.interactable = false;
            }
		}

		/// <summary>
		/// Only joysticks store a deadzone; with a keyboard nothing is saved, but the slider stays
		/// enabled.
		/// </summary>
		public void OnDeadZoneChanged(bool init = false)
		{
			if (PlayerController.currentController != null)
			{
				switch(PlayerController.currentController.type)
				{
				case ControllerType.Keyboard:
					break;
				case ControllerType.Joystick:
					if (init)
					{
						selectedDeadzone.value = Profile.JoystickDeadzone;
					}
					else
					{
						Profile.JoystickDeadzone = selectedDeadzone.value;
					}
					break;
				}
				
				// Label is the joystick deadzone times 200 for any controller type: 0.25 reads 50.
				deadzoneLabel.text = string.Format("{0:F0}", Profile.JoystickDeadzone * 200);
				selectedDeadzone.interactable = true;
			}
			else
			{
				selectedDeadzone.interactable = false;
			}
		}
		#endregion
		#region Graphics settings
		/// <summary>
		/// Finds the list index of currentResolution, moves it by step and applies the result; step
		/// 0 just re-applies and refreshes the label and buttons. If no entry in the searched range
		/// matches, the previous index is kept.
		/// </summary>
		public void OnResolutionValueChanged(int step = 0)
		{
			for (int i = 0; i < resolutions.Count - 1; i++)
			{
				if (resolutions[i].Equals(currentResolution))
				{
					currentResolutionNumber = i;
				}
			}
			// No bounds check here: the plus and minus buttons are disabled at the ends of the
			// list, which keeps index plus step inside it.
			currentResolutionNumber += step;
			currentResolution = resolutions[currentResolutionNumber];

			resolutionButtonLabel.text = string.Format("{0}x{1}", currentResolution.width, currentResolution.height);
			Profile.VisualQualitySettings.currentScreenWidth = currentResolution.width;
			Profile.VisualQualitySettings.currentScreenHeight = currentResolution.height;
			Profile.VisualQualitySettings.Apply();

			resolutionPlusButton.interactable = currentResolutionNumber < resolutions.Count - 1;
			resolutionMinusButton.interactable = currentResolutionNumber > 0;
		}

		/// <summary>
		/// step 0 only refreshes the label, vsync toggle and buttons from currentQualityLevel. A
		/// non-zero step also applies the level, takes anti-aliasing from it, updates car
		/// headlights and resets the draw distance.
		/// </summary>
		public void OnQualityValueChanged(int step = 0)
		{
			currentQualityLevel += step;
			if (step != 0)
			{
				// true applies expensive changes such as anti-aliasing immediately.
				QualitySettings.SetQualityLevel(currentQualityLevel, true);
				Profile.VisualQualitySettings.currentQualityLevel = currentQualityLevel;
			}
			qualityButtonLabel.text = QualitySettings.names[currentQualityLevel];
			vSyncToggle.isOn = QualitySettings.vSyncCount > 0;
			if (step != 0)
			{
				// The new quality level's own anti-aliasing setting becomes the on/off choice.
				currentAntialiasLevel = QualitySettings.antiAliasing > 0 ? 1 : 0;
				OnAntiAliasValueChanged();
			}

			// qualityLevels is the highest index, so plus is disabled at the top level.
			qualityPlusButton.interactable = currentQualityLevel < qualityLevels;
			qualityMinusButton.interactable = currentQualityLevel > 0;

			if (step != 0)
			{
				// Captures the flag before it is reassigned, so cars are only told to update when
				// it flips.
				bool newHeadlightState = VFactory.Instance.headLightShadows;
				// Shadows are on for the top two levels: with 6 levels (qualityLevels 5) they are
				// on at 4 and 5.
				VFactory.Instance.headLightShadows = (currentQualityLevel >= (qualityLevels - 1)) ? true : false;
				if (newHeadlightState != VFactory.Instance.headLightShadows)
				{
					foreach (KeyValuePair<string, CarLogic> carLogic in GM.Instance.loadedCars)
					{
						carLogic.Value.ChangeHeadlightShadow();
					}
				}

				newHeadlightState = VFactory.Instance.headLightOptim;
				// On for every level except the highest.
				VFactory.Instance.headLightOptim = (currentQualityLevel < qualityLevels) ? true : false;
				if (newHeadlightState != VFactory.Instance.headLightOptim)
				{
					foreach (KeyValuePair<string, CarLogic> carLogic in GM.Instance.loadedCars)
					{
						carLogic.Value.ChangeHeadlightOptim();
					}
				}

                // The profile's draw distance is set to -1, then the slider takes CameraManager's
                // current value, which is re-applied.
                Profile.VisualQualitySettings.drawDistance = -1;
                farClippingPlaneSlider.value = CameraManager.Instance.drawDistance;
                OnFarClippingValueChanged(CameraManager.Instance.drawDistance);
			}
		}

		/// <summary>
		/// Anti-aliasing has two states, 0 off and 1 on; the buttons keep step within that range,
		/// and the labels reuse the yes/no localization keys.
		/// </summary>
		public void OnAntiAliasValueChanged(int step = 0)
		{
			currentAntialiasLevel += step;

			switch (currentAntialiasLevel)
			{
				case 0:
					antiAliasButtonLabel.text = I18nExtension.i18n("common.exit.no");
					break;
				case 1:
					antiAliasButtonLabel.text = I18nExtension.i18n("common.exit.yes");
					break;
			}

			antiAliasPlusButton.interactable = currentAntialiasLevel < 1;
			antiAliasMinusButton.interactable = currentAntialiasLevel > 0;
			// Stored in the profile at once, and the post-processing stack is rebuilt from it.
			Profile.VisualQualitySettings.currentAntialiasLevel = currentAntialiasLevel;
			CameraManager.Instance.UpdatePostProcessingStack();
		}

		public void OnFarClippingValueChanged(float value)
		{
			CameraManager.Instance.drawDistance = value;
		}

		public void OnVsyncValueChanged()
		{
			// Each toggle writes 1 or 0 to the profile and re-applies the visual settings at once.
			Profile.VisualQualitySettings.vSyncToggle = vSyncToggle.isOn ? 1 : 0;
			Profile.VisualQualitySettings.Apply();
		}

		public void OnFullcreenValueChanged()
		{
			Profile.VisualQualitySettings.fullscreenToggle = fullscreenToggle.isOn ? 1 : 0;
			Profile.VisualQualitySettings.Apply();
		}
		#endregion

		/// <summary>
		/// Copies the menu's quality, anti-aliasing and vsync state into VisualQualitySettings on
		/// close; resolution and fullscreen are written when they change.
		/// </summary>
		private void SavePlayerprefs()
		{
			Profile.VisualQualitySettings.currentQualityLevel = currentQualityLevel;
			Profile.VisualQualitySettings.currentAntialiasLevel = currentAntialiasLevel;
			Profile.VisualQualitySettings.vSyncToggle = vSyncToggle.isOn ? 1 : 0;
		}

		/// <summary>
		/// Rebuilds every widget from current state. Order matters: qualityLevels must be set
		/// before OnQualityValueChanged limits the plus button, and controllers must be collected
		/// before the active-controller refresh rebuilds sliders and binding rows.
		/// </summary>
		private void LoadPlayerPrefs()
		{
			Resolution[] possibleResolutions = Screen.resolutions;
			resolutions = new List<Resolution>();
			
			foreach (Resolution potentialResolution in possibleResolutions)
			{
                // Only resolutions the profile accepts enter the list, and the index of the one
                // matching the current screen size is remembered.
                if (Profile.IsResolutionSupported(potentialResolution))
                {
                    if (Screen.width == potentialResolution.width && Screen.height == potentialResolution.height)
                    {
                        currentResolutionNumber = resolutions.Count;
                    }

                    resolutions.Add(potentialResolution);
                }		
			}

			// If the screen size was not found, or an index from an earlier opening is past the
			// end, the last listed resolution is used.
			if (currentResolutionNumber > resolutions.Count - 1 || currentResolutionNumber == -1)
			{
				currentResolutionNumber = resolutions.Count - 1;
			}
			currentResolution = resolutions[currentResolutionNumber];
			OnResolutionValueChanged();
			currentAntialiasLevel = Profile.VisualQualitySettings.currentAntialiasLevel > 0 ? 1 : 0;
			OnAntiAliasValueChanged();
			vSyncToggle.isOn = Profile.VisualQualitySettings.vSyncToggle > 0;
			// vSyncCount is set directly here as well as through the toggle.
			QualitySettings.vSyncCount = (vSyncToggle.isOn) ? 1 : 0;
			qualityLevels = QualitySettings.names.Length - 1;
			currentQualityLevel = Profile.VisualQualitySettings.currentQualityLevel;
			// Called with step 0, so the stored level is shown but not applied here.
			OnQualityValueChanged();
			fullscreenToggle.isOn = Profile.VisualQualitySettings.fullscreenToggle > 0;
			OnFarClippingValueChanged(CameraManager.Instance.drawDistance);
			PlayerController.CollectControllers();
			OnActiveControllerValueChanged(0);
			// Like Start, the shifter reads the player only when one is loaded.
			if (GM.Instance.Player != null)
			{
				autoShifter.isOn = GM.Instance.Player.AutoShifter;
			}
			steeringWheel.isOn = Profile.DirectSteering;
			hShiftMode.isOn = Profile.UseHShift;
		}

		/// <summary>
		/// Serializes the controller mapping with CreateSaveData, encodes the string as UTF-8
		/// Base64 and puts it on the system clipboard.
		/// </summary>
		public void CopyRewiredToClipboard()
		{
			string rewiredData = PlayerController.CreateSaveData();

			byte[] byteBinding = System.Text.Encoding.UTF8.GetBytes(rewiredData);
            rewiredData = System.Convert.ToBase64String(byteBinding);

            GUIUtility.systemCopyBuffer = rewiredData;
		}
		#endregion

	}
}
