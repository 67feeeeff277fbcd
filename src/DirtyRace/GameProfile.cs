/*
 * Runs a login screen with three save slots. Start builds the PlayerInfo UI, takes its CardPlayer
 * and selects the saved slot. UpdateProfile then labels the slots and sets up the two answer
 * buttons for either an existing or a new profile. Clicks arrive through GM.OnUIEvent in
 * ProcessUIEvent, which switches slots, asks to delete, or creates or loads the profile. Every
 * slot read goes through the shared Profile.Instance, so the slot it holds is whichever one
 * LoadProfile or CreateProfile touched last.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
	public class GameProfile : MonoBehaviour
	{
		public enum Mode
		{
			Login,
		}

		public Mode mode;
		public Text profile1;
		public Text profile2;
		public Text profile3;
		public Button answerA;
		public Text textA;
		public Button answerB;
		public Text textB;
		public Material unselectedProfileMaterial;
		public Material selectedProfileMaterial;

		private CardPlayer cardPlayer;
		private Profile profile;
		private int selectedProfile = 0;

		[SerializeField]
		private Vector2 cardPosition = Vector2.zero;

		private void OnEnable()
		{
			GM.OnUIEvent += ProcessUIEvent;
			profile = Profile.Instance;

			if (mode == Mode.Login)
			{
				if (answerA == null) Log.Instance.Error("Cannot find Answer A button!");
				if (textA == null) Log.Instance.Error("Cannot find Text A!");

				if (answerB == null) Log.Instance.Error("Cannot find Answer B button!");
				if (textB == null) Log.Instance.Error("Cannot find Text B!");

				if (profile1 == null) Log.Instance.Error("Cannot find Profile1 text!");
				if (profile2 == null) Log.Instance.Error("Cannot find Profile2 text!");
				if (profile3 == null) Log.Instance.Error("Cannot find Profile3 text!");
			}
		}

		private void OnDisable()
		{
			GM.OnUIEvent -= ProcessUIEvent;
		}

		private void Start()
		{
			// Creates the PlayerInfo UI through GM, takes the CardPlayer from its Panel/CardPlayer
			// child and places that card at cardPosition.
			GameObject PlayerInfo = GM.Instance.CreateUI("PlayerInfo", 301, true);

			if (PlayerInfo != null)
			{
				GameObject card = PlayerInfo.transform.Find("Panel/CardPlayer").gameObject;
				if (card != null)
				{
					card.GetComponent<RectTransform>().anchoredPosition = cardPosition;

					cardPlayer = card.GetComponent<CardPlayer>();
				}
			}

			if (cardPlayer == null) Log.Instance.Error("CardPlayer not specified!");

			cardPlayer.loginMode = true;

			// Starts on the saved slot; UpdateProfile needs cardPlayer set first, because it
			// writes to the card.
			selectedProfile = Profile.Instance.savedIndex;

			UpdateProfile();
		}

		private void Update()
		{
			if (cardPlayer == null) return;

			if (mode == Mode.Login)
			{
				// While the name field is shown, the B (create) button accepts clicks only once a
				// name is typed, and stays dimmed to alpha 0.3 until then.
				if (cardPlayer != null && cardPlayer.NameInput.gameObject.activeSelf)
				{
					answerB.interactable = cardPlayer.NameInput.text.Length > 0;
					textB.color = new Color(textB.color.r, textB.color.g, textB.color.b, cardPlayer.NameInput.text.Length > 0 ? 1.0f : 0.3f);
				}
			}
		}

		private void UpdateProfile()
		{
			// Labels slots 1 to 3 by loading each into the shared profile in turn, so the profile
			// holds slot 3 until the selected slot is loaded or created below.
			Profile.Instance.Index = selectedProfile;

			if (profile.IsProfileExists(1))
			{
				profile.LoadProfile(1);
				profile1.text = profile.Name;
			}
			else
			{
				profile1.text = I18n.Instance.Get("common.gameprofile.empty");
			}

			if (profile.IsProfileExists(2))
			{
				profile.LoadProfile(2);
				profile2.text = profile.Name;
			}
			else
			{
				profile2.text = I18n.Instance.Get("common.gameprofile.empty");
			}

			if (profile.IsProfileExists(3))
			{
				profile.LoadProfile(3);
				profile3.text = profile.Name;
			}
			else
			{
				profile3.text = I18n.Instance.Get("common.gameprofile.empty");
			}

			profile1.material = selectedProfile == 1 ? selectedProfileMaterial : unselectedProfileMaterial;
			profile2.material = selectedProfile == 2 ? selectedProfileMaterial : unselectedProfileMaterial;
			profile3.material = selectedProfile == 3 ? selectedProfileMaterial : unselectedProfileMaterial;

			if (profile.IsProfileExists(selectedProfile))
			{
				profile.LoadProfile(selectedProfile);

				answerA.interactable = true;
				textA.text = I18n.Instance.Get("common.gameprofile.delete");
				textA.color = new Color(textA.color.r, textA.color.g, textA.color.b, 1.0f);

				answerB.interactable = true;
				textB.text = I18n.Instance.Get("common.gameprofile.load");
				textB.color = new Color(textB.color.r, textB.color.g, textB.color.b, 1.0f);

				cardPlayer.NameInputMode = false;
			}
			else
			{
				// An empty slot gets a fresh novice profile, a disabled delete button, a create
				// button dimmed until Update sees a typed name, and an empty name input in place
				// of the name display.
				profile.CreateProfile(selectedProfile);

				answerA.interactable = false;
				textA.text = I18n.Instance.Get("common.gameprofile.delete");
				textA.color = new Color(textA.color.r, textA.color.g, textA.color.b, 0.3f);

				answerB.interactable = true;
				textB.text = I18n.Instance.Get("common.gameprofile.create");
				textB.color = new Color(textB.color.r, textB.color.g, textB.color.b, 0.3f);

				cardPlayer.NameValue.gameObject.SetActive(false);
				cardPlayer.NameInput.gameObject.SetActive(true);
				cardPlayer.NameInput.text = string.Empty;

				profile.skill = Driver.Skills.NOVICE;

				cardPlayer.NameInputMode = true;
			}

			cardPlayer.UpdateCard();
		}

		private void ProcessUIEvent(string eventName, string data)
		{
			// A destroyed MonoBehaviour compares equal to null in Unity, so an event raised after
			// destruction is ignored.
			if (this == null) return;

			if (mode == Mode.Login)
			{
				if (eventName == "SelectProfile")
				{
					// A non-numeric string makes TryParse set selectedProfile to 0, which matches
					// none of the three slots.
					int.TryParse(data, out selectedProfile);

					UpdateProfile();
				}
				else if (eventName == "common.delete_profile.text")
				{
					if (data == "common.delete_profile.yes")
					{
						if (profile.IsProfileExists(selectedProfile))
						{
							profile.Delete(selectedProfile);
							UpdateProfile();
						}
					}
				}
				else if (eventName == "Profile")
				{
					if (data == "AnswerA")
					{
						if (profile.IsProfileExists(selectedProfile))
						{
							GM.Instance.ShowPopup("common.delete_profile.title", "common.delete_profile.text", "common.delete_profile.no", "common.delete_profile.yes");
						}
					}
					else if (data == "AnswerB")
					{
						// Creates the slot's profile again, takes the name and gender from the
						// card, removes PlayerInfo, starts a new game, then applies and saves
						// before signalling Next.
						if (profile.IsProfileExists(selectedProfile) == false)
						{
							profile.CreateProfile(selectedProfile);
							profile.Name = cardPlayer.NameInput.text;
							Profile.gender = cardPlayer.gender;
							GM.Instance.DestroyUI("PlayerInfo");
							GM.Instance.StartNewGame();
							profile.Apply();
							profile.Save();

							GM.Instance.Event(GameEventType.UI, "Next");
						}
						else
						{
							// Loading an existing slot applies it, logs the controller count and
							// names to analytics, restores HOME as the travel mode if that was the
							// last mode, and loads Redland.
							profile.CleanupSerials();
							
							profile.Apply();

							var analyticsEvent = "Joysticks";
							var parameters = new Dictionary<string, object>();
							parameters.Add("joystick_count", PlayerController.GetControllersCount());
							parameters.Add("joysticks", PlayerController.GetControllersName());
							UnityEngine.Analytics.Analytics.CustomEvent(analyticsEvent, parameters);
							
							if (Profile.lastMode == "HOME")
							{
								GM.Instance.travelToGameMode = GameController.Mode.HOME;
							}

							GM.Instance.LoadLevel("Redland");
						}
					}
				}
			}
		}
	}
}
