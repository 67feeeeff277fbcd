using JALVIVIK.DirtyRace;
using UnityEngine;
using Xunit;

namespace Tests.Garage
{
	/// <summary>Job 21: parking houses, their places and buying one.</summary>
	public class ParkingTests : WorldTest
	{
		readonly Parking small;

		public ParkingTests()
		{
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
				p.positions[i] = World.Place(go.transform, "Bay" + i, new Vector3(3f * i, 0f, 5f));
			}
			return p;
		}

		[Fact]
		public void BuyingAHouseAtItsDoorTakesItsPriceShowsTheBalanceAndOpensIt()
		{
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
			Profile.Instance.LoadProfile(1);
			Assert.True(ParkingManager.Instance.IsParkingHouseAvailable("small_a"));
			Assert.True(ParkingManager.Instance.GetPlaceIsAvailable("small_a_1"));

			GM.Instance.Event(GameEventType.UI, "walk");
			Assert.Equal(GameController.Mode.DRIVE, world.ctrl.ActiveMode);
		}

		[Fact]
		public void TooLittleMoneyLeavesTheHouseClosedAndTheBalanceAsItWas()
		{
			GM.Instance.Event(GameEventType.GAME, "EnteringParkhouse", "small_a");
			GM.Instance.Event(GameEventType.UI, "answer_buy_parkhouse");

			Assert.Contains("Dialog Charlie,buy_parkhouse_no_money", world.events);
			Assert.Equal(5000f, GM.Instance.Player.Balance);
			Assert.False(ParkingManager.Instance.IsParkingHouseAvailable("small_a"));
			Assert.Equal(GameController.Mode.DRIVE, world.ctrl.ActiveMode);
		}
	}
}
