/*
 * Builds a test car and checks that its new and sell prices, mass and performance figure follow
 * its parts. Wear, rust, race points, price factor and a missing gearbox each move the sell price.
 * Randomize is checked to keep wear inside the given bounds, and mileage to grow only under the
 * player's driving.
 */
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>A car's and a part's prices from the parts' prices and wear, and a used car
	/// worn at random within bounds.</summary>
	public class PriceTests : EngineTest
	{
		[Fact]
		public void CarAndPartPricesFollowThePartsAndTheirWear()
		{
			CarLogic car = TestCar.Build();
			Assert.Equal(10405f, car.NewPrice);
			// Parts 10405 less 40% of the motor (3000) and 70% of the gearbox (800), less 5% for
			// the missing exhaust manifold.
			Assert.Equal(8210f, car.SellPrice);
			Assert.Equal(1257f, car.Mass);
			// The expected figure is divided by the 1257 mass checked above, so a heavier car
			// scores lower; it is compared to five decimals.
			Assert.Equal(4000f * 300f / 5252f / 1257f, car.PerformancePoint, 5);

			car.motor.Modifier = 0.75f;
			car.body.Rust = 1f;
			Assert.Equal(7010f, car.SellPrice);
			Assert.Equal(1500f, car.motor.CurrentPrice);
			Assert.Equal((1500f + 900f) * 0.9f, car.motor.SellPrice, 2);
		}

		[Fact]
		public void RacePointsPriceFactorAndMissingDrivetrainPartsMoveTheSellPrice()
		{
			CarLogic car = TestCar.Build();
			Stats stats = (Stats)car.Get("Stats");
			stats.PriceFactor = 2f;
			stats.RacePoints = 10f;
			Assert.Equal(18070f, car.SellPrice);
			stats.RacePoints = 60f;
			// At the same price factor, 60 race points give a lower price than 10 did.
			Assert.Equal(13140f, car.SellPrice);
			stats.RacePoints = 0f;
			// Both go back to neutral, so the detached gearbox alone explains the drop from 8210
			// to 7140.
			stats.PriceFactor = 1f;

			car.gearBox.Detach(new GameObject("Storage").transform);
			car.Init();
			Assert.Equal(7140f, car.SellPrice);
		}

		[Fact]
		public void RandomizeWearsAUsedCarWithinItsBounds()
		{
			CarLogic car = TestCar.Build();
			Stats stats = (Stats)car.Get("Stats");
			car.Randomize(0.75f, 1f);
			Assert.All(car.parts, p => Assert.InRange(p.Modifier, 0.75f, 1f));
			Assert.InRange(stats.Mileage, 100000f, 180000f);
			Assert.Equal(1973, stats.ModelYear);

			car.Randomize(0.2f, 0.4f);
			// With the default third argument, each part ends at exactly 0.6, outside the bounds
			// given; passing false keeps every part inside them.
			Assert.All(car.parts, p => Assert.Equal(0.6f, p.Modifier, 5));
			car.Randomize(0.2f, 0.4f, false);
			Assert.All(car.parts, p => Assert.InRange(p.Modifier, 0.2f, 0.4f));
		}

		[Fact]
		public void MileageCountsOnlyWhileTheCarIsDriven()
		{
			CarLogic car = TestCar.Build();
			Stats stats = (Stats)car.Get("Stats");
			stats.Mileage = 0f;
			car.Driver = GM.Instance.Player;
			car.AiMode = AIMode.Player;
			car.RigidBody.velocity = new Vector3(0f, 0f, 10f);
			EngineLoop.Run(1f);
			// Ten metres per second for one second adds 0.01, so mileage counts in thousands of
			// metres.
			Assert.Equal(0.01f, stats.Mileage, 5);

			car.AiMode = AIMode.Stop;
			car.RigidBody.velocity = new Vector3(0f, 0f, 10f);
			EngineLoop.Run(1f);
			Assert.Equal(0.01f, stats.Mileage, 5);
		}
	}
}
