/*
 * Runs the racing game mode around RaceManager. StartGame subscribes ProcessRaceEvent and
 * ProcessUIEvent to GM's events, parks the player with AI Stop and raises a RACE "Lobby" event,
 * and OnDisable removes both handlers again. Race events switch the camera between the drive view
 * and the current track's lobby camera set. The "goto_garage" UI event stops the race before
 * leaving for the garage.
 */
using UnityEngine;
using System;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace {
	public class Racing : Game {
		public string trackID;
		[HideInInspector]
		public RaceTracks[] tracks;

		/// <summary>
		/// The getter writes to trackID. When GM's travelToTrack names one of the tracks, that ID
		/// replaces trackID and stays there even after travelToTrack changes; an empty or unknown
		/// travelToTrack keeps the previous trackID.
		/// </summary>
		public string currentTrackID {
			get {
				if (!String.IsNullOrEmpty(GM.Instance.travelToTrack)) {
					foreach (RaceTracks track in tracks) {
						if (track.ID == GM.Instance.travelToTrack) {
							trackID = GM.Instance.travelToTrack;
						}
					}
				}

				return trackID;
			}
		}

		/// <summary>
		/// Returns "Lobby" when no track's ID equals currentTrackID.
		/// </summary>
		public string lobbyCamera {
			get {
				foreach (RaceTracks track in tracks) {
					if (track.ID == currentTrackID) {
						return track.lobbyCamera;
					}
				}

				return "Lobby";
			}
		}

		public override void StartGame () {
			base.StartGame();

			GM.OnRaceEvent += ProcessRaceEvent;
			GM.OnGameEvent += ProcessUIEvent;
			GM.Instance.SetMessageBox("MessageBoxRace");
			player.AI = AIMode.Stop;

			RaceManager.Instance.defCarPosition = carPosition;
			GM.Instance.Event(GameEventType.RACE, "Lobby");
		}

		public override void ExitGame () {
			base.ExitGame();
			GM.Instance.Event(GameEventType.RACE, "Stop");
		}

		void OnDisable() {
			GM.OnRaceEvent -= ProcessRaceEvent;
			GM.OnGameEvent -= ProcessUIEvent;
		}

		private void InitUI (bool flag, CameraManager.CMMode mode, string cameraSet, string camera = "") {
			CameraManager.Instance.Init(cameraSet, mode, player.car);
			// An empty camera name, as in the "Ready" case, selects Profile.driveCamera.
			CameraManager.Instance.SetCamera(camera.Length == 0 ? Profile.driveCamera : camera);
		}

		/**
		* PROCESS RACEMANAGER EVENT
		**/
		public void ProcessRaceEvent(string eventName, string data) {
			switch (eventName) {
				case "Start":
					break;
				case "Restart":
				case "Ready":
					this.InitUI(false, CameraManager.CMMode.Drive, "Race");
					gameCtrl.player.SetState(PlayerController.State.DRIVE);
					break;
				case "Stop":
					break;
				case "Lobby":
				case "Next":
				case "Cancel":
					this.InitUI(true, CameraManager.CMMode.Normal, this.lobbyCamera, "Panorama1");
					break;
			}
		}

		/**
		* PROCESS RACING USERINTERFACE EVENT
		**/
		public void ProcessUIEvent(string eventName, string data) {
			switch (eventName) {
				case "goto_garage":
					GM.Instance.Event(GameEventType.RACE, "Stop");
					// Only on Redland does the controller switch straight to garage mode; from any
					// other track the Redland level is loaded instead.
					if (RaceManager.Instance.TrackID == "Redland") {
						gameCtrl.SwitchMode(GameController.Mode.GARAGE);
					} else {
						GM.Instance.LoadLevel("Redland");
					}
					break;
			}
		}
	}
}
