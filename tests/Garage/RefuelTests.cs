/*
 * Sets up a petrol station board with a fixed price of 1.50 a litre, run by Joe. Refuelling is
 * tested at the station, in a race's pit lane and on foot. At the station, the "Refuel" event
 * opens Joe's dialog, which stops the car until a choice is made. Each amount bought is the money
 * divided by the litre price, capped by the room left in the tank or can. Buying needs enough
 * money for the offer, and the can must be empty before it is filled.
 */
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using Tests.Races;
using UnityEngine;
using Xunit;

namespace Tests.GarageJobs
{
	/// <summary>Refuelling at a petrol station or in the pit, the car or the petrol can.</summary>
	public class RefuelTests : WorldTest
	{
		readonly DialogUi dialogs;

		public RefuelTests()
		{
			dialogs = new DialogUi();
			// A station whose board shows 1.50 a litre.
			GameObject go = new GameObject("PetrolStation");
			go.SetActive(false);
			go.transform.SetParent(world.root.transform);
			PetrolStationBoard board = go.AddComponent<PetrolStationBoard>();
			board.petrolStationID = "station_redland";
			board.petrolMan = "Joe";
			// Equal minimum and maximum fix the price at 1.50.
			board.minimumFuelPrice = board.maximumFuelPrice = 1.5f;
			// The board writes its price into this child's text.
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
			Assert.Equal(new[] { "Joe: How much petrol?", "Nothing, thanks", "Fill it up", "$10 worth", "$5 worth" }, dialogs.Shown());
			// The car stays stopped while the dialog is open.
			Assert.Equal(AIMode.Stop, car.AiMode);

			// $5 buys 3.33 litres and $10 buys 6.67 more, leaving 5000 − 15 = 4985.
			dialogs.Press("$5 worth");
			GM.Instance.Event(GameEventType.UI, "Refuel", "station_redland");
			dialogs.Press("$10 worth");
			Assert.Equal(40f, fuel.Amount, 3);          // 30 + 15 / 1.5
			Assert.Equal(4985f, GM.Instance.Player.Balance, 3);
			Assert.Equal(AIMode.Player, car.AiMode);
			GM.Instance.Event(GameEventType.UI, "Refuel", "station_redland");
			// Fill it up buys the 10 litres still missing for 15, leaving 4970.
			dialogs.Press("Fill it up");
			Assert.Equal(50f, fuel.Amount, 3);
			Assert.Equal(4970f, GM.Instance.Player.Balance, 3);
			Assert.Contains("Message The tank is full: 10.0 litres added.", world.events);

			GM.Instance.Event(GameEventType.UI, "Refuel", "station_redland");
			dialogs.Press("$5 worth");    // full: nothing bought
			Assert.Equal(4970f, GM.Instance.Player.Balance, 3);
			GM.Instance.Player.Balance = 4f;
			fuel.Amount = 10f;
			GM.Instance.Event(GameEventType.UI, "Refuel", "station_redland");
			// A balance of 4 is below the 5 offered, so the purchase is refused and no fuel is
			// added.
			dialogs.Press("$5 worth");    // less than the 5 offered
			Assert.Equal(10f, fuel.Amount);
			Assert.Contains("Message You don't have enough money for that.", world.events);
		}

		/// <summary>
		/// Runs after the world is torn down. Only the pit test registers a track and race, through
		/// Track.Add.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
			Track.Forget();
		}

		[Fact]
		public void InThePitTenBuysAtTwoALitreAndTheCarStaysStoppedUntilSentOff()
		{
			CarLogic car = GM.Instance.Player.SetActiveCar("Walea_76");
			// A race on the track, its pit lane reached.
			RaceManager.Instance.LoadTrack("Redland");
			Track.Add<Practice>("Redland", "Practice");
			RaceManager.Instance.AddRace("Practice", false);
			GM.Instance.Event(GameEventType.RACE, "Pitstop", "Henry");
			Assert.Equal(new[] { "Henry: Pit stop. What do you need?", "Back to the race", "Top up the oil", "Check the tyres", "Petrol" }, dialogs.Shown());
			dialogs.Press("Petrol");
			Assert.Equal(new[] { "Henry: How much petrol? It is $2 a litre in the pit.", "Just a drink", "Fill it up", "$10 worth", "$5 worth" }, dialogs.Shown());
			// At 2 a litre, $10 buys 5 litres: 30 → 35, and 5000 − 10 = 4990.
			dialogs.Press("$10 worth");

			Assert.Equal(35f, ((Fuel)car.Get("Fuel")).Amount, 3);
			Assert.Equal(4990f, GM.Instance.Player.Balance, 3);
			// Buying fuel leaves the car stopped until "Back to the race" is chosen.
			Assert.Equal(AIMode.Stop, car.AiMode);
			dialogs.Press("Back to the race");
			Assert.Equal(AIMode.Player, car.AiMode);
		}

		[Fact]
		public void OnFootTheCanIsFilledWhenEmptyForItsFullPrice()
		{
			// No car is active here, so Joe offers only to fill the can.
			GM.Instance.Event(GameEventType.UI, "Refuel", "station_redland");
			Assert.Equal(new[] { "Joe: Fill your petrol can?", "Nothing, thanks", "Fill the can" }, dialogs.Shown());
			dialogs.Press("Fill the can");

			Fuel can = GM.Instance.Player.petrolCan;
			Cargo bag = GM.Instance.Player.playerCargo;
			Assert.Equal(5f, can.Amount);
			Assert.Equal(5f, bag.cargoMass);
			// 5 litres at 1.50 cost 7.50.
			Assert.Equal(4992.5f, GM.Instance.Player.Balance, 3);

			GM.Instance.Event(GameEventType.UI, "Refuel", "station_redland");
			// The can still holds 5 litres, so the purchase is refused.
			dialogs.Press("Fill the can");   // not empty: nothing bought
			Assert.Equal(4992.5f, GM.Instance.Player.Balance, 3);
			Assert.Contains("Message Your petrol can is not empty.", world.events);
		}
	}
}
