using JALVIVIK.Vehicle;
using Xunit;

namespace Tests
{
	/// <summary>A spare part checks whether it fits a part of the car (or another spare), and
	/// says why not.</summary>
	public class CompatibilityTests : EngineTest
	{
		static VComp Spare(string type, string prefab = null)
		{
			// The prefab defaults to the type name; the brand is always Walea.
			return VFactory.Instance.CreatePart(type, prefab ?? type, "Walea");
		}

		/// <summary>Spares that differ from the test car's parts.</summary>
		static void RegisterSpares()
		{
			// Each spare differs from the test car's part in one respect: distribution, a V-only
			// filter, tire size or muffler list.
			Carburetor carb = TestCar.Prefab<Carburetor>("CarburetorV8", VComponent.Carburetor, SubSystem.Power, 300f, 5f, "Valve", "AirFilterMount");
			carb.distribution = Motor.Distributions.V8;
			TestCar.Register(carb);
			TestCar.Register(TestCar.Prefab<Carburetor>("CarburetorL4", VComponent.Carburetor, SubSystem.Power, 300f, 5f, "Valve", "AirFilterMount"));
			Ignition ignition = TestCar.Prefab<Ignition>("IgnitionV8", VComponent.Ignition, SubSystem.Electric, 100f, 2f);
			ignition.distribution = Motor.Distributions.V8;
			TestCar.Register(ignition);
			AirFilter filterV = TestCar.Prefab<AirFilter>("AirFilterV", VComponent.AirFilter, SubSystem.Power, 40f, 1f);
			filterV.forV = true;
			TestCar.Register(filterV);
			Generator generator = TestCar.Prefab<Generator>("GeneratorV8", VComponent.Generator, SubSystem.Electric, 120f, 6f, "DriveBeltMount/Belt");
			// The V8 generator's distribution sits on its belt, not on the generator.
			generator.transform.Find("DriveBeltMount/Belt").gameObject.AddComponent<DriveBelt>().distribution = Motor.Distributions.V8;
			TestCar.Register(generator);
			TestCar.Register(TestCar.Prefab<Generator>("Generator", VComponent.Generator, SubSystem.Electric, 120f, 6f, "DriveBeltMount"));
			Tire wide = TestCar.Prefab<Tire>("TireW", VComponent.Tire, SubSystem.Drive, 80f, 9f);
			wide.R = 15f;
			wide.width = 205f;
			TestCar.Register(wide);
			Tire big = TestCar.Prefab<Tire>("TireR", VComponent.Tire, SubSystem.Drive, 80f, 9f);
			big.R = 16f;
			big.width = 185f;
			TestCar.Register(big);
			ExhaustMidpipe midpipe = TestCar.Prefab<ExhaustMidpipe>("ExhaustMidpipe", VComponent.ExhaustMidpipe, SubSystem.Power, 150f, 10f, "MufflerMountL", "MufflerMountR");
			// Only the muffler named here fits this midpipe.
			midpipe.mufflersFit = new[] { "Walea/Muffler" };
			TestCar.Register(midpipe);
			TestCar.Register(TestCar.Prefab<Muffler>("Muffler", VComponent.Muffler, SubSystem.Power, 90f, 6f));
			TestCar.Register(TestCar.Prefab<Muffler>("Muffler2", VComponent.Muffler, SubSystem.Power, 90f, 6f));
		}

		[Fact]
		public void SparePartsFitTheCarsPartsOfTheirKind()
		{
			CarLogic car = TestCar.Build();
			RegisterSpares();
			// Spares of the same kind as the car's parts fit.
			Assert.Equal(Compatibility.Compatible, Spare("Carburetor").CheckCompatibility(car.motor));
			Assert.Equal(Compatibility.Compatible, Spare("Tire").CheckCompatibility(car.Get("Rim", "SuspensionMountFL")));
			Assert.Equal(Compatibility.Compatible, Spare("Generator").CheckCompatibility(car.motor));
		}

		[Fact]
		public void EachPartSaysWhyItDoesNotFit()
		{
			CarLogic car = TestCar.Build();
			RegisterSpares();
			VComp rim = car.Get("Rim", "SuspensionMountFL");
			// The car's motor is not a V8, so the V8 spares fail on distribution.
			Assert.Equal(Compatibility.Distribution, Spare("Carburetor", "CarburetorV8").CheckCompatibility(car.motor));
			Assert.Equal(Compatibility.Distribution, Spare("Ignition", "IgnitionV8").CheckCompatibility(car.motor));
			Assert.Equal(Compatibility.Distribution, Spare("Generator", "GeneratorV8").CheckCompatibility(car.motor));
			// A V-only air filter needs a V8 carburettor; a spare is checked against another spare
			// as against a car part.
			Assert.Equal(Compatibility.Distribution, Spare("AirFilter", "AirFilterV").CheckCompatibility(Spare("Carburetor", "CarburetorL4")));
			Assert.Equal(Compatibility.Compatible, Spare("AirFilter", "AirFilterV").CheckCompatibility(Spare("Carburetor", "CarburetorV8")));
			// The wider tire (205) and the larger one (16) both fail on size.
			Assert.Equal(Compatibility.Size, Spare("Tire", "TireW").CheckCompatibility(rim));
			Assert.Equal(Compatibility.Size, Spare("Tire", "TireR").CheckCompatibility(rim));
			VComp midpipe = Spare("ExhaustMidpipe");
			Assert.Equal(Compatibility.Compatible, Spare("Muffler").CheckCompatibility(midpipe));
			// Muffler2 is not in the midpipe's list.
			Assert.Equal(Compatibility.Midpipe, Spare("Muffler", "Muffler2").CheckCompatibility(midpipe));

			VComp carb = Spare("Carburetor");
			// Marked brand-dependent and given the muscle-car brand, the carburettor fails on
			// brand.
			carb.brandDependent = true;
			TestCar.Field(carb, "brand", Brand.MuscleCar);
			Assert.Equal(Compatibility.Brand, carb.CheckCompatibility(car.motor));
			Assert.Equal(Compatibility.Incompatible, Spare("Tire").CheckCompatibility(car.motor));
			// A part of the wrong kind, or no part at all, reads Incompatible; null does not
			// throw.
			Assert.Equal(Compatibility.Incompatible, Spare("Tire").CheckCompatibility(null));
		}
	}
}
