using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using UnityEngine;
using Xunit;

namespace Tests.GarageJobs
{
	/// <summary>Job 23: refuelling at a petrol station or in the pit, the car or the petrol can.</summary>
	public class RefuelTests : WorldTest
	{
		public RefuelTests()
		{
			// A station whose board shows 1.50 a litre.
			GameObject go = new GameObject("PetrolStation");
			go.SetActive(false);
			go.transform.SetParent(world.root.transform);
			PetrolStationBoard board = go.AddComponent<PetrolStationBoard>();
			board.petrolStationID = "station_redland";
			board.petrolMan = "Joe";
			board.minimumFuelPrice = board.maximumFuelPrice = 1.5f;
			new GameObject("PriceValue").AddComponent<TextMesh>().transform.SetParent(go.transform);
			go.SetActive(true);
			World.CarParts();
			EngineLoop.Step(0.02f);
		}

		[Fact]
		public void AtTheStationFiveTenAndFullAddTheFuelAndTakeItsPrice()
		{
			Assert.Equal("$1.50/L", GameObject.Find("PriceValue").GetComponent<TextMesh>().text);
			CarLogic car = GM.Instance.Player.SetActiveCar("Walea_76");
			Fuel fuel = (Fuel)car.Get("Fuel");
			GM.Instance.Event(GameEventType.UI, "Refuel", "station_redland");
			Assert.Contains("Dialog Joe,refuel", world.events);
			Assert.Equal(AIMode.Stop, car.AiMode);

			GM.Instance.Event(GameEventType.UI, "refuel_5");
			GM.Instance.Event(GameEventType.UI, "refuel_10");
			Assert.Equal(40f, fuel.Amount, 3);          // 30 + 15 / 1.5
			Assert.Equal(4985f, GM.Instance.Player.Balance, 3);
			Assert.Equal(AIMode.Player, car.AiMode);
			GM.Instance.Event(GameEventType.UI, "refuel_full");
			Assert.Equal(50f, fuel.Amount, 3);
			Assert.Equal(4970f, GM.Instance.Player.Balance, 3);
			Assert.Contains("Message " + "message.refuel_full".i18n("10.0"), world.events);

			GM.Instance.Event(GameEventType.UI, "refuel_5");    // full: nothing bought
			Assert.Equal(4970f, GM.Instance.Player.Balance, 3);
			GM.Instance.Player.Balance = 4f;
			fuel.Amount = 10f;
			GM.Instance.Event(GameEventType.UI, "refuel_5");    // less than the 5 offered
			Assert.Equal(10f, fuel.Amount);
			Assert.Contains("Message " + "message.refuel_nomoney".i18n(), world.events);
		}

		[Fact]
		public void InThePitTenBuysAtTwoALitreAndTheCarStaysStopped()
		{
			CarLogic car = GM.Instance.Player.SetActiveCar("Walea_76");
			GM.Instance.Event(GameEventType.UI, "Refuel_pit", "Henry");
			GM.Instance.Event(GameEventType.UI, "refuel_10_pit");

			Assert.Equal(35f, ((Fuel)car.Get("Fuel")).Amount, 3);
			Assert.Equal(4990f, GM.Instance.Player.Balance, 3);
			Assert.Equal(AIMode.Stop, car.AiMode);
			Assert.Contains("Dialog Henry,refuel_pit", world.events);
			EngineLoop.Run(0.2f);
			Assert.Contains("Dialog Henry,pitstop", world.events);
		}

		[Fact]
		public void OnFootTheCanIsFilledWhenEmptyForItsFullPrice()
		{
			GM.Instance.Event(GameEventType.UI, "Refuel", "station_redland");
			Assert.Contains("Dialog Joe,refuel_petrolCan", world.events);
			GM.Instance.Event(GameEventType.UI, "refuel_can");

			Fuel can = GM.Instance.Player.petrolCan;
			Cargo bag = GM.Instance.Player.playerCargo;
			Assert.Equal(5f, can.Amount);
			Assert.Equal(5f, bag.cargoMass);
			Assert.Equal(4992.5f, GM.Instance.Player.Balance, 3);

			GM.Instance.Event(GameEventType.UI, "refuel_can");   // not empty: nothing bought
			Assert.Equal(4992.5f, GM.Instance.Player.Balance, 3);
			Assert.Contains("Message " + "message.refuel_petrolcan_nothing".i18n(), world.events);
		}
	}
}
