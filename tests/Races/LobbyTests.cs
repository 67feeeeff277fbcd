/*
 * Tests the race lobby's event cards and RaceManager.LoadTrack, each on the fresh game RaceTest
 * sets up. The first test builds a time trial and a lap race on Redland and opens the lobby with a
 * RACE event. It then clicks the lobby's cards and checks which click adds a race. The second test
 * loads tracks by id and steps the engine loop once before reading the active scene, so the scene
 * change has taken effect.
 */
using System.Linq;
using JALVIVIK.DirtyRace;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.Races
{
	/// <summary>The race lobby and travel between tracks.</summary>
	public class LobbyTests : RaceTest
	{
		[Fact]
		public void LobbyListsTheTracksEventsAndOnlyAnUnlockedOneAddsItsRace()
		{
			OnTrack<TimeLap>("TimeLap");
			// Track.Add only builds the lap race prefab. Nothing here unlocks it, so its card is
			// expected to show as locked.
			Track.Add<RaceLap>("Redland", "Race");
			Ui.AddLobby("Redland");

			GM.Instance.Event(GameEventType.RACE, "Lobby");
			RaceLobby lobby = GM.Instance.GetUI("RaceLobby").GetComponent<RaceLobby>();
			EventCard[] cards = lobby.cardsGroup.GetComponentsInChildren<EventCard>(true);
			EventCard timeTrial = cards.Single(c => c.eventID == "Redland_TimeLap");
			EventCard cup = cards.Single(c => c.eventID == "Redland_Race");
			Assert.Equal("Redland Time Trial", timeTrial.title.text);
			Assert.False(timeTrial.locked);
			Assert.True(cup.locked);

			// Clicking the locked card must leave RaceManager.Race null. Only the unlocked time
			// trial adds its race and raises Charlie's selection dialog as a UI event.
			lobby.OnClick(cup);
			Assert.True(RaceManager.Instance.Race == null);
			lobby.OnClick(timeTrial);
			Assert.Equal("TimeLap", RaceManager.Instance.Race.name);
			Assert.Contains("Dialog Charlie,Redland.timetrial_select", uiEvents);
		}

		[Fact]
		public void LoadTrackLoadsTheTracksSceneOnceAndSetsTheTravelFields()
		{
			RaceManager rm = RaceManager.Instance;
			Assert.True(rm.LoadTrack("Gutta"));
			EngineLoop.Step(0.02f);
			Assert.Equal("Gutta", SceneManager.GetActiveScene().name);

			// A race track of the Boodja scene: the scene starts that race when loaded.
			Assert.True(rm.LoadTrack("DoogaMine"));
			Assert.Equal(GameController.Mode.RACE, GM.Instance.travelToGameMode);
			Assert.Equal("DoogaMine", GM.Instance.travelToTrack);
			EngineLoop.Step(0.02f);
			Assert.Equal("Boodja", SceneManager.GetActiveScene().name);

			// Another track in the loaded scene: no reload, the travel fields stay.
			Assert.True(rm.LoadTrack("BulletRun"));
			Assert.Equal("BulletRun", rm.TrackID);
			Assert.Equal("DoogaMine", GM.Instance.travelToTrack);

			// An unknown track id returns false and resets TrackID to the empty string.
			Assert.False(rm.LoadTrack("Atlantis"));
			Assert.Equal(string.Empty, rm.TrackID);
		}
	}
}
