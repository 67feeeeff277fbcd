/*
 * Runs free driving mode. StartGame subscribes to race, UI and car update events and shows the
 * garage door while the mechanic's garage slot is taken. When the player has a car, it may start a
 * random street race and uses the drive camera; without a car, the avatar is shown with the walk
 * camera. Race events add races, return to drive mode on Cancel or LeaveTrack, and replace the
 * current street race. UI events show friend dialogs and record discovered places, while car
 * updates, for the player's car only, show engine start and stop messages. OnDisable removes the
 * handlers that StartGame added.
 */
using UnityEngine;
using JALVIVIK.Vehicle;
using Rewired;
using JALVIVIK;

namespace JALVIVIK.DirtyRace
{
    public class Drive : Game
    {
        public GameObject garageDoor;
        public string[] streetRaces;

        public Transform[] alternativeCarPositions;

        StreetRace streetRace = null;

        public override void StartGame()
        {
            base.StartGame();
            streetRace = null;

            // These handlers are removed in OnDisable, not ExitGame, so they stay attached after
            // ExitGame until the object is disabled.
            GM.OnRaceEvent += ProcessRaceEvent;
            GM.OnUIEvent += ProcessUIEvent;
            CarLogic.OnUpdateEvent += ProcessCarUpdateEvent;

            if (garageDoor != null) {
                // The door is shown when the "garage" mechanic slot is occupied and hidden when it
                // is free.
                if (!ParkingManager.Instance.IsMechanicSlotFree("garage")) {
                    garageDoor.SetActive(true);
                } else {
                    garageDoor.SetActive(false);
                }

            }

            GM.Instance.SetMessageBox("MessageBoxDrive");

		   if (player.car != null) {

                if (streetRaces != null && streetRaces.Length > 0) {
					// Random.Range with int bounds excludes the upper bound, so i is always a
					// valid index into streetRaces.
					int i = UnityEngine.Random.Range(0, streetRaces.Length);
					GM.Instance.Event(GameEventType.RACE, "InitStreetRace", streetRaces[i]);
				}

                player.VisibleAvatar = false;
			    CameraManager.Instance.SetCamera(Profile.driveCamera);
		   } else  {

                player.VisibleAvatar = true;
			    CameraManager.Instance.SetCamera("Walk");

		   }

            player.AI = AIMode.Player;
        }

        public override void ExitGame()
        {
            base.ExitGame();

            if (garageDoor != null) {
                garageDoor.SetActive(false);
            }

			if (streetRace != null) {
				RaceManager.Instance.RemoveRace();
			}

            player.AI = AIMode.Stop;
        }

        private void OnDisable()
        {
            CarLogic.OnUpdateEvent -= ProcessCarUpdateEvent;

            GM.OnRaceEvent -= ProcessRaceEvent;
            GM.OnUIEvent -= ProcessUIEvent;
        }
        
        protected void ShowDash(bool flag) {
            if (player.car != null) {
                player.car.DashCanvas = flag;
            }
        }

        public void ProcessUIEvent(string eventName, string data)
        {
            switch (eventName) {
                case "StreetRaceFriend":

                    // Data has the form "speaker,dialogId"; anything that does not split into
                    // exactly two parts is ignored.
                    string[] strs = data.Split(new char[] {','});
                    if (strs.Length == 2) {
                        GM.Instance.Dialog(strs[0], strs[1], true, 0);
                    }
                    break;

                 case "DiscoverPlace":

                    // A place's dialog plays only on its first discovery, using the id "discover"
                    // plus the place name.
                    if (!Profile.Instance.IsDiscovered(data)) {
                        Profile.Instance.Discover(data);
                        GM.Instance.Dialog(player.Name, "discover" + data, true);
                    }
                    break;


            }
        }

        public void ProcessRaceEvent(string eventName, string data)
        {
            switch (eventName) {
                case "Freeride":
                    RaceManager.Instance.AddRace("Freeride");
                    break;

                case "Stop":
                    break;

                case "Cancel":
                case "LeaveTrack":
                    gameCtrl.SwitchMode(GameController.Mode.DRIVE, false, null, true);
                    break;

                case "InitStreetRace":

			        // Only one street race is kept: the previous one's object is destroyed before
			        // the new one is added.
			        if (streetRace != null) {
				        Destroy(streetRace.gameObject);
                    }

                    streetRace = (StreetRace)RaceManager.Instance.AddRace(data, false);
                    break;
            }
        }

        // Called when we receives update from a car.
        public void ProcessCarUpdateEvent(int carId, UpdateCommand command, float value, VComponent component, SubSystem subsystem)
        {

            // Is the car controlled by the player?
            if (player.car == null || player.car.Id != carId) {
                return;
            }

            switch (command) {
                // Car related update
                case UpdateCommand.Notify:
                    // For Notify commands, the float value carries an UpdateValue code.
                    switch ((UpdateValue)value) {
                        case UpdateValue.MotorStart:
                            GM.Instance.Message("message.car_started", 0f);
                            break;
                        case UpdateValue.MotorStop:
                            GM.Instance.Message("message.car_stoped", 0f);
                            break;
                        case UpdateValue.MotorNotStart:
                            GM.Instance.Message("message.car_not_start", 0f);
                            break;
                    }
                    break;
            }
        }
    }
}
