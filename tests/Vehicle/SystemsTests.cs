/*
 * Runs the test car's fuel, oil, water, electric, cooling and lighting parts through EngineLoop
 * and checks their values step by step. RegisterPrefabs adds the parts the base car lacks: the fan
 * and headlight get a current draw, and the lights get a glass renderer and a Light on their Lamp
 * child. Install creates a part by type and attaches it to a parent's mount by serial, and each
 * test then calls car.Init so the car takes the new parts in. Tests set temperatures, switches,
 * fuses and fluid amounts directly and read the parts back after a step.
 */
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>Fuel, oil, water, electrics, cooling and lights, step by step.</summary>
	public class SystemsTests : EngineTest
	{
		/// <summary>The electric and cooling parts the test car lacks, as prefabs.</summary>
		static void RegisterPrefabs()
		{
			// The generator prefab carries a DriveBeltMount child so a drive belt can attach to
			// it.
			TestCar.Register(TestCar.Prefab<Generator>("Generator", VComponent.Generator, SubSystem.Electric, 120f, 6f, "DriveBeltMount"));
			TestCar.Register(TestCar.Prefab<DriveBelt>("DriveBelt", VComponent.DriveBelt, SubSystem.Electric, 20f, 1f));
			TestCar.Register(TestCar.Prefab<Fusebox>("Fusebox", VComponent.Fusebox, SubSystem.Electric, 50f, 1f));
			TestCar.Register(TestCar.Prefab<Thermostat>("Thermostat", VComponent.Thermostat, SubSystem.Cooling, 30f, 1f));
			Fan fan = TestCar.Prefab<Fan>("Fan", VComponent.Fan, SubSystem.Cooling, 60f, 2f);
			fan.requiredAmper = 10f;
			TestCar.Register(fan);
			// The Lamp child is where the test adds the headlight's Light.
			HeadLight head = TestCar.Prefab<HeadLight>("HeadLight", VComponent.HeadLight, SubSystem.Electric, 40f, 1f, "Lamp");
			head.requiredAmper = 5f;
			head.glass = head.gameObject.AddComponent<MeshRenderer>();
			head.glass.material = TestCar.Asset<Material>("Glass");
			head.lightsource = head.transform.Find("Lamp").gameObject.AddComponent<Light>();
			TestCar.Register(head);
			TailLight tail = TestCar.Prefab<TailLight>("TailLight", VComponent.TailLight, SubSystem.Electric, 30f, 1f, "Lamp");
			tail.redGlass = tail.gameObject.AddComponent<MeshRenderer>();
			tail.redGlass.material = TestCar.Asset<Material>("RedGlass");
			tail.lightsource = tail.transform.Find("Lamp").gameObject.AddComponent<Light>();
			TestCar.Register(tail);
		}

		/// <summary>Fits a bought part as the garage does (Attach to its parent's mount); the caller inits the car again.</summary>
		static VComp Install(string type, VComp parent, string mount)
		{
			VComp part = VFactory.Instance.CreatePart(type, type, "Walea");
			// The part is attached only by its parent's serial and mount name; the car counts it
			// once Init runs again.
			part.Attach(parent.serial, mount);
			return part;
		}

		[Fact]
		public void IdlingMotorBurnsFuelWarmsUpAndItsGeneratorChargesTheBattery()
		{
			RegisterPrefabs();
			CarLogic car = TestCar.Build();
			Battery battery = (Battery)car.Get("Battery");
			// Starting at half charge, 12 s of idling with no generator draws the battery down
			// slightly while fuel barely drops.
			battery.ChargeLevel = 0.5f;
			car.Driver = GM.Instance.Player;
			car.AiMode = AIMode.Player;
			EngineLoop.Run(12f);

			Assert.Equal(MotorState.Idle, car.motor.state);
			Assert.InRange(car.fuel.Amount, 29.998f, 29.9995f);
			Assert.InRange(car.motor.temperature, 41f, 42f);
			Assert.InRange(car.water.Temperature, 40.5f, car.motor.temperature);
			Assert.InRange(battery.ChargeLevel, 0.49f, 0.498f);

			Install("Generator", car.motor, "GeneratorMount");
			Install("DriveBelt", car.Get("Generator"), "DriveBeltMount");
			car.Init();
			// Ignition is set again after Init, before the charging run.
			car.Ignition = true;
			EngineLoop.Run(3f);
			// Charge is sampled after 3 s so the rise is measured over the following 10 s.
			float level = battery.ChargeLevel;
			EngineLoop.Run(10f);
			Assert.InRange(((Generator)car.Get("Generator")).Amper, 29f, 30f);
			Assert.True(battery.ChargeLevel > level);
		}

		[Fact]
		public void SlightlyWornMotorWarmsUpAsANewOne()
		{
			CarLogic car = TestCar.Build();
			// A modifier of 0.99 must warm the motor into the same 41 to 42 range as a new one.
			car.motor.Modifier = 0.99f;
			car.Driver = GM.Instance.Player;
			car.AiMode = AIMode.Player;
			EngineLoop.Run(12f);
			Assert.Equal(MotorState.Idle, car.motor.state);
			Assert.InRange(car.motor.temperature, 41f, 42f);
		}

		[Fact]
		public void ThermostatOpensAndFanRunsWithTheCoolantTemperatureWhileTheirFuseHolds()
		{
			RegisterPrefabs();
			CarLogic car = TestCar.Build();
			VComp radiator = car.Get("Radiator");
			Thermostat thermostat = (Thermostat)Install("Thermostat", radiator, "ThermostatMount");
			Fan fan = (Fan)Install("Fan", radiator, "FanMount");
			Fusebox fusebox = (Fusebox)Install("Fusebox", car.body, "FuseboxMount");
			car.Init();

			// Sets the coolant temperature, runs one frame, and returns the thermostat and fan
			// states.
			bool[] Step(float temperature)
			{
				car.water.Temperature = temperature;
				EngineLoop.Step(0.02f);
				return new[] { thermostat.SwitchedOn, fan.SwitchedOn };
			}
			// The thermostat opens by 90 and the fan starts by 97; both stay on at 91 and both are
			// off again at 84.
			Assert.Equal(new[] { false, false }, Step(80f));
			Assert.Equal(new[] { true, false }, Step(90f));
			Assert.Equal(new[] { true, true }, Step(97f));
			Assert.Equal(new[] { true, true }, Step(91f));
			Assert.Equal(new[] { false, false }, Step(84f));
			Step(97f);
			// With the fan running at 97, pulling its fuse leaves the fan off at 91 while the
			// thermostat stays open.
			fusebox.FanFuse = false;
			Assert.Equal(new[] { true, false }, Step(91f));
		}

		[Fact]
		public void LightsFollowTheirSwitchesAndFuses()
		{
			RegisterPrefabs();
			CarLogic car = TestCar.Build();
			HeadLight head = (HeadLight)Install("HeadLight", car.body, "HeadLightMountL");
			TailLight tail = (TailLight)Install("TailLight", car.body, "TailLightMountL");
			Fusebox fusebox = (Fusebox)Install("Fusebox", car.body, "FuseboxMount");
			car.Init();
			car.Driver = GM.Instance.Player;
			car.AiMode = AIMode.Player;
			EngineLoop.Step(0.02f);
			// Lights stay dark until the light switch is on.
			Assert.Equal(0f, head.lightsource.intensity);

			car.lightSwitch = true;
			EngineLoop.Step(0.02f);
			Assert.Equal(0.8f, head.lightsource.intensity, 5);
			Assert.Equal(0.2f, tail.lightsource.intensity, 5);
			// The brake pedal doubles the tail light from 0.2 to 0.4.
			car.brake = 1f;
			EngineLoop.Step(0.02f);
			Assert.Equal(0.4f, tail.lightsource.intensity, 5);

			fusebox.HeadLightFuse = false;
			EngineLoop.Step(0.02f);
			Assert.Equal(0f, head.lightsource.intensity);
			// With the headlight fuse pulled, the modifier falls by one seventh, and the repair
			// cost is the fusebox's 50 times that seventh times 0.5.
			Assert.Equal(6f / 7f, fusebox.Modifier, 5);
			Assert.Equal(50f * (1f / 7f) * 0.5f, fusebox.RepairCost, 4);
		}

		[Fact]
		public void FluidAmountsStayWithinTheirTanks()
		{
			CarLogic car = TestCar.Build();
			// Fuel is capped at 50 and NaN becomes 5; oil is capped at 5 and NaN also gives 5;
			// water floors at 0 and NaN gives 8.
			car.fuel.Amount = 80f;
			Assert.Equal(50f, car.fuel.Amount);
			car.fuel.Amount = float.NaN;
			Assert.Equal(5f, car.fuel.Amount);
			car.oil.Amount = 9f;
			Assert.Equal(5f, car.oil.Amount);
			car.oil.Amount = float.NaN;
			Assert.Equal(5f, car.oil.Amount);
			car.water.Amount = -1f;
			Assert.Equal(0f, car.water.Amount);
			car.water.Amount = float.NaN;
			Assert.Equal(8f, car.water.Amount);

			// Raising the tank to 80 lets 70 stand, and that amount survives a save and rebuild.
			car.fuel.maxAmount = 80f;
			car.fuel.Amount = 70f;
			VFactory.Instance.Save(car);
			GM.Instance.RemoveCar(car.Name);
			EngineLoop.Step(0.02f);
			Assert.Equal(70f, TestCar.Build().fuel.Amount);
		}
	}
}
