/*
 * Puts the test car on the garage lift and opens one service icon at a time under a ServiceIcons
 * bar. Each icon is set up with a service type and a step size. The plus and minus buttons move
 * the car's amount by one step. Oil, water, body repair and washing cost money. Fuel moves between
 * the tank and the garage's can for free. Battery charge and ignition timing stop at their ends.
 */
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using UnityEngine;
using Xunit;

namespace Tests.GarageJobs
{
	/// <summary>The garage's service icons: fuel, oil, water, battery, ignition timing, wash, body.</summary>
	public class ServiceTests : WorldTest
	{
		readonly CarLogic car;
		readonly GameObject icons;
		readonly DialogUi dialogs;

		public ServiceTests()
		{
			dialogs = new DialogUi();
			car = world.CarInGarage();
			icons = new GameObject("ServiceIcons");
			icons.transform.SetParent(world.root.transform);
			// Icon parents each new icon under this first child.
			new GameObject("Icons").transform.SetParent(icons.transform);
		}

		/// <summary>A service icon of the garage's service bar, its panel opened by a click.</summary>
		ServiceIcon Icon(ServiceIcon.ServiceType type, float step)
		{
			// The icon is created inactive so its type, step and oil display fields are set before
			// its scripts wake. The click then opens its panel.
			GameObject go = new GameObject(type + "Icon", typeof(RectTransform));
			go.SetActive(false);
			go.transform.SetParent(icons.transform.GetChild(0));
			ServiceIcon icon = World.Wired<ServiceIcon>(go);
			icon.serviceType = type;
			icon.stepValue = step;
			icon.oilGradient = new Gradient();
			icon.oilAlpha = new AnimationCurve();
			go.SetActive(true);
			icon.OnClick();
			Assert.True(icon.panel.activeSelf);
			return icon;
		}

		[Fact]
		public void FuelIconFillsTheTankFromTheGarageCanAndDrainsItBack()
		{
			ParkingManager.Instance.AddFuel("garage", 10f);
			ServiceIcon icon = Icon(ServiceIcon.ServiceType.Fuel, 4f);
			Fuel fuel = (Fuel)car.Get("Fuel");
			// The tank holds 30 of 50 litres and the can holds 10 of 20.
			Assert.Equal(30f / 50f, icon.slider.value);
			Assert.Equal(10f / 20f, icon.canSlider.value);

			// Steps of 4: the first two move 8 litres and the third only the 2 left in the can.
			// Tank 30 → 40, can 10 → 0.
			icon.OnIncrement();
			icon.OnIncrement();
			icon.OnIncrement();
			Assert.Equal(40f, fuel.Amount);
			Assert.Equal(0f, ParkingManager.Instance.GetFuel("garage"));
			// One step back returns 4 litres to the can.
			icon.OnDecrement();
			Assert.Equal(36f, fuel.Amount);
			Assert.Equal(4f, ParkingManager.Instance.GetFuel("garage"));
			Assert.Equal(5000f, GM.Instance.Player.Balance);

			// A second click closes the panel.
			icon.OnClick();
			Assert.False(icon.panel.activeSelf);
		}

		[Fact]
		public void OilIsPricedByItsTypeTopUpFullServiceAndChange()
		{
			// A sport oil prefab is registered so that the oil change has a part to build.
			Oil sport = TestCar.Prefab<Oil>("OilSport", VComponent.Oil, SubSystem.Power, 60f, 5f);
			sport.type = Oil.OilType.Sport;
			TestCar.Register(sport, Brand.NicoOil);
			Oil oil = (Oil)car.Get("Oil");
			oil.Amount = 3.5f;
			ServiceIcon icon = Icon(ServiceIcon.ServiceType.Oil, 1f);
			// Normal oil costs 6 a litre, a service is 5 × 6 = 30, and sport oil is 5 × 15 = 75.
			Assert.Equal(("$6.00", "$30.00", "$75.00"), (icon.priceText.text, icon.changePriceText.text, icon.changeSportOilPriceText.text));

			icon.OnIncrement();               // one litre of normal oil: 6
			icon.OnIncrement();               // the half litre left: 3
			Assert.Equal(5f, oil.Amount);
			// 6 + 3 leaves 4991.
			Assert.Equal(4991f, GM.Instance.Player.Balance);
			oil.Modifier = 0.5f;
			icon.OnChange();                  // a full service: 5 litres at 6
			Assert.Equal(1f, oil.Modifier);
			Assert.Equal(4961f, GM.Instance.Player.Balance);

			icon.OnChangeOilType("sport");
			Assert.Equal(new[] { "Charlie: Drain the oil and fill it with sport oil?", "Keep the oil", "Change it" }, dialogs.Shown());
			dialogs.Press("Change it");       // 5 litres at 15
			Assert.Equal(4886f, GM.Instance.Player.Balance);
			Oil now = (Oil)car.Get("Oil");
			Assert.Equal(Oil.OilType.Sport, now.type);
			Assert.Equal(5f, now.Amount);
			// The old oil part is either destroyed or no longer on the car.
			Assert.True(oil == null || oil.Car == null);
			now.Amount = 4f;
			// One litre of sport oil costs 15: 4886 → 4871.
			icon.OnIncrement();
			Assert.Equal(4871f, GM.Instance.Player.Balance);

			GM.Instance.Player.Balance = 50f;
			// A balance of 50 is below the 75 that sport oil costs.
			icon.OnChangeOilType("sport");
			dialogs.Press("Change it");
			Assert.Equal(50f, GM.Instance.Player.Balance);
			Assert.Contains("Message You don't have enough money.", world.events);
		}

		[Fact]
		public void WaterBatteryAndTimingChangeTheCar()
		{
			Water water = (Water)car.Get("Water");
			water.Amount = 2f;
			ServiceIcon refill = Icon(ServiceIcon.ServiceType.Water, 1f);
			// 6 litres are missing, at 5/8 a litre that is 3.75.
			Assert.Equal("$3.75", refill.priceText.text);
			refill.OnChange();
			Assert.Equal(8f, water.Amount);
			Assert.Equal(5000f - 5f / 8f * 6f, GM.Instance.Player.Balance, 3);
			// The plus button adds one step for its price; the minus button pays nothing back.
			water.Amount = 2f;
			refill.OnIncrement();
			refill.OnDecrement();
			// After both presses the tank holds 3 litres, and seven litres have been paid for in
			// all: the 6 refilled above and 1 more.
			Assert.Equal(3f, water.Amount);
			Assert.Equal(5000f - 5f / 8f * 7f, GM.Instance.Player.Balance, 3);

			Battery battery = (Battery)car.Get("Battery");
			battery.ChargeLevel = 0.6f;
			ServiceIcon charge = Icon(ServiceIcon.ServiceType.Battery, 0.25f);
			// 0.6 plus two steps of 0.25 would be 1.1; the charge stops at 1.
			charge.OnIncrement();
			charge.OnIncrement();
			Assert.Equal(1f, battery.ChargeLevel);

			Ignition ignition = (Ignition)car.Get("Ignition");
			ServiceIcon spark = Icon(ServiceIcon.ServiceType.Spark, 0.25f);
			for (int i = 0; i < 5; i++)
			{
				spark.OnIncrement();
			}
			Assert.Equal(1.7f, ignition.Timing);
			Assert.Contains("ignition_timing_car 1.7", world.events);
			// Eight steps of 0.25 (2.0 in all) from 1.7 would pass below 0.3, so the timing stops
			// at 0.3.
			for (int i = 0; i < 8; i++)
			{
				spark.OnDecrement();
			}
			Assert.Equal(0.3f, ignition.Timing);
		}

		[Fact]
		public void WashCostsFourNinetyNineAndBodyRepairFortyPercentOfTheDamage()
		{
			Body body = (Body)car.Get("Body");
			body.Dirt = 0.8f;
			ServiceIcon wash = Icon(ServiceIcon.ServiceType.Wash, 0f);
			Assert.Equal("$4.99", wash.priceText.text);
			wash.PayForWash();
			Assert.Equal(0f, body.Dirt);
			// 5000 − 4.99.
			Assert.Equal(4995.01f, GM.Instance.Player.Balance, 2);
			Assert.False(wash.panel.activeSelf);

			// Hull parts: frame (500) and body (2000), the body half worn: 2500 x 0.25 x 0.4.
			body.Modifier = 0.5f;
			ServiceIcon repair = Icon(ServiceIcon.ServiceType.Body, 1f);
			Assert.Equal("$250.00", repair.priceText.text);
			repair.OnIncrement();
			Assert.Equal(1f, body.Modifier);
			Assert.Equal(4745.01f, GM.Instance.Player.Balance, 2);
			Assert.Contains("body_repair_car Body", world.events);
		}
	}
}
