/*
 * Builds a paged lobby of race event cards for the current track, with a navbar of page buttons
 * and per-card icons, and turns a card click into a queued race. OnEnable runs Redraw, which
 * destroys earlier objects, links events to the events they unlock, creates a mission card plus
 * practice and race cards for each event whose ID starts with the track ID, sorts them and places
 * them four to a page. Refresh then activates only the current page's cards and sets the prev/next
 * buttons. The page property saves each change into RaceManager per track, so the lobby reopens on
 * the same page. GM events drive paging, refreshing and leaving the track.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

namespace JALVIVIK.DirtyRace {
public class RaceLobby : MonoBehaviour
{
    /// <summary>
    /// Folder prefix for the header prefab; Refresh appends the track ID to it when loading through
    /// Resources.
    /// </summary>
    private string racemodeHeaderPath = "Prefabs/UI/Racemode_header/";
    
    public Transform cardsGroup;
    public Transform navbarGroup;
    public RectTransform cardPosition;
    public GameObject cardTemplate;
	public GameObject navbarIconTemplate;
	public GameObject navbarButtonTemplate;
	public Sprite navbarSprite;
	public Sprite navbarSpriteDisabled;
	public Sprite navbarSpriteGold;
	public Sprite navbarSpriteSilver;
	public Sprite navbarSpriteBronze;
	public Sprite navbarSpriteMission;
	public Button nextButton;
	public Button prevButton;
	public Toggle unlockAll;
    /// <summary>
    /// Cards in their sorted display order; card i belongs to page i / 4, which Refresh and the
    /// slot placement in Redraw both rely on.
    /// </summary>
    private List<EventCard> cards = new List<EventCard>();
	private List<Image> navbarIcons = new List<Image>();
	private List<Button> navbarButtons = new List<Button>();
    private GameObject racemodeHeader = null;
    private Text trackLength = null;
    private Text trackType = null;
    private Text trackRevhead = null;
    private Text trackInfo = null;
	/// <summary>
	/// Set by Redraw from the current mission and read by OnEnable to block every non-mission card.
	/// </summary>
	private bool lobbyBlockedByMission = false;

    private int m_page;
    /// <summary>
    /// The setter mirrors each value into RaceManager.raceLobbyPage under the current TrackID,
    /// while the getter reads only the local field; the value is not clamped here.
    /// </summary>
    private int page {
        get {
            return m_page;
        }

        set {
            m_page = value;
            RaceManager.Instance.raceLobbyPage[RaceManager.Instance.TrackID] = m_page;
        }
    }

    /// <summary>
    /// Only logs missing inspector references and lets the component keep running.
    /// </summary>
    private void Awake()
    {
        if (unlockAll == null) {
            Debug.LogError("no unlock all toggle in RaceLobby prefab");
        }
        if (cardsGroup == null) {
            Debug.LogError("no cards group in RaceLobby prefab");
        }
        if (navbarGroup == null) {
            Debug.LogError("no navbar group in RaceLobby prefab");
        }
        if (cardPosition == null) {
            Debug.LogError("no card position group in RaceLobby prefab");
        }
        if (cardTemplate == null) {
            Debug.LogError("no card template in RaceLobby prefab");
        }
        if (navbarIconTemplate == null) {
            Debug.LogError("no navbar icon template in RaceLobby prefab");
        }
        if (navbarButtonTemplate == null) {
            Debug.LogError("no navbar button template in RaceLobby prefab");
        }
        if (navbarSprite == null) {
            Debug.LogError("no navbar sprite in RaceLobby prefab");
        }
        if (navbarSpriteDisabled == null) {
            Debug.LogError("no navbar sprite diabled in RaceLobby prefab");
        }
        if (navbarSpriteGold == null) {
			Debug.LogError("no navbar sprite gold in RaceLobby prefab");
        }
        if (navbarSpriteSilver == null) {
			Debug.LogError("no navbar sprite silver in RaceLobby prefab");
        }
        if (navbarSpriteBronze == null) {
			Debug.LogError("no navbar sprite bronze in RaceLobby prefab");
        }
        if (navbarSpriteMission == null) {
			Debug.LogError("no navbar sprite mission in RaceLobby prefab");
        }
        if (nextButton == null) {
			Debug.LogError("no next button in RaceLobby prefab");
        }
        if (prevButton == null) {
			Debug.LogError("no prev button in RaceLobby prefab");
        }
    }

    private void Redraw() {
        // Destroys the objects from a previous Redraw so that enabling the lobby again does not
        // stack duplicate cards and icons; the null checks skip entries Unity has already
        // destroyed.
        foreach (EventCard oldCard in cards) { if (oldCard != null) Destroy(oldCard.gameObject); }
        foreach (Image oldIcon in navbarIcons) { if (oldIcon != null) Destroy(oldIcon.gameObject); }
        foreach (Button oldButton in navbarButtons) { if (oldButton != null) Destroy(oldButton.gameObject); }
        cards.Clear();
        navbarIcons.Clear();
        navbarButtons.Clear();
        
        // generate event references
        
        string[] events = I18n.Instance.Keys("events");
        // Builds back-references: if events.B.unlock lists A, then events.A.requirement is set to
        // B. Existing requirement keys are not overwritten, so when several events list the same
        // requirement, the first one processed is kept.
        foreach (string evt in events) {
            string key = string.Format("events.{0}.unlock", evt);
            if(I18n.Instance.ContainsKey(key)) {
                string[] requirements = key.i18n().Split(',');
                foreach (var requirement in requirements) {
                    string refKey = string.Format("events.{0}.requirement", requirement);
                    if (!I18n.Instance.ContainsKey(refKey)) {
                        I18n.Instance.Set(refKey, evt);
                    }
                }
            }
        }
		
		// generate cards
		
		Mission mission = MissionControl.Instance.Mission;
		// A null mission never blocks the lobby.
		lobbyBlockedByMission = mission != null ? mission.BlocksRaceEvents() : false;
		
		// An unfinished mission adds its own card, flagged as mission, only when its race event ID
		// starts with the current TrackID.
		if (mission != null && !mission.IsMissionComplete()) {
			string eventID = MissionControl.Instance.Mission.GetRaceEvent();
			if (!string.IsNullOrEmpty(eventID) && eventID.StartsWith(RaceManager.Instance.TrackID)) {
				GameObject cardObject = Instantiate(cardTemplate) as GameObject;
				cardObject.transform.SetParent(cardsGroup, false);
				EventCard card = cardObject.GetComponent<EventCard>();
				card.mission = true;
				card.practice = mission.IsPractice();
				card.eventID = eventID;
				card.prize = mission.GetPrize();
				cardObject.SetActive(true);
				cards.Add(card);
			}
		}
		
        // Regular events are matched to the track by the same prefix test. Events marked mission
        // "1" are skipped, because they only appear through the mission card above.
        foreach (string eventID in events) {
            if (eventID.StartsWith(RaceManager.Instance.TrackID)) {
                string isMissionKey = String.Format("events.{0}.mission", eventID);
                if (I18n.Instance.ContainsKey(isMissionKey) && isMissionKey.i18n() == "1") 
                    continue;
                string hasPracticeKey = String.Format("events.{0}.has_practice", eventID);
                // An event with has_practice "1" gets two cards sharing its eventID: a practice
                // card and the normal race card.
                if (I18n.Instance.ContainsKey(hasPracticeKey) && hasPracticeKey.i18n() == "1") {
                    GameObject practiceCardObject = Instantiate(cardTemplate) as GameObject;
                    practiceCardObject.transform.SetParent(cardsGroup, false);
                    EventCard practiceCard = practiceCardObject.GetComponent<EventCard>();
                    practiceCard.practice = true;
                    practiceCard.eventID = eventID;
                    practiceCardObject.SetActive(true);
                    cards.Add(practiceCard);                    
                }
                GameObject cardObject = Instantiate(cardTemplate) as GameObject;
                cardObject.transform.SetParent(cardsGroup, false);
                EventCard card = cardObject.GetComponent<EventCard>();
                card.eventID = eventID;
                cardObject.SetActive(true);
                cards.Add(card);
            }
        }

		// The final order comes from EventCardComparer, so the creation order above does not
		// decide what appears on each page.
		cards.Sort(new EventCardComparer());

        // Cards cycle through four slots. With x = 0 and width 100, cards 0 to 3 get 0, 100, 200
        // and 300. After card 3, x becomes 400, which is greater than 300, so card 4 returns to 0
        // on the next page.
        float xPosition = cardPosition.localPosition.x;
        for (int i = 0; i < cards.Count; i++) {
            cards[i].SetPosition(xPosition, cardPosition.localPosition.y);
            xPosition += cardPosition.sizeDelta.x;
            if (xPosition > cardPosition.localPosition.x + 3 * cardPosition.sizeDelta.x) {
                xPosition = cardPosition.localPosition.x;
            }
        }
		
		// generate navbar
		
		xPosition = (cards.Count - 1) * -50 / 2;
		// (count + 3) / 4 rounds the page count up: 5 cards give 2 buttons, 4 give 1, and 0 give
		// none.
		for (int i = 0; i < (cards.Count + 3) / 4; i++) {
			GameObject buttonObject = Instantiate(navbarButtonTemplate) as GameObject;
			buttonObject.name = "navbarButton";
			buttonObject.transform.SetParent(navbarGroup, false);
			Button button = buttonObject.GetComponent<Button>();
			// When Redraw is called from OnEnable, page still holds its earlier value, because
			// OnEnable restores the saved page only afterwards; Refresh later recolours the
			// buttons.
			button.image.color = page == i ? Color.white : Color.clear;
			RectTransform rect = buttonObject.GetComponent<RectTransform>();
			rect.localScale = Vector3.one;
			rect.localPosition = new Vector2(xPosition, 0.0f);
			ButtonHelper helper = buttonObject.GetComponent<ButtonHelper>();
			// The page index is stored as text on the button's helper.
			helper.data = i.ToString();
			navbarButtons.Add(button);
			xPosition += 200.0f;
		}
		
		xPosition = (cards.Count - 1) * -50 / 2;
		foreach (EventCard card in cards) {
			GameObject iconObject = Instantiate(navbarIconTemplate) as GameObject;
			iconObject.name = "navbarIcon";
			iconObject.transform.SetParent(navbarGroup, false);
			Image icon = iconObject.GetComponent<Image>();
			// A locked card always shows the disabled sprite. Otherwise places 1, 2 and 3 map to
			// gold, silver and bronze, and any other value shows the plain sprite.
			if (card.locked) {
				icon.sprite = navbarSpriteDisabled;
			}
			else if (card.position == 1) {
				icon.sprite = navbarSpriteGold;
			}
			else if (card.position == 2) {
				icon.sprite = navbarSpriteSilver;
			}
			else if (card.position == 3) {
				icon.sprite = navbarSpriteBronze;
			}
			else {
				icon.sprite = navbarSprite;
			}
			RectTransform rect = iconObject.GetComponent<RectTransform>();
			rect.localScale = Vector3.one;
			rect.localPosition = new Vector2(xPosition, 0.0f);
			iconObject.SetActive(true);
			navbarIcons.Add(icon);
			xPosition += 50.0f;
		}
		
    }
    
    /// <summary>
    /// The order matters: Redraw must fill cards before the mission blocking and Refresh run over
    /// them.
    /// </summary>
    private void OnEnable()
    {
        Redraw();

        GM.OnUIEvent += ProcessUIEvent;
        GM.OnGameEvent += ProcessGameEvent;
        GM.OnRaceEvent += ProcessRaceEvent;
        
        unlockAll.gameObject.SetActive(false);

        // Restores the page last used on this track; assigning it through the setter writes the
        // same value back to RaceManager.
        if (RaceManager.Instance.raceLobbyPage.ContainsKey(RaceManager.Instance.TrackID)) {
            page = RaceManager.Instance.raceLobbyPage[RaceManager.Instance.TrackID];
        }

        // When the mission blocks race events, every card except the mission card is marked
        // blocked and redrawn through UpdateCard.
        if (lobbyBlockedByMission) {
            foreach (EventCard card in cards) {
                if (card.mission) continue;
                card.blocked = true;
                card.UpdateCard();
            }
        }

        Refresh();
    }
    
    /// <summary>
    /// Removes the same three handlers added in OnEnable, so a disabled or destroyed lobby stops
    /// receiving GM events.
    /// </summary>
    private void OnDisable() 
    {
        GM.OnUIEvent -= ProcessUIEvent;
        GM.OnGameEvent -= ProcessGameEvent;
        GM.OnRaceEvent -= ProcessRaceEvent;
    }
    
    /// <summary>
    /// "Garage" simply destroys the lobby. "LeaveTrack" sends a player without a car to the garage
    /// UI; otherwise it sets where the car reappears, then destroys the lobby.
    /// </summary>
    public void ProcessGameEvent(string eventName, string data)
    {
        switch (eventName) {
            case "Garage":
                Destroy(gameObject);
                break;

            case "LeaveTrack":
                if (GM.Instance.Player.car == null) {
                    GM.Instance.Event(GameEventType.UI, "GoGarage");
                }
                else {
                    // Each known track sets the car position name and mostly loads a hub track and
                    // fires "Drive". Imalona and Gutta instead set travelToGameMode to DRIVE and
                    // fire no event. An unknown TrackID only destroys the lobby.
                    switch (RaceManager.Instance.TrackID) {
                        case "Redland":
                            GM.Instance.travelToCarPosition = "Backyard";
                            GM.Instance.Event(GameEventType.GAME, "Drive");
                            break;

                        case "Yanagin":
                            GM.Instance.travelToCarPosition = "YanaginForest";
                            RaceManager.Instance.LoadTrack("Yanagin");
                            GM.Instance.Event(GameEventType.GAME, "Drive");
                            break;

                        case "MountYanagin":
                            GM.Instance.travelToCarPosition = "MountYanagin";
                            RaceManager.Instance.LoadTrack("Yanagin");
                            GM.Instance.Event(GameEventType.GAME, "Drive");
                            break;

                        case "Imalona":
                            GM.Instance.travelToCarPosition = "Imalona";
                            GM.Instance.travelToGameMode = GameController.Mode.DRIVE;
                            RaceManager.Instance.LoadTrack("Redland");
                            break;

                        case "Gutta":
                            GM.Instance.travelToCarPosition = "Gutta";
                            GM.Instance.travelToGameMode = GameController.Mode.DRIVE;
                            RaceManager.Instance.LoadTrack("Redland");
                            break;

                        case "DoogaMine":
                            GM.Instance.travelToCarPosition = "DoogaMine";
                            RaceManager.Instance.LoadTrack("DoogaMine");
                            GM.Instance.Event(GameEventType.GAME, "Drive");
                            break;

                        case "BulletRun":
                            GM.Instance.travelToCarPosition = "BulletRun";
                            RaceManager.Instance.LoadTrack("DoogaMine");
                            GM.Instance.Event(GameEventType.GAME, "Drive");
                            break;

                        case "BoodjaLake400":
                            GM.Instance.travelToCarPosition = "BoodjaLake400";
                            RaceManager.Instance.LoadTrack("DoogaMine");
                            GM.Instance.Event(GameEventType.GAME, "Drive");
                            break;

                        case "BoodjaLake800":
                            GM.Instance.travelToCarPosition = "BoodjaLake800";
                            RaceManager.Instance.LoadTrack("DoogaMine");
                            GM.Instance.Event(GameEventType.GAME, "Drive");
                            break;

                        case "BoodjaLake1600":
                            GM.Instance.travelToCarPosition = "BoodjaLake1600";
                            RaceManager.Instance.LoadTrack("DoogaMine");
                            GM.Instance.Event(GameEventType.GAME, "Drive");
                            break;
                            
                        default:
                            break;
                    }
                }
                Destroy(gameObject);
                break;
        }
    }
    
    /// <summary>
    /// A "Lobby" race event reapplies paging and button states without rebuilding the cards.
    /// </summary>
    public void ProcessRaceEvent(string eventName, string data)
    {
        switch (eventName) {
            case "Lobby":
                Refresh();
                break;
        }
    }
    
    private void ProcessUIEvent(string eventName, string data)
    {
        switch (eventName) {
            case "RacelobbyPage":
                // Data that is empty or not an integer is ignored; any parsed integer becomes the
                // page as it is.
                if (!String.IsNullOrEmpty(data)) {
                    int pageNo = 0;
                    if (Int32.TryParse(data, out pageNo)) {
                        page = pageNo;
                        Refresh();
                    }
                }
                break;
        }
    }

    public void Refresh() {

        // Cards with indices from page * 4 up to page * 4 + 3 are shown. For example, page 1 with
        // 6 cards shows indices 4 and 5.
        for (int i = 0; i < cards.Count; i++) {
            if (i >= page * 4 && i < page * 4 + 4) {
                cards[i].gameObject.SetActive(true);
            }
            else {
                cards[i].gameObject.SetActive(false);
            }
        }
		
		// The last page index is (count - 1) / 4, so 6 cards give 1 and next is enabled only on
		// page 0. With no cards, C# truncation gives -1 / 4 = 0, so next stays off. Each button's
		// image is hidden along with it.
		nextButton.enabled = page < ((cards.Count - 1) / 4);
		nextButton.image.enabled = nextButton.enabled;
		prevButton.enabled = page > 0;
		prevButton.image.enabled = prevButton.enabled;
		
		for (int i = 0; i < navbarButtons.Count; i++) {
			navbarButtons[i].image.color = page == i ? Color.white : Color.clear;
		}
        
        // Paging above runs for every player, but the track header is loaded only when the player
        // has a car.
        if (GM.Instance.Player.car == null) {
            return;
        }
        
        // load track info display
        if (racemodeHeader == null && !String.IsNullOrEmpty(RaceManager.Instance.TrackID)) {
            racemodeHeader = Instantiate(Resources.Load<GameObject>(racemodeHeaderPath + RaceManager.Instance.TrackID)) as GameObject;
            racemodeHeader.transform.SetParent(this.transform, false);
            racemodeHeader.SetActive(true);
            
            // Searches every Text under the lobby, not just the header, matching by object name;
            // if two objects share a name, the later one wins.
            Text[] displays = GetComponentsInChildren<Text>();
            foreach (Text txt in displays) {
                if (txt.name == "Data_Length") {
                    trackLength = txt;
                }
                else if (txt.name == "Data_Type") {
                    trackType = txt;
                }
                else if (txt.name == "Data_Revhead") {
                    trackRevhead = txt;
                }
                else if (txt.name == "Data_Info") {
                    trackInfo = txt;
                }
            }
            
            if (trackLength == null) {
                Debug.LogWarning("Did not find track length display.");
            }
            if (trackType == null) {
                Debug.LogWarning("Did not find track type display.");
            }
            if (trackRevhead == null) {
                Debug.LogWarning("Did not find track revhead display.");
            }
            if (trackInfo == null) {
                Debug.LogWarning("Did not find track info display.");
            }
        }
    }
    
    /// <summary>
    /// Locked cards, or a missing player or car, only play the fail sound. The multiplayer card
    /// replaces this lobby with the MultiplayerLobby UI. Any other card passes the mission car
    /// check, then EventCard.IsValidRace, before being queued.
    /// </summary>
    public void OnClick(EventCard card) {
        if (!card.locked && GM.Instance.Player != null && GM.Instance.Player.car != null) {
            if (card.eventID == EventCard.multiplayerEventID) {
                Destroy(gameObject);
                GM.Instance.CreateUI("MultiplayerLobby", 200, true);
            }
            else {
                string action = null;
                bool showCancel = true;
                
                if (card.mission) {
                    Mission mission = MissionControl.Instance.Mission;
                    
                    // check if we have correct car selected
                    if (mission != null) {
                        // A mission card refuses any car whose name differs from missionCar, shows
                        // a dialog and returns without queuing the race.
                        if (mission.missionCar != GM.Instance.Player.car.name) {
                            AudioManager.Instance.PlaySound("sfx.ui.fail");
                            GM.Instance.Dialog("Charlie", "missioncar_required", true);
                            return;
                        }
                        
                        if (card.practice) {
                            action = "accept_practice";
                            showCancel = false;
                        }
                    }
                }
                
                string conformError = EventCard.IsValidRace(GM.Instance.Player, card.limitations, card.mission);
                // An empty string from IsValidRace means the car conforms. Practice cards use
                // accept_practice and non-betting cards use accept_race_prize, both without a
                // cancel option; otherwise the action stays null and cancel is shown.
                if (conformError.Length == 0) {
                    AudioManager.Instance.PlaySound("sfx.ui.onClick");
                    if (card.practice) {
                        action = "accept_practice";
                        showCancel = false;
                    }
					else if (!card.usebets) {
						action = "accept_race_prize";
						showCancel = false;
					}
                    RaceManager.Instance.AddRace(
                        card.race,
                        showCancel,
                        action,
                        card.prize
                    );
                    // The lobby is destroyed only after the race has been handed to RaceManager.
                    Destroy(gameObject);
                }
                else {
                    AudioManager.Instance.PlaySound("sfx.ui.fail");
                    GM.Instance.DialogWithParam<string>("Charlie", "car_not_conform", conformError);
                }
            }
        }
        else {
            AudioManager.Instance.PlaySound("sfx.ui.fail");
        }
    }
    
    /// <summary>
    /// These move one page at a time; Refresh disables the matching button at either end.
    /// </summary>
    public void NextPage() {
        page++;
        Refresh();
    }
    
    public void PrevPage() {
        page--;
        Refresh();
    }
}
}
