/*
 * Turns touch button presses and slider values into driving input for the player's car.
 * ProcessEvent routes "Down" and "Up" events to flag setters, and ProcessInput reads those flags
 * and writes steering, throttle, brake, gear and clutch to the car. Held controls keep their flags
 * until released; reset, camera, gear shift and clutch are cleared after the first ProcessInput
 * that acts on them. SetProfile picks one of three on-screen layouts and decides whether throttle
 * is automatic and whether slider axes replace the buttons.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    public sealed class TouchControl : IControl
    {
        /// <summary>
        /// Filled lazily by ProcessInput when it is still null.
        /// </summary>
        Driver player;

        bool touch_acceleration = false;
        bool touch_brake = false;
        bool touch_left = false;
        bool touch_right = false;
        bool touch_shiftup = false;
        bool touch_shiftdown = false;
        bool touch_clutch = false;
        bool touch_reset = false;
        bool touch_camera = false;

        public GameObject controllerA;
        public GameObject controllerB;
        public GameObject controllerC;
        /// <summary>
        /// Slider values are read only when useAxis is on.
        /// </summary>
        float horizontalValue = 0f;
        float verticalValue = 0f;
        float steering = 0f;

        public float steeringLimit = 1f;

        /// <summary>
        /// Only the "TouchB" profile turns this on.
        /// </summary>
        bool useAxis = false;

        private void OnEnable()
        {
            player = GM.Instance.Player;
        }

        private void DownEvent(string e)
        {
            switch (e)
            {
                case "Acceleration":
                    touch_acceleration = true;
                    break;

                case "Right":
                    touch_right = true;
                    break;

                case "Left":
                    touch_left = true;
                    break;

                case "Brake":
                    touch_brake = true;
                    break;

                case "ShiftDown":
                    touch_shiftdown = true;
                    break;

                case "ShiftUp":
                    touch_shiftup = true;
                    break;

                case "Clutch":
                    touch_clutch = true;
                    break;

                case "Reset":
                    touch_reset = true;
                    break;

                case "Camera":
                    touch_camera = true;
                    break;
            }
        }

        /// <summary>
        /// Besides releasing held flags, the profile and garage buttons act here, on release.
        /// </summary>
        private void UpEvent(string e)
        {
            switch (e)
            {
                case "Acceleration":
                    touch_acceleration = false;
                    break;

                case "Right":
                    touch_right = false;
                    break;

                case "Left":
                    touch_left = false;
                    break;

                case "Brake":
                    touch_brake = false;
                    break;

                case "ShiftDown":
                    touch_shiftdown = false;
                    break;

                case "ShiftUp":
                    touch_shiftup = false;
                    break;

                case "Clutch":
                    touch_clutch = false;
                    break;

                case "Reset":
                    touch_reset = false;
                    break;

                case "Camera":
                    touch_camera = false;
                    break;

                case "ControllerA":
                    SetProfile("TouchA");
                    break;

                case "ControllerB":
                    SetProfile("TouchB");
                    break;

                case "ControllerC":
                    SetProfile("TouchC");
                    break;

                case "Garage":
                    GM.Instance.LoadLevel("Redland");
                    break;
            }
        }

        /// <summary>
        /// Shows one layout object and hides the other two; an unknown name changes nothing. The
        /// player's controller and all three layout objects must be set.
        /// </summary>
        public void SetProfile(string name)
        {
            PlayerController pc = GM.Instance.Player.controller;
            switch (name)
            {
                case "TouchA":
                    controllerA.SetActive(true);
                    controllerB.SetActive(false);
                    controllerC.SetActive(false);
                    pc.autoAcceleration = false;
                    useAxis = false;
                    break;

                case "TouchB":
                    controllerA.SetActive(false);
                    controllerB.SetActive(true);
                    controllerC.SetActive(false);
                    pc.autoAcceleration = false;
                    useAxis = true;
                    break;

                case "TouchC":
                    controllerA.SetActive(false);
                    controllerB.SetActive(false);
                    controllerC.SetActive(true);
                    pc.autoAcceleration = true;
                    useAxis = false;
                    break;
            }
        }

        private void HorizontalSlider(float val)
        {
            horizontalValue = val;
        }

        private void VerticalSlider(float val)
        {
            verticalValue = val;
        }

        public void ProcessEvent(string type, string eventName)
        {
            // Any type other than "Down" or "Up" is ignored.
            if (type == "Down")
            {
                DownEvent(eventName);
            }
            else if (type == "Up")
            {
                UpEvent(eventName);
            }
        }

        public void ProcessInput()
        {
            // Does nothing until the game has a player with a car.
            if (GM.Instance.Player == null)
            {
                return;
            }
            if (player == null)
            {
                player = GM.Instance.Player;
            }

            if (player.car == null)
            {
                return;
            }

            // steering
            float steerAngle = 0f;
            if (!useAxis)
            {
                // Left wins when both buttons are held.
                if (touch_left)
                    steerAngle = -1f;
                else if (touch_right)
                    steerAngle = 1f;
            }
            else
            {
                steerAngle = horizontalValue;
            }

            steering = steerAngle;
            player.car.SteerAngle = steering;
            // Reads back the value the car kept, so steering holds what the car actually applied.
            steering = player.car.SteerAngle;

            // acceleration
            if (!player.controller.autoAcceleration)
            {
                if (!useAxis)
                {
                    player.car.acceleration = touch_acceleration ? 1f : 0f;
                }
                else
                {
                    player.car.acceleration = verticalValue;
                }
            }
            else
            {
                // In automatic mode the throttle stays full unless braking. A gear of 0, which the
                // brake branch sets, is raised to 2 once the brake is released.
                if (!touch_brake)
                {
                    player.car.acceleration = 1f;
                    if (player.car.Gear == 0)
                    {
                        player.car.Gear = 2;
                    }
                }
            }

            // brake
            if (touch_brake)
            {
                // Above speed 10 in a gear above 1, the car brakes lightly with no throttle.
                // Otherwise it drops to gear 0 with full throttle. For example, speed 25 in gear 3
                // gives brake 0.01, while speed 8 gives gear 0.
                if (player.car.speed>10f && player.car.Gear>1)
                {
                    player.car.brake = 0.01f;
                    player.car.acceleration = 0f;
                }
                else
                {
                    player.car.Gear = 0;
                    player.car.brake = 0f;
                    player.car.acceleration = 1f;
                }
            }
            else
            {
                player.car.brake = 0f;
            }

            // reset
            if (touch_reset)
            {
                player.car.isResetPosition = true;
                touch_reset = false;
            }

            // camera
            if (touch_camera)
            {
                CameraManager.Instance.NextCamera(true);
                touch_camera = false;
            }

            // shift gear
            if (touch_shiftup)
            {
                // If both shifts are flagged, up goes first and down stays flagged for the next
                // call.
                player.car.Gear += 1;
                touch_shiftup = false;
            }
            else if (touch_shiftdown)
            {
                player.car.Gear -= 1;
                touch_shiftdown = false;
            }

            // clutch
            if (touch_clutch)
            {
                // A tap engages the clutch for one call only; the next call without the flag sets
                // it back to 0.
                if (player.car.clutch == 0f)
                {
                    player.car.clutch = 1f;
                }
                touch_clutch = false;
            }
            else
            {
                player.car.clutch = 0f;
            }
        }
    }
}
