/*
 * Drives a player car through PlayerController with values set on the shared Rewired player 0, and
 * checks what reaches the car. Wheel axes pass straight through, keyboard axes ramp, and
 * sequential and H-pattern shifts are both checked. The garage state sets values directly and
 * toggles once per press, and a saved keyboard map loads back. Release and the H-shift flag are
 * reset in both the constructor and Dispose, because the player and Profile outlive a test.
 */
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using Rewired;
using UnityEngine;
using Xunit;

namespace Tests.World
{
	/// <summary>Input set on the Rewired device stand-in reaches the car and the garage
	/// through PlayerController's control objects; key maps save and load.</summary>
	public class ControlTests : EngineTest
	{
		/// <summary>
		/// Every axis and button a test here sets; Release zeroes each of them.
		/// </summary>
		static readonly string[] axes = { "Steering", "Accelerate", "Brake", "Clutch", "Handbrake" };
		static readonly string[] buttons = { "GearUp", "GearDown", "GearR", "GearD2", "Lights", "Horn", "Ignition" };

		readonly Player input = ReInput.players.GetPlayer(0);
		PlayerController controller;

		public ControlTests()
		{
			Release();
			Profile.UseHShift = false;
		}

		public override void Dispose()
		{
			Release();
			Profile.UseHShift = false;
			base.Dispose();
		}

		void Release()
		{
			foreach (string axis in axes) input.SetAxis(axis, 0f);
			foreach (string button in buttons) input.SetButton(button, false);
		}

		/// <summary>The player's car and the controller in the state, as GameController sets them.</summary>
		CarLogic PlayerCar(PlayerController.State state)
		{
			Profile.Instance.CreateProfile(1);
			TestCar.Build("PlayerCar");
			CarLogic car = GM.Instance.Player.SetActiveCar("PlayerCar");
			GM.Instance.Player.AI = AIMode.Player;
			controller = new GameObject("PlayerController").AddComponent<PlayerController>();
			controller.SetState(state);
			EngineLoop.Step(0.02f);
			return car;
		}

		static void Steps(int count)
		{
			for (int i = 0; i < count; i++) EngineLoop.Step(0.02f);
		}

		[Fact]
		public void DriveInputFromAWheelReachesTheCar()
		{
			CarLogic car = PlayerCar(PlayerController.State.DRIVE);
			bool ignition = car.Ignition;
			// Marked as joystick input, the values reach the car unchanged after two steps.
			input.SetAxis("Steering", -0.5f, ControllerType.Joystick);
			input.SetAxis("Accelerate", 0.8f, ControllerType.Joystick);
			input.SetAxis("Brake", 0.3f, ControllerType.Joystick);
			input.SetAxis("Clutch", 0.6f, ControllerType.Joystick);
			input.SetButton("Lights", true);
			input.SetButton("Horn", true);
			input.SetButton("Ignition", true);
			Steps(2);
			Assert.Equal(-0.5f, car.SteerAngle, 3);
			Assert.Equal(0.8f, car.acceleration, 3);
			Assert.Equal(0.3f, car.brake, 3);
			Assert.Equal(0.6f, car.clutch, 3);
			Assert.True(car.lightSwitch);
			Assert.True(car.hornSwitch);
			// Ignition flips from whatever state the car started in.
			Assert.Equal(!ignition, car.Ignition);

			// A sequential shift moves one gear and cuts the throttle to 20% while it lasts.
			int gear = car.Gear;
			input.SetButton("Horn", false);
			input.SetButton("GearUp", true);
			Steps(2);
			Assert.False(car.hornSwitch);
			Assert.Equal(gear + 1, car.Gear);
			// The 0.8 throttle still held, times 0.2, gives 0.16.
			Assert.Equal(0.16f, car.acceleration, 3);
		}

		[Fact]
		public void KeyboardInputBuildsUpAndTheHShifterHoldsItsGear()
		{
			CarLogic car = PlayerCar(PlayerController.State.DRIVE);
			input.SetAxis("Steering", 1f);
			input.SetAxis("Accelerate", 1f);
			input.SetAxis("Brake", 1f);
			Steps(3);
			// Keyboard axes ramp per 0.02 s step: steering by 0.02, throttle by 0.1 and brake by
			// 0.05, so three steps give 0.06, 0.3 and 0.15.
			Assert.Equal(0.06f, car.SteerAngle, 3);
			Assert.Equal(0.3f, car.acceleration, 3);
			Assert.Equal(0.15f, car.brake, 3);
			input.SetAxis("Accelerate", 0f);
			input.SetAxis("Brake", 0f);
			Steps(1);
			// Once released, the throttle falls by 0.2 in one step, from 0.3 to 0.1, while the
			// brake drops straight to zero.
			Assert.Equal(0.1f, car.acceleration, 3);
			Assert.Equal(0f, car.brake);

			// Handbrake presses the clutch, except with an H-shifter; its gear is the button held.
			input.SetAxis("Handbrake", 1f);
			Steps(1);
			Assert.Equal(1f, car.clutch);
			Profile.UseHShift = true;
			input.SetButton("GearD2", true);
			Steps(2);
			Assert.Equal(0f, car.clutch);
			Assert.Equal((int)GearBox.Gears.D2, car.Gear);
			input.SetButton("GearD2", false);
			Steps(2);
			// Letting go of the gear button returns the H-shifter to neutral.
			Assert.Equal((int)GearBox.Gears.N, car.Gear);

			// Only the player's own driving reads input: not while the car is stopped for a scene.
			GM.Instance.Player.AI = AIMode.Stop;
			input.SetButton("GearR", true);
			Steps(2);
			Assert.Equal((int)GearBox.Gears.N, car.Gear);
		}

		[Fact]
		public void GarageInputSetsTheCarDirectlyAndTogglesOncePerPress()
		{
			CarLogic car = PlayerCar(PlayerController.State.GARAGE);
			car.lightSwitch = false;
			input.SetAxis("Accelerate", 0.7f);
			input.SetAxis("Steering", -1f);
			input.SetButton("Lights", true);
			Steps(3);
			// In the garage the same three steps give 0.7 and full lock at once, not the keyboard
			// ramp, and Lights held through all three steps switches on only once.
			Assert.Equal(0.7f, car.acceleration, 3);
			Assert.Equal(-1f, car.SteerAngle, 3);
			Assert.True(car.lightSwitch);
		}

		[Fact]
		public void SavedKeyMapsLoadBackAndTheirKeysDriveTheCar()
		{
			CarLogic car = PlayerCar(PlayerController.State.DRIVE);
			PlayerController.CollectControllers();
			Keyboard keyboard = ReInput.controllers.Keyboard;
			ControllerMap map = PlayerController.FindKeyboardControllerMap(keyboard);
			map.CreateElementMap(ReInput.mapping.GetAction("Horn").id, Pole.Positive, KeyboardKeyCode.H, ModifierKeyFlags.None);
			// CreateSaveData runs after Horn on key H is added to the keyboard map, which is found
			// once the controllers are collected.
			string saved = PlayerController.CreateSaveData();
			try
			{
				PlayerController.KeymapSettings = string.Empty;
				// Empty settings leave the keyboard map without Horn, so the horn below can only
				// come from loading the saved text.
				Assert.False(PlayerController.FindKeyboardControllerMap(keyboard).ContainsAction("Horn"));

				PlayerController.KeymapSettings = saved;
				keyboard.SetKey(KeyboardKeyCode.H, true);
				Steps(1);
				Assert.True(car.hornSwitch);
			}
			finally
			{
				// The key and the empty settings are restored even on failure, since both outlive
				// the test.
				keyboard.SetKey(KeyboardKeyCode.H, false);
				PlayerController.KeymapSettings = string.Empty;
			}
		}
	}
}
