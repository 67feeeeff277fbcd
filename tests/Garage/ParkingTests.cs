/*
 * Tests buying parking houses and moving cars in and out of them, using the World scene. The
 * constructor adds a two-bay house "small_a" to the parking mode. House builds a house's camera,
 * entry, exit and bay transforms. Parked makes a saved, owned car stand in a house, At compares a
 * car's ground position with a place, and Click selects a parked car through the private
 * SelectCar. Places are addressed as "<house>_<index>", for example "small_a_1" or "garage_0".
 */
using System.Linq;
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using UnityEngine;
using Xunit;

namespace Tests.GarageJobs
{
	/// <summary>Parking houses: buying one, storing, picking and driving out cars, their places saved.</summary>
	public class ParkingTests : WorldTest
	{
		readonly Parking small;

		public ParkingTests()
		{
			// The field is assigned inside the Add call, so the tests can reach the house as
			// small.
			world.parking.parkings.Add(small = House("small_a", 2));
			EngineLoop.Step(0.02f);
		}

		Parking House(string id, int places)
		{
			GameObject go = new GameObject(id);
			go.transform.SetParent(world.parking.transform);
			Parking p = go.AddComponent<Parking>();
			p.id = id;
			p.cameraTransform = World.Place(go.transform, "Camera", Vector3.up);
			p.carPosition = World.Place(go.transform, "Entry", Vector3.zero);
			p.driveExitPosition = World.Place(go.transform, "Exit", new Vector3(0f, 0f, 10f));
			p.positions = new Transform[places];
			for (int i = 0; i < places; i++)
			{
				// Bays lie 3 apart along x at z 5: bay 0 is at (0, 0, 5) and bay 1 at (3, 0, 5).
				p.positions[i] = World.Place(go.transform, "Bay" + i, new Vector3(3f * i, 0f, 5f));
			}
			return p;
		}

		[Fact]
		public void BuyingAHouseAtItsDoorTakesItsPriceShowsTheBalanceAndOpensIt()
		{
			// A balance of 25000 less the 20000 price, which the dialog event carries, leaves the
			// 5000 asserted below.
			GM.Instance.Player.Balance = 25000f;
			GM.Instance.Event(GameEventType.GAME, "EnteringParkhouse", "small_a");
			Assert.Contains("Dialog Charlie,buy_parkhouse,20000", world.events);

			world.events.Clear();
			GM.Instance.Event(GameEventType.UI, "answer_buy_parkhouse");
			Assert.Equal(5000f, GM.Instance.Player.Balance);
			Assert.Contains("Balance 5000", world.events);
			Assert.True(ParkingManager.Instance.IsParkingHouseAvailable("small_a"));
			Assert.Equal(GameController.Mode.PARKING, world.ctrl.ActiveMode);
			Assert.Equal(10, ParkingManager.Instance.MaxNumberOfCars);

			// Saved per house and place: a reload keeps it bought.
			Profile.Instance.Save();
			// After a reload from the saved profile, the house is still bought and its place 1 is
			// still open.
			Profile.Instance.LoadProfile(1);
			Assert.True(ParkingManager.Instance.IsParkingHouseAvailable("small_a"));
			Assert.True(ParkingManager.Instance.GetPlaceIsAvailable("small_a_1"));

			GM.Instance.Event(GameEventType.UI, "walk");
			Assert.Equal(GameController.Mode.DRIVE, world.ctrl.ActiveMode);

			// A house record cut short (its last byte lost) is not taken as loaded.
			byte[] record = Profile.Instance.saveManager.GetByteArray("p1.parking.small_a");
			// The house's saved record is written back one byte short before the next load.
			Profile.Instance.saveManager.SetByteArray("p1.parking.small_a", record.Take(record.Length - 1).ToArray());
			Profile.Instance.LoadProfile(1);
			Assert.False(ParkingManager.Instance.IsParkingHouseAvailable("small_a"));
		}

		[Fact]
		public void TooLittleMoneyLeavesTheHouseClosedAndTheBalanceAsItWas()
		{
			// No balance is set, so the new profile's 5000 is below the 20000 price.
			GM.Instance.Event(GameEventType.GAME, "EnteringParkhouse", "small_a");
			GM.Instance.Event(GameEventType.UI, "answer_buy_parkhouse");

			Assert.Contains("Dialog Charlie,buy_parkhouse_no_money", world.events);
			Assert.Equal(5000f, GM.Instance.Player.Balance);
			Assert.False(ParkingManager.Instance.IsParkingHouseAvailable("small_a"));
			Assert.Equal(GameController.Mode.DRIVE, world.ctrl.ActiveMode);
		}

		/// <summary>A car the player owns, saved and parked in that house.</summary>
		static void Parked(string name, string house)
		{
			// The car is built from the Walea_76 blueprint, added to the profile, removed from the
			// scene and then moved to the house. It must be in the profile before it is removed.
			GM.Instance.GetCar(name, "Walea_76", default(Vector3), default(Quaternion));
			Profile.Instance.AddCar(name);
			GM.Instance.RemoveCar(name, true);
			ParkingManager.Instance.MoveCar(name, house);
		}

		/// <summary>The car stands on that place (its height is the car's ride height).</summary>
		static void At(Transform place, CarLogic car)
		{
			// Only x and z are compared, because the car's height depends on its ride height.
			Assert.Equal(new Vector2(place.position.x, place.position.z), new Vector2(car.transform.position.x, car.transform.position.z));
		}

		/// <summary>A click on a parked car (Parking.CheckCursor, which needs a physics raycast): it
		/// opens the car's notepad.</summary>
		void Click(string car)
		{
			// The NotepadCarInfo window prefab must exist, because selecting a car opens it.
			World.Window<NotepadCarInfo>("NotepadCarInfo");
			// SelectCar is a private instance method, so it is invoked on the small house by
			// reflection.
			typeof(Parking).GetMethod("SelectCar", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
				.Invoke(small, new object[] { GM.Instance.GetCar(car) });
		}

		[Fact]
		public void StoringWalkingInAndDrivingOutMoveTheCarsBetweenPlacesAndAreSaved()
		{
			World.CarParts();
			// The house is bought directly, with no dialog and no price.
			ParkingManager.Instance.BuyParkingHouse("small_a");
			Parked("Blue76", "small_a");
			CarLogic red = GM.Instance.Player.SetActiveCar("Walea_76");

			GM.Instance.Event(GameEventType.GAME, "EnteringParkhouse", "small_a");
			Assert.Equal(GameController.Mode.PARKING, world.ctrl.ActiveMode);
			At(small.carPosition, red);
			EngineLoop.Step(0.02f);
			// The stored car is placed in bay 0 only after an engine step.
			At(small.positions[0], GM.Instance.GetCar("Blue76"));

			GM.Instance.Event(GameEventType.UI, "walk");   // leave the red car here
			Assert.Null(GM.Instance.Player.car);
			Assert.Equal(GameController.Mode.DRIVE, world.ctrl.ActiveMode);
			// Bay 0 holds Blue76, so the red car left behind takes the next place, small_a_1.
			Assert.Equal("Walea_76", ParkingManager.Instance.GetCarForPlace("small_a_1"));
			// Reloading proves both places were saved.
			Profile.Instance.LoadProfile(1);
			Assert.Equal("Blue76", ParkingManager.Instance.GetCarForPlace("small_a_0"));
			Assert.Equal("Walea_76", ParkingManager.Instance.GetCarForPlace("small_a_1"));

			GM.Instance.Event(GameEventType.GAME, "EnteringParkhouse", "small_a");
			EngineLoop.Step(0.02f);
			Click("Blue76");
			GM.Instance.Event(GameEventType.UI, "drive_selected");
			Assert.Equal("Blue76", GM.Instance.Player.car.name);
			At(small.driveExitPosition, GM.Instance.Player.car);
			// Driving out clears the car's place.
			Assert.Null(ParkingManager.Instance.GetCarForPlace("small_a_0"));
			Assert.Equal(GameController.Mode.DRIVE, world.ctrl.ActiveMode);
		}

		[Fact]
		public void DrivingInAndPickingAnotherCarSwapsThemAndGarageTakesThePickedCarToTheLift()
		{
			World.CarParts();
			ParkingManager.Instance.BuyParkingHouse("small_a");
			Parked("Blue76", "small_a");
			GM.Instance.Player.SetActiveCar("Walea_76");
			GM.Instance.Event(GameEventType.GAME, "EnteringParkhouse", "small_a");
			EngineLoop.Step(0.02f);

			Click("Blue76");
			GM.Instance.Event(GameEventType.UI, "drive_selected");
			Assert.Equal("Blue76", GM.Instance.Player.car.name);
			// The swap leaves the car that was driven in on the place the picked car left.
			Assert.Equal("Walea_76", ParkingManager.Instance.GetCarForPlace("small_a_0"));

			GM.Instance.Event(GameEventType.GAME, "EnteringParkhouse", "small_a");
			EngineLoop.Step(0.02f);
			Click("Walea_76");
			// Sending the picked car to the garage puts it on garage_0, and the car driven in
			// returns to small_a_0.
			GM.Instance.Event(GameEventType.UI, "garage");
			Assert.Equal(GameController.Mode.GARAGE, world.ctrl.ActiveMode);
			Assert.Equal("Walea_76", GM.Instance.Player.car.name);
			Assert.Equal("Walea_76", ParkingManager.Instance.GetCarForPlace("garage_0"));
			Assert.Equal("Blue76", ParkingManager.Instance.GetCarForPlace("small_a_0"));
		}
	}
}
