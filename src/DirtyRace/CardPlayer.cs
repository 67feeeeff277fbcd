/*
 * Fills a player card from Profile and GM, in either a normal view or loginMode. In loginMode,
 * NameInputMode swaps the name label for an input field, unlocks the avatar button, and uses the
 * gender chosen on the card instead of the profile's. UpdateCard recomputes every shown value and
 * runs on enable, on each NameInputMode set and from NextAvatar. It uses the parent panel that
 * OnEnable stores. ValidateName checks every typed character: with text present, Enter sends the
 * "Profile"/"AnswerB" UI event, and quotes and tabs are blocked.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace JALVIVIK.DirtyRace {
	public class CardPlayer : MonoBehaviour {
        #region Protected Variables
        [SerializeField]
        private InputField nameInput;

        public InputField NameInput
        {
            get { return nameInput; }
            set { nameInput = value; }
        }

        [SerializeField]
        private Text nameValue;

        public Text NameValue
        {
            get { return nameValue; }
            set { nameValue = value; }
        }

        [SerializeField]
        private Text skillValue;

        public Text SkillValue
        {
            get { return skillValue; }
            set { skillValue = value; }
        }

        [SerializeField]
        private Text genderValue;

        public Text GenderValue
        {
            get { return genderValue; }
            set { genderValue = value; }
        }

		/// <summary>
		/// The gender picked on the card during name entry; it is read only when loginMode and
		/// NameInputMode are both on, and Profile.gender is used otherwise.
		/// </summary>
		public Gender gender;

        [SerializeField]
        private Text carsValue;

        public Text CarsValue
        {
            get { return carsValue; }
            set { carsValue = value; }
        }

        [SerializeField]
        private Text moneyValue;

        public Text MoneyValue
        {
            get { return moneyValue; }
            set { moneyValue = value; }
        }

        [SerializeField]
        private Text rewardsValue;

        public Text RewardsValue
        {
            get { return rewardsValue; }
            set { rewardsValue = value; }
        }

        [SerializeField]
        private Text mechanicValue;

        public Text MechanicValue
        {
            get { return mechanicValue; }
            set { mechanicValue = value; }
        }

        [SerializeField]
        private Text racerValue;

        public Text RacerValue
        {
            get { return racerValue; }
            set { racerValue = value; }
        }

        [SerializeField]
        private Text dealerValue;

        public Text DealerValue
        {
            get { return dealerValue; }
            set { dealerValue = value; }
        }
        #endregion

        private bool _nameInputMode = false;
        public bool NameInputMode
        {
            get { return _nameInputMode; }
            set
            {
                // Setting the mode to true also clears the input, and any set refreshes the card.
                _nameInputMode = value;
                if (value && nameInput != null)
                {
                    nameInput.text = string.Empty;
                }
                UpdateCard();
            }
        }

		public Button avatarChangeButton;
		public Image changeIcon;
        public Image signature;

        [Header("Avatar sprites")]
        public Sprite malePicture;
        public Sprite femalePicture;
        public Sprite maleSignature;
        public Sprite femaleSignature;

        public bool loginMode = false;

		private GameObject panel;

		void OnEnable() {
			if (nameInput != null) {
				// Sends each typed character through ValidateName before the field accepts it.
				nameInput.onValidateInput += delegate(string input, int charIndex, char addedChar) {
					return ValidateName(addedChar);
				};
			}

			// UpdateCard dereferences panel, so it depends on OnEnable having stored it first.
			panel = transform.parent.gameObject;

			UpdateCard();
		}

		void OnDisable() {
		}

		public void UpdateCard() {
			
			//background
			var img = panel.GetComponent<Image>();
			if (img != null) {
				// The parent panel's background image is hidden in login mode.
				img.enabled = !loginMode;
			}

			if (nameInput != null) {
				nameInput.gameObject.SetActive(loginMode && NameInputMode);
				// When the input is shown, it is selected and sent a click so that it takes focus
				// for typing straight away.
				if (nameInput.gameObject.activeSelf)
				{
					EventSystem.current.SetSelectedGameObject(nameInput.gameObject, null);
					nameInput.OnPointerClick(new PointerEventData(EventSystem.current));
				}
			}
			if (nameValue != null) {
				// The name label hides in name input mode whether or not login mode is on.
				nameValue.gameObject.SetActive(! NameInputMode);
				NameValue.text = Profile.Instance.Name;
			}

            if (skillValue != null)
            {
                // A skill value not listed here leaves the previous text in place.
                switch (Profile.Instance.skill)
                {
                    case Driver.Skills.NOVICE:
                        skillValue.text = ("common.playerinfo.beginner").i18n();
                        break;
                    case Driver.Skills.AMATEUR:
                        skillValue.text = ("common.playerinfo.amateur").i18n();
                        break;
                    case Driver.Skills.PRO:
                        skillValue.text = ("common.playerinfo.pro").i18n();
                        break;
                    case Driver.Skills.REVHEAD:
                        skillValue.text = ("common.playerinfo.revhead").i18n();
                        break;
                }
            }

            var genderToUse = (loginMode && NameInputMode) ? gender : Profile.gender;

			if (genderValue != null) {
				// The localization key comes from the uppercased gender name; for example,
				// Gender.Female gives "common.playerinfo.FEMALE".
				GenderValue.text = (string.Format("common.playerinfo.{0}", genderToUse.ToString().ToUpper())).i18n();
			}
            if (signature != null)
            {
                signature.sprite = genderToUse == Gender.Male ? maleSignature : femaleSignature;
            }
            if (avatarChangeButton != null) {
				avatarChangeButton.image.sprite = genderToUse == Gender.Male ? malePicture : femalePicture;
				avatarChangeButton.interactable = loginMode && NameInputMode;
			}
			if (changeIcon != null) {
				changeIcon.enabled = loginMode && NameInputMode;
			}
			if (carsValue != null) {
				// During name entry the card shows 0 cars instead of the player's count.
				CarsValue.text = ((loginMode && NameInputMode) ? "0" : GM.Instance.Player.NumberOfCars.ToString());
			}
			if (moneyValue != null) {
				MoneyValue.text = I18n.Currency(Profile.balance, true);
			}
			if (rewardsValue != null) {
				// Passes the gold, silver and bronze counts, in that order, to the localized
				// format string.
				RewardsValue.text = string.Format("common.playerinfo.rewardsvalue".i18n(), Profile.gold, Profile.silver, Profile.bronze);
			}
			if (MechanicValue != null) {
				MechanicValue.text = Profile.Instance.mechanicpoints.ToString();
			}
			if (RacerValue != null) {
				RacerValue.text = Profile.Instance.racepoints.ToString();
			}
			if (DealerValue != null) {
				DealerValue.text = Profile.Instance.dealerpoints.ToString();
			}
		}

		public void ClickedOutside() {
			if (!loginMode) {
				// Outside login mode, a click outside destroys the "Playerinfo" UI; in login mode
				// it is ignored.
				GM.Instance.DestroyUI("Playerinfo");
			}
		}

		private char ValidateName(char charToValidate) {
			if (nameInput != null) {
				// Trace: with text "Ann", Enter is turned into '\0' so no newline is added, and
				// the AnswerB event fires. With empty text, Enter is returned unchanged and no
				// event fires. A quote or tab becomes '\0' and is rejected.
				if (nameInput.text.Length > 0 || charToValidate != '\n') {
					//intro
					if (charToValidate == '\n') {
						charToValidate = '\0';
						GM.Instance.Event(GameEventType.UI, "Profile", "AnswerB");
					}
					else {
						if (charToValidate == '"' || charToValidate == '\t') {
							charToValidate = '\0';
						}
					}
				}
			}
			return (charToValidate);
		}

        public void NextAvatar()
        {
            // Toggles the card's gender: Male becomes Female, and any other value becomes Male.
            gender = (gender == Gender.Male) ? Gender.Female : Gender.Male;
            UpdateCard();

        }
	}
}
