/*
 * Runs the test car frame by frame through EngineLoop and checks each drivetrain stage by what it
 * leaves on the wheel colliders, the brakes and the car's frame records. PlayerCar hands the car
 * to the player so the ignition comes on without further calls. Roll stands in for physics and
 * pedals by forcing wheel rpm, body speed and an open clutch on every 0.02 s step. Tests that
 * change static settings (Steering.globalSensitivity, Profile.autoShifter, Profile.UseHShift,
 * Console.Error) restore them in finally blocks so later tests start from the defaults.
 */
using System;
using System.IO;
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>Ignition, starter and motor, then clutch, gearbox, differential, half axles and
	/// hubs to the wheel colliders; brakes, steering, shifting.</summary>
	public class DrivetrainTests : EngineTest
	{
		/// <summary>
		/// The gear enum values are cast to int because car.Gear takes an int.
		/// </summary>
		const int N = (int)GearBox.Gears.N, D1 = (int)GearBox.Gears.D1, D2 = (int)GearBox.Gears.D2;

		/// <summary>The player takes the car: CarAI's Player mode switches the ignition on.</summary>
		static CarLogic PlayerCar()
		{
			CarLogic car = TestCar.Build();
			car.Driver = GM.Instance.Player;
			car.AiMode = AIMode.Player;
			return car;
		}

		/// <summary>What the physics and the pedals would do: the wheels turn at wheelRpm, the car
		/// moves with them, the clutch pedal is up.</summary>
		static void Roll(CarLogic car, float wheelRpm, float seconds)
		{
			// The 0.001 margin keeps float accumulation from adding an extra step: 0.1 s gives
			// exactly five 0.02 s steps.
			for (float t = 0f; t < seconds - 0.001f; t += 0.02f)
			{
				foreach (Tire tire in car.tires) tire.WheelC.rpm = wheelRpm;
				// Body speed follows the wheels along z, for example 600 rpm gives 18.
				car.RigidBody.velocity = new Vector3(0f, 0f, wheelRpm * 0.03f);
				car.clutch = 0f;
				EngineLoop.Step(0.02f);
			}
		}

		[Fact]
		public void IgnitionStartsTheMotorWhichDrivesTheRearWheelsAsThePedalsAndWheelSay()
		{
			CarLogic car = PlayerCar();
			// Two seconds let the motor start and settle near its 600 rpm idle.
			EngineLoop.Run(2f);
			Assert.Equal(MotorState.Idle, car.motor.state);
			Assert.InRange(car.RPM, 590f, 610f);

			car.Gear = D1;
			// The shift into D1 takes about a second, as ManualShift shows, so it finishes before
			// the throttle opens.
			EngineLoop.Run(1.2f);
			car.acceleration = 1f;
			EngineLoop.Run(1f);
			Assert.Equal(D1, car.Gear);
			Assert.InRange(car.RPM, 2000f, 6000f);
			Assert.InRange(car.tires[2].WheelC.motorTorque, 20f, 300f);
			Assert.InRange(car.tires[3].WheelC.motorTorque, 20f, 300f);
			// The front tire's motor torque is exactly 1, while the rear pair carries the drive.
			Assert.Equal(1f, car.tires[0].WheelC.motorTorque);

			car.acceleration = 0f;
			car.brake = 1f;
			float sensitivity = Steering.globalSensitivity;
			// A fixed sensitivity of 1 makes the steer angles below repeatable.
			Steering.globalSensitivity = 1f;
			try
			{
				car.SteerAngle = 0.5f;
				EngineLoop.Run(1f);
			}
			finally
			{
				Steering.globalSensitivity = sensitivity;
			}
			Assert.Equal(625f, car.tires[0].WheelC.brakeTorque);
			Assert.Equal(600f, car.tires[2].WheelC.brakeTorque);
			// With SteerAngle 0.5 the two front wheels turn by different angles, 31 to 32 and 12
			// to 12.5 degrees.
			Assert.InRange(car.tires[1].WheelC.steerAngle, 31f, 32f);
			Assert.InRange(car.tires[0].WheelC.steerAngle, 12f, 12.5f);
		}
	
		[Fact]
		public void StarterDrawsItsRatedCurrentAsCrankingBegins()
		{
			CarLogic car = TestCar.Build();
			car.AiMode = AIMode.Stop;
			car.Ignition = true;
			EngineLoop.Step(0.02f);
			Assert.Equal(MotorState.Start, car.motor.state);
			// The starter draws its 150 A within the first 0.02 s step.
			Assert.InRange(car.newFrame.amperStarter, 149.9f, 150f);
		}

		[Fact]
		public void AutoShifterShiftsUpWithTheRevsAndDownAsTheyFall()
		{
			CarLogic car = PlayerCar();
			bool autoShifter = Profile.Instance.autoShifter;
			Profile.Instance.autoShifter = true;
			try
			{
				EngineLoop.Run(2f);
				car.acceleration = 1f;
				// With the throttle on, wheel rpm climbs from 0 to 600 in 20 rpm stages of 0.1 s
				// each, 3.1 s in all, which must lift the gear above D1.
				for (float w = 0f; w <= 600f; w += 20f) Roll(car, w, 0.1f);
				int top = car.Gear;
				Assert.True(top > D1);
				car.acceleration = 0f;
				// The highest gear is tracked through the descent as well, since the box may still
				// shift up early on; the final gear must end below it.
				for (float w = 600f; w >= 0f; w -= 20f)
				{
					Roll(car, w, 0.1f);
					top = Math.Max(top, car.Gear);
				}
				Assert.True(car.Gear < top);
			}
			finally
			{
				Profile.Instance.autoShifter = autoShifter;
			}
		}

		[Fact]
		public void ManualShiftTakesTheShiftTimeAndLeavesTheClutchToTheDriver()
		{
			CarLogic car = PlayerCar();
			EngineLoop.Run(2f);
			// In H-shift mode the driver works the clutch, which the test holds fully down.
			Profile.UseHShift = true;
			try
			{
				car.clutch = 1f;
				car.Gear = D1;
				Assert.True(car.gearBox.Shifting);
				// The shift is still running at 0.9 s and has finished by 1.1 s.
				EngineLoop.Run(0.9f);
				Assert.True(car.gearBox.Shifting);
				EngineLoop.Run(0.2f);
				Assert.False(car.gearBox.Shifting);
				Assert.Equal(2.97f, car.oldFrame.gearRatio);
				// The H-shifter leaves the clutch where the driver put it.
				Assert.Equal(1f, car.clutch);

				// Gear 9 is out of range, so the box stays in D1.
				car.Gear = 9;
				Assert.Equal(D1, car.gearBox.Gear);
				car.Gear = (int)GearBox.Gears.R;
				EngineLoop.Run(1.1f);
				Assert.True(car.reverseLightSwitch);
				// With a gearbox modifier of 0.4 the shift to D2 ends in neutral.
				car.gearBox.Modifier = 0.4f;
				car.Gear = D2;
				EngineLoop.Run(1.1f);
				Assert.Equal(N, car.gearBox.Gear);
			}
			finally
			{
				Profile.UseHShift = false;
			}
			// Back on the default shifter, a D1 shift ends with the clutch released to 0.
			car.gearBox.Modifier = 1f;
			car.Gear = D1;
			EngineLoop.Run(1.1f);
			Assert.Equal(0f, car.clutch);
		}

		[Fact]
		public void GearBoxWithoutSoundSourcesStillShifts()
		{
			CarLogic car = PlayerCar();
			// Both shift sounds are removed, and the shift must still reach D1's 2.97 ratio.
			car.gearBox.shiftSFX = null;
			car.gearBox.wrongShiftSFX = null;
			car.Gear = D1;
			EngineLoop.Run(1.1f);
			Assert.Equal(2.97f, car.oldFrame.gearRatio);
		}

		[Fact]
		public void FiveSpeedGearBoxShiftsIntoFifth()
		{
			CarLogic car = PlayerCar();
			// Seven ratios mean reverse, neutral and five forward gears, so Gear 6 is fifth at
			// 0.85; the captured error stream must stay empty.
			car.gearBox.gearRatios = new float[] { -3f, 0f, 3.2f, 2.1f, 1.45f, 1.1f, 0.85f };
			car.gearBox.shifter = new GameObject("Shifter");
			StringWriter log = new StringWriter();
			TextWriter stderr = Console.Error;
			Console.SetError(log);
			try
			{
				car.Gear = 6;
				EngineLoop.Run(1.2f);
			}
			finally
			{
				Console.SetError(stderr);
			}
			Assert.Equal(0.85f, car.oldFrame.gearRatio);
			Assert.Equal("", log.ToString());
		}

		[Fact]
		public void DelayedEventsWaitTheirDelayAndModeChangesAreSentAtOnce()
		{
			CarLogic car = TestCar.Build();
			car.AiMode = AIMode.Stop;
			// Ignition comes on after the 0.5 s delay: it is still off at 0.45 s and on by 0.55 s.
			car.DelayedIgnition(0.5f);
			Assert.False(car.Ignition);
			EngineLoop.Run(0.45f);
			Assert.False(car.Ignition);
			EngineLoop.Run(0.1f);
			Assert.True(car.Ignition);

			// The damage trigger starts inactive and is switched on one frame after the player
			// mode is set.
			GameObject damageZone = car.body.GetComponentInChildren<TriggerCollider>(true).gameObject;
			Assert.False(damageZone.activeSelf);
			car.Driver = GM.Instance.Player;
			car.AiMode = AIMode.Player;
			EngineLoop.Step(0.02f);
			Assert.True(damageZone.activeSelf);
		}

		[Fact]
		public void BrakesTakePedalHandbrakeAndLock()
		{
			CarLogic car = PlayerCar();
			// Half brake pedal with full handbrake gives 250 at the front and 1375 at the rear.
			car.brake = 0.5f;
			car.handBraking = 1f;
			EngineLoop.Step(0.02f);
			Assert.Equal(250f, car.brakes[0].brakeTorque);
			Assert.Equal(1375f, car.brakes[2].brakeTorque);
			Assert.True(car.brakeLightSwitch);
			car.brakes[0].Modifier = 0.5f;
			// The brake lock, with the front brake's modifier at 0.5, gives 1000 at the front and
			// turns the brake light off.
			car.brakeLock = true;
			EngineLoop.Step(0.02f);
			Assert.Equal(1000f, car.brakes[0].brakeTorque);
			Assert.False(car.brakeLightSwitch);
		}
	}
}
