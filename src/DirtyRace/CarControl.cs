/*
 * Turns a Rewired player's actions into car controls each frame, while the driver is in Player or
 * Ready mode. ProcessInput first decides whether steering comes from a joystick-like or a
 * keyboard-like source and sets the shared steering sensitivity and gamma to match. It then either
 * passes the axes straight through or smooths them over frames for keyboard. After that it handles
 * clutch, handbrake, gears, lights, horn, ignition, camera sets and look directions. The gearbox
 * is fetched once in the constructor and is used to damp throttle during shifts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rewired;
using UnityEngine;
using JALVIVIK.Vehicle;


namespace JALVIVIK.DirtyRace {

	public class CarControl: IControl {
		public enum ControllerType { Keyboard, Joystick }
		public InfoPanel infoPanel;
		ControllerType currentController;
		public ControllerType CurrentController {
			get { return currentController; }
		}

		Driver driver;
		Player input;

		string steerAction = "Steering";
		string accAction = "Accelerate";
		string brakeAction = "Brake";
		string handbrakeAction = "Handbrake";
		string ignitionAction = "Ignition";
		string gearUpAction = "GearUp";
		string gearDownAction = "GearDown";
		string clutchAction = "Clutch";
		string hornAction = "Horn";
		string resetAction = "Reset";
		string nextDriverAction = "NextDriver";
		string driveCameraAction = "DriveCamera";
		string toggleTVCam = "TVCam";
		string toggleHeliCam = "HeliCam";
		string lightsAction = "Lights";
		string lookBackAction = "LookBack";
		string lookLeftAction = "LookLeft";
		string lookRightAction = "LookRight";
		string gearRAction = "GearR";
		string gearNAction = "GearN";
		string gearD1Action = "GearD1";
		string gearD2Action = "GearD2";
		string gearD3Action = "GearD3";
		string gearD4Action = "GearD4";
		string gearD5Action = "GearD5";
		string gearD6Action = "GearD6";

		JALVIVIK.Vehicle.GearBox gBox;

		public CarControl (Player playerInput, Driver carDriver) {
			driver = carDriver;
			input = playerInput;
			if (driver.car) {
				gBox = (JALVIVIK.Vehicle.GearBox)driver.car.Get ("GearBox");
			}
		}

		public void SetProfile (string name) {}

		

		/// <summary>
		/// Keyboard steering state carried between frames, clamped to [-1, 1] and written to
		/// SteerAngle.
		/// </summary>
		float steeringActivitiy;

		public void ProcessInput () {
			if (driver == null)
				return;
			JALVIVIK.Vehicle.CarLogic car = driver.car;
			if (car == null) return;
            if (car.gameObject.activeSelf == false)
                return;
			if (input == null) return;
			if (driver.AI != AIMode.Player && driver.AI != AIMode.Ready) return;
			// Set control profile 
			IList<InputActionSourceData> source = input.GetCurrentInputSources (steerAction);
			// With exactly one source, that source decides; with several, the last one of a known
			// type wins; with none, the previous frame's choice is kept.
			if (source.Count == 1) {
				if (source[0].controllerType == Rewired.ControllerType.Joystick
				    || source[0].controllerType == Rewired.ControllerType.Custom) {
					currentController = ControllerType.Joystick;
				} else {
					currentController = ControllerType.Keyboard;
				}
			}
			else if (source.Count > 1)
				foreach (var item in source) {
					switch (item.controllerType) {
                        case Rewired.ControllerType.Joystick:
                        case Rewired.ControllerType.Custom:
                            currentController = ControllerType.Joystick;
						break;
                        case Rewired.ControllerType.Keyboard:
                        case Rewired.ControllerType.Mouse:
                            currentController = ControllerType.Keyboard;
						break;
					}
				}
			// set car control
			if (currentController == ControllerType.Joystick) {
				DirtyRace.Profile.SteeringSensitivity = Profile.JoystickSensitivity;
				DirtyRace.Profile.SteeringGamma = Profile.JoystickGamma;
			} else {
				DirtyRace.Profile.SteeringSensitivity = Profile.KeyboardSensitivity;
				DirtyRace.Profile.SteeringGamma = Profile.KeyboardGamma;
			}
			// Analog path: axes pass through, with Abs applied to the pedals.
			if (currentController != ControllerType.Keyboard) {
				car.SteerAngle = input.GetAxis (steerAction);
				car.acceleration = Mathf.Abs (input.GetAxis (accAction));
				car.brake = Mathf.Abs (input.GetAxis (brakeAction));
				car.acceleration = Mathf.Abs (input.GetAxis (accAction));
			} else {
				// smooth steering
				float steer = input.GetAxis (steerAction);
				// Releasing the key decays steering by 15% per frame: 1.0 becomes 0.85, then about
				// 0.72.
				if (steer == 0)
					steeringActivitiy *= 0.85f;
				else {
					// Steering normally grows by 0.02 per frame at full key; once the wheel is
					// past 0.2 and the key points the other way, the step becomes 0.85, so 0.5
					// with steer -1 lands at -0.35 in one frame.
					float loosden = 0.02f;
					if (Mathf.Abs (car.SteerAngle) > 0.2f) {
						if (steeringActivitiy > 0 && steer < 0
						    || steeringActivitiy < 0 && steer > 0) {
							loosden = 0.85f;
						}
					}
					steeringActivitiy += steer * loosden;
				}	
				steeringActivitiy = Mathf.Clamp (steeringActivitiy, -1f, 1f);
				car.SteerAngle = steeringActivitiy;
				// smooth acceleration
				float acc = Mathf.Abs (input.GetAxis (accAction));
				// Easing off lowers acceleration by (1 - acc) * 0.2 per frame, so a full release
				// drops it 0.2 per frame; pressing raises it by acc * 0.1 per frame.
				if (acc < car.acceleration) {
					car.acceleration -= (1 - acc) * 0.2f;
				} else if (acc > car.acceleration) {
					car.acceleration += acc * 0.1f;
				}
				car.acceleration = Mathf.Clamp01 (car.acceleration);
				// smooth break
				float bk = Mathf.Abs (input.GetAxis (brakeAction));
				// Brake falls at once to the input on release, but builds only by bk * 0.05 per
				// frame while pressed.
				if (bk < car.brake) {
					car.brake = bk;
				} else if (bk > car.brake) {
					car.brake += bk * 0.05f;
				}
			}
			// In Ready the clutch is held fully in and the reset button is not read.
			if (car.AiMode != AIMode.Ready) {
			    car.clutch = Mathf.Abs (input.GetAxis (clutchAction));
			    car.isResetPosition = input.GetButtonDown (resetAction);
			} else {
				car.clutch = 1;
			}
			float HB = input.GetAxis (handbrakeAction);
			car.handBraking = HB;
			if(HB > 0 && !DirtyRace.Profile.UseHShift) {
				car.clutch = 1;
			}
			// With the H-shifter, the gear follows whichever gate button is held, checked from R
			// through D6: R gives 0 and D1 to D6 give 2 to 7. With no button held it sets 1, which
			// the N button also sets in sequential mode.
			if (Profile.UseHShift) {
				if (input.GetButton (gearRAction)) {
					car.Gear = 0;
				} else if (input.GetButton (gearD1Action)) {
					car.Gear = 2;
				} else if (input.GetButton (gearD2Action)) {
					car.Gear = 3;
				} else if (input.GetButton (gearD3Action)) {
					car.Gear = 4;
				} else if (input.GetButton (gearD4Action)) {
					car.Gear = 5;
				} else if (input.GetButton (gearD5Action)) {
					car.Gear = 6;
				} else if (input.GetButton (gearD6Action)) {
					car.Gear = 7;
				} else {
					car.Gear = 1;
				}
			} else if (input.GetButton (gearNAction)) {
				car.Gear = 1;
			}
			// Lights
			if (input.GetButtonDown (lightsAction)) {
			    car.lightSwitch = !car.lightSwitch;
			}
			// Horn
			if (input.GetButtonDown (hornAction)) {
			    car.hornSwitch = true;
			} else if (input.GetButtonUp (hornAction)) {
			    car.hornSwitch = false;
			}
			
			// Gear up and down
			if (car.ShiftAllowed) {
				if (input.GetButtonDown (gearUpAction)) {
				    car.Gear++;
				} else if (input.GetButtonDown (gearDownAction)) {
				    car.Gear--;
				}
			}
			// While the gearbox reports a shift outside Ready, sequential mode cuts throttle to
			// 20%.
			if (gBox && gBox.Shifting && car.AiMode != AIMode.Ready) {
				if (!DirtyRace.Profile.UseHShift) {
					car.acceleration *= 0.2f;
				}
			}
			// Ignition
			if (input.GetButtonDown (ignitionAction)) {
			    car.Ignition = !car.Ignition;
			}
			// Camera
			CameraManager camManager = CameraManager.Instance;
			// Each camera button cycles within its set if that set is already active; otherwise it
			// switches to that set in Drive mode. The TV set is reachable only in RACE mode.
			if (input.GetButtonDown (driveCameraAction)) {
				if (camManager.CameraSet == "Race") {
					camManager.NextCamButtonPressed ();
				} else {
					camManager.Init ("Race", CameraManager.CMMode.Drive);
				}
			} else if (input.GetButtonDown (toggleHeliCam)) {
				if (camManager.CameraSet == "Heli") {
					camManager.NextCamButtonPressed ();
				} else {
					camManager.Init ("Heli", CameraManager.CMMode.Drive);
				}
			} else if (input.GetButtonDown (toggleTVCam) && GM.Instance.gameController.ActiveMode == GameController.Mode.RACE) {
				if (camManager.CameraSet == "TV") {
					camManager.NextCamButtonPressed ();
				} else {
					camManager.Init ("TV", CameraManager.CMMode.Drive);
				}
			}
			if (input.GetButtonDown (nextDriverAction)) {
				RaceManager.Instance.NextDriverCamera ();
			}
			float l = input.GetAxis (lookLeftAction);
			float r = input.GetAxis (lookRightAction);
			float b = input.GetAxis (lookBackAction);
			// Look-back needs 0.6 of its axis; the cockpit branch resets to Forward only while
			// look-back is below that.
			if (b >= 0.6f) {
				camManager.SetCameraDirection ("Backward");
			}
			// In a Drive-mode cockpit camera on a car with an interior, left and right turn the
			// head by the axis amount, and right wins when both pass 0.3. Elsewhere they pick a
			// side view, and left wins.
			if (camManager.Cmmode == CameraManager.CMMode.Drive &&
				camManager.ActiveCamera.name.Contains ("Cockpit") &&
				camManager.Car != null && camManager.Car.hasInterior) {
				if (l >= 0.3f) { //左看
					camManager.headAngle = -l;
				}
				if (r >= 0.3f) { //向右看
					camManager.headAngle = r;
				}
				if (r < 0.3f && l < 0.3f) { //两者都不触发时，重置角度
					camManager.headAngle = 0;
				}
				if (b < 0.6f) {
					camManager.SetCameraDirection ("Forward");
				}
			} else if (l >= 0.3f || r >= 0.3f) {
				//设置侧视镜
				if (l >= 0.3f) {
					camManager.SetCameraDirection ("Left");
				} else {
					camManager.SetCameraDirection ("Right");
				}
			} else if (b < 0.6f) {
				camManager.SetCameraDirection ("Forward");
			}
		}
	}
}
