/*
 * Polls Unity's legacy Input manager each frame and writes steering, pedals, handbrake, clutch and
 * gear changes into the car of GM.Instance.Player. It also handles key presses that reset the car
 * or cycle cameras. ProcessEvent and SetProfile are empty.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace {
	public class AxisControl : IControl {

		Driver player;
		float steering;
		public GameObject controllerA;
		public GameObject controllerB;
		public InfoPanel infoPanel;

		public string moveAxis = "Vertical";
		public string turnAxis = "Horizontal";
		public float keyDelay = 0.2f;
	
		string controllerReset = "joystick button 10";
		string controllerCamera = "joystick button 9";
		bool gearSwitchFlag;//防止拨杆换挡拨动过多

		public void ProcessEvent (string type, string eventName) {
		}

		public void SetProfile (string name) {
		}

		public void ProcessInput () {

            if (GM.Instance.Player == null) return;
            // The driver is cached the first time one is found and is not replaced later, while
            // the activity check below reads GM.Instance.Player directly.
            if (player == null) player = GM.Instance.Player;
            if (player.car == null) return;
            if (GM.Instance.Player.car.gameObject.activeSelf == false)
                return;

			float ax = Input.GetAxis (turnAxis);
			steering = ax;
			player.car.SteerAngle = steering;
			player.car.acceleration = Input.GetAxis (moveAxis);
            // A single vertical axis drives both pedals: -0.6 becomes brake 0.6 with acceleration
            // 0, while 0.6 stays as acceleration with brake 0.
            if(player.car.acceleration < 0)
            {
                player.car.brake = -player.car.acceleration;
                player.car.acceleration = 0;
            }else
            {
                player.car.brake = 0;
            }
			player.car.handBraking = Input.GetAxisRaw ("Fire7");
            
            // GetKey is true on every frame that R is held, so reset is requested repeatedly; the
            // joystick button fires only on release.
            if(Input.GetKeyUp (controllerReset) || Input.GetKey (KeyCode.R))
            {
                player.car.isResetPosition = true;
            }
			if (Input.GetKeyUp (controllerCamera) || Input.GetKeyUp (KeyCode.C)) {
				CameraManager.Instance.NextCamButtonPressed ();
			}
			if (Input.GetKeyUp (KeyCode.V)) {
				RaceManager.Instance.NextDriverCamera ();
			}
            if (player.car.ShiftAllowed)
            {
                float v = Input.GetAxis("GearShift");
				// gearSwitchFlag latches after one shift, so holding the lever shifts once; the
				// axis must return to exactly 0 before the next shift.
				if (v > 0 && !gearSwitchFlag) {
					player.car.Gear++;
					gearSwitchFlag = true;
				} else if (v < 0 && !gearSwitchFlag) {
					player.car.Gear--;
					gearSwitchFlag = true;
				} else if (v == 0) {
					gearSwitchFlag = false;
				}
			}
			player.car.clutch = Input.GetAxisRaw ("Clutch");
		}
	}
}
