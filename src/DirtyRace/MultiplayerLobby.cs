/*
 * Swaps or closes the "MultiplayerLobby" UI in response to global UI and game events while the
 * lobby is enabled. UI events either replace it with the race lobby or just close it. The
 * "LeaveTrack" game event chooses where the player returns, based on whether they have a car and
 * which track the race manager reports, and then closes the lobby.
 */
using UnityEngine;
using UnityEngine.UI;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
	public class MultiplayerLobby : MonoBehaviour
	{
		/// <summary>
		/// Subscribing here and unsubscribing in OnDisable keeps the static GM events from calling
		/// into a disabled lobby.
		/// </summary>
		void OnEnable()
		{
			GM.OnUIEvent += ProcessUIEvent;
			GM.OnGameEvent += ProcessGameEvent;
		}

		void OnDisable()
		{
			GM.OnUIEvent -= ProcessUIEvent;
			GM.OnGameEvent -= ProcessGameEvent;
		}

		public void ProcessUIEvent(string eventName, string data)
		{
			switch (eventName)
			{
				case "RaceLobby":
					GM.Instance.DestroyUI("MultiplayerLobby");
					GM.Instance.CreateUI("RaceLobby", 200, true);
					break;

				case "GoGarage":
					GM.Instance.DestroyUI("MultiplayerLobby");
					break;
			}
		}

		public void ProcessGameEvent(string eventName, string data)
		{
			switch (eventName)
			{
				case "LeaveTrack":
					// With no car, a "GoGarage" UI event is raised instead of picking a place to
					// drive.
					if (GM.Instance.Player.car == null)
						GM.Instance.Event(GameEventType.UI, "GoGarage", string.Empty);
					else
					{
						// Each track sets where the car reappears. The Yanagin tracks reload
						// "Yanagin" and raise "Drive", while Imalona and Gutta set DRIVE mode and
						// load "Redland" without raising "Drive". An unlisted track ID sets
						// nothing.
						switch (RaceManager.Instance.TrackID)
						{
							case "Redland":
								GM.Instance.travelToCarPosition = "Backyard";
								GM.Instance.Event(GameEventType.GAME, "Drive", string.Empty);
								break;
							case "Yanagin":
								GM.Instance.travelToCarPosition = "YanaginForest";
								RaceManager.Instance.LoadTrack("Yanagin");
								GM.Instance.Event(GameEventType.GAME, "Drive", string.Empty);
								break;
							case "MountYanagin":
								GM.Instance.travelToCarPosition = "MountYanagin";
								RaceManager.Instance.LoadTrack("Yanagin");
								GM.Instance.Event(GameEventType.GAME, "Drive", string.Empty);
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
						}
					}
					// This runs on both branches, so the lobby closes whether or not the player
					// has a car.
					GM.Instance.DestroyUI("MultiplayerLobby");
					break;
			}
		}
	}

}
