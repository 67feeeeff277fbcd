/*
 * Drives the player's car from Rewired input on each ProcessInput call. Steering, accelerator and
 * brake axes are copied straight onto the car. Lights, ignition and horn respond only to button
 * edges. The car is looked up through GM.Instance.Player on every call rather than stored.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    public class GarageControl : IControl
    {
        private Rewired.Player input;

        private string steerAction = "Steering";
        private string accAction = "Accelerate";
        private string brakeAction = "Brake";
        private string ignitionAction = "Ignition";
        private string lightsAction = "Lights";
        private string hornAction = "Horn";

        public GarageControl(Rewired.Player playerInput)
        {
            this.input = playerInput;
        }

        public void SetProfile(string name)
        {
        }

        public void ProcessInput()
        {
            if (input == null)
                return;

            Vehicle.CarLogic car = GM.Instance.Player.car;

            if (car != null)
            {
                car.SteerAngle = input.GetAxis(steerAction);
                car.acceleration = input.GetAxis(accAction);
                car.brake = input.GetAxis(brakeAction);

                // Toggles only on the press edge, so holding the button does not flip the state
                // again.
                if (input.GetButtonDown(lightsAction))
                    car.lightSwitch = !car.lightSwitch;

                if (input.GetButtonDown(ignitionAction))
                    car.Ignition = !car.Ignition;

                // The horn stays on from press until release.
                if (input.GetButtonDown(hornAction))
                    car.hornSwitch = true;
                else if (input.GetButtonUp(hornAction))
                    car.hornSwitch = false;
            }
        }
    }
}
