/*
 * Fills the shop's cart with catalog parts and buys them, checking the cart's texts, the player's
 * balance and where the parts end up. Each test opens the same single shop through its dialog.
 * With CarWithTrunk the parts go into the car body's cargo, and that cargo's mass and space
 * limits, like the balance, can refuse a purchase. Without a car, the parts go into the avatar's
 * bag. Leaving the shop and clearing the cart both ask first through a dialog.
 */
using System.Collections.Generic;
using System.Linq;
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.GarageJobs
{
	/// <summary>The shopping cart: adding, removing, totals, buying into the car's or avatar's cargo.</summary>
	public class CartTests : WorldTest
	{
		const string tyre = "B50-106";   // 56 x 1.1 = 62 each, 9 kg, 2 units
		const string wheel = "B15-175";  // 180 x 1.1 = 200, 16 kg, 3 units
		readonly DialogUi dialogs;

		public CartTests()
		{
			dialogs = new DialogUi();
			// Registers the two brands' catalog prefabs, each priced and numbered by CatalogParts.
			World.CatalogParts(Brand.Burnu, Brand.Buthanbang);
			World.ShopUI();
			// The only shop sells Burnu tyres alone; Open enters it by its ID.
			world.shop.shops = new[] { new ShopProperties
			{
				ID = "burnu_noordu", seller = "burnu", exitCarPosition = World.Place(world.shop.transform, "ShopExit", Vector3.zero),
				brands = new List<Brand> { Brand.Burnu }, categories = new List<Shop.Category> { Shop.Category.Tire }
			} };
			// This is two hours after a new profile's 08:00 start.
			Profile.time = 2f * GM.OneHour;
			EngineLoop.Step(0.02f);
		}

		/// <summary>
		/// Enters the shop through the ShopMode game event, takes the dialog's catalog choice, and
		/// returns the cart under the ShopUI window loaded by then.
		/// </summary>
		ShoppingCart Open()
		{
			GM.Instance.Event(GameEventType.GAME, "ShopMode", "burnu_noordu");
			dialogs.Press("Show me the catalog");
			return GM.Instance.GetUI("ShopUI").GetComponentInChildren<ShoppingCart>();
		}

		/// <summary>
		/// The trunk limits are set on the garage car before "Drive" takes it out, so a purchase
		/// checks and fills this body.
		/// </summary>
		Body CarWithTrunk(float mass, float space)
		{
			Body body = (Body)world.CarInGarage().Get("Body");
			body.cargoMassCapacity = mass;
			body.cargoSpaceCapacity = space;
			GM.Instance.Event(GameEventType.GAME, "Drive");
			return body;
		}

		[Fact]
		public void CartTotalsWhatIsAddedAndBuyingPutsThePartsInTheCarsTrunk()
		{
			Body body = CarWithTrunk(40f, 10f);
			ShoppingCart cart = Open();
			GM.Instance.Event(GameEventType.UI, "add_to_shoppingcart", tyre);
			GM.Instance.Event(GameEventType.UI, "add_to_shoppingcart", tyre);
			GM.Instance.Event(GameEventType.UI, "add_to_shoppingcart", wheel);
			// 62 + 62 + 200 = 324, and removing the wheel leaves 124.
			Assert.Equal("$324.00", cart.totalText.text);
			GM.Instance.Event(GameEventType.UI, "remove_from_shoppingcart", wheel);
			Assert.Equal("$124.00", cart.totalText.text);
			// Two tyres at 9 kg and 2 units each.
			Assert.Equal("18 kg / 4 units", cart.totalWeightText.text);
			// The newest row sits last in the container, and its texts read count, name, price,
			// weight and units in that order.
			Assert.Equal(new[] { "2x", "Burnu Offroad tyre Jarrah 175x75R15", "$124.00", "18 kg", "4 units" },
				cart.itemsContainter.GetChild(cart.itemsContainter.childCount - 1).GetComponentsInChildren<Text>().Select(t => t.text));

			cart.Buy();
			// 5000 − 124.
			Assert.Equal(4876f, GM.Instance.Player.Balance);
			string[] bought = body.GetContent();
			Assert.Equal(2, bought.Length);
			Assert.All(bought, serial => Assert.Equal("OffroadTire_Jarrah175x75R15", VFactory.Instance.GetPart(int.Parse(serial)).name));
			Assert.Equal(18f, body.cargoMass);
			Assert.Equal(4f, body.cargoSpaceUsed);
			Assert.Contains("shop_leave shop_buy", world.events);
			Assert.Equal(GameController.Mode.DRIVE, world.ctrl.ActiveMode);
		}

		/// <summary>
		/// Two tyres cost 124 and weigh 18 kg over 4 units. Each case fails one check: a balance of
		/// 100, a 17 kg trunk, or a 3-unit trunk.
		/// </summary>
		[Theory]
		[InlineData(100f, 40f, 10f, "shop_unsufficient")]
		[InlineData(5000f, 17f, 10f, "shop_weightoverload")]
		[InlineData(5000f, 40f, 3f, "shop_spaceoverload")]
		public void BuyingRefusesTooLittleMoneyTooMuchMassOrTooLittleSpace(float balance, float mass, float space, string dialog)
		{
			Body body = CarWithTrunk(mass, space);
			GM.Instance.Player.Balance = balance;
			ShoppingCart cart = Open();
			GM.Instance.Event(GameEventType.UI, "add_to_shoppingcart", tyre);
			GM.Instance.Event(GameEventType.UI, "add_to_shoppingcart", tyre);
			cart.Buy();

			// A refusal shows up as a "Dialog" event whose data ends with the dialog's id. The
			// balance, the trunk and the shop mode stay as they were.
			Assert.Contains(world.events, e => e.StartsWith("Dialog ") && e.EndsWith("," + dialog));
			Assert.Equal(balance, GM.Instance.Player.Balance);
			Assert.Empty(body.GetContent());
			Assert.Equal(GameController.Mode.SHOP, world.ctrl.ActiveMode);
		}

		[Fact]
		public void LeavingWithPartsInTheCartAsksFirstAndBuysNothing()
		{
			ShoppingCart cart = Open();
			GM.Instance.Event(GameEventType.UI, "add_to_shoppingcart", tyre);
			// Exit only asks; the mode changes when "Leave" is pressed.
			cart.Exit();
			Assert.Equal(new[] { "Bruce: Leave the shop? What is in your cart stays here.", "Stay", "Leave" }, dialogs.Shown());
			dialogs.Press("Leave");

			Assert.Equal(GameController.Mode.DRIVE, world.ctrl.ActiveMode);
			Assert.Equal(5000f, GM.Instance.Player.Balance);
			Assert.Empty(GM.Instance.Player.Avatar.GetComponentInChildren<Cargo>(true).GetContent());
		}

		[Fact]
		public void AFilledCartIsEmptiedWhenTheClearingIsConfirmed()
		{
			ShoppingCart cart = Open();
			GM.Instance.Event(GameEventType.UI, "add_to_shoppingcart", tyre);
			cart.ClearAll();
			Assert.Equal(new[] { "Bruce: Take everything out of your cart?", "Keep it", "Clear it" }, dialogs.Shown());
			dialogs.Press("Clear it");
			Assert.Equal("$0.00", cart.totalText.text);
			// The cart was emptied, so Buy takes nothing from the 5000.
			cart.Buy();
			Assert.Equal(5000f, GM.Instance.Player.Balance);
		}

		[Fact]
		public void OnFootThePartsGoIntoTheAvatarsCargo()
		{
			// With no car taken out in this test, the tyre goes into the avatar's bag: 9 kg, and
			// 5000 − 62 = 4938.
			ShoppingCart cart = Open();
			GM.Instance.Event(GameEventType.UI, "add_to_shoppingcart", tyre);
			cart.Buy();

			Cargo bag = GM.Instance.Player.Avatar.GetComponentInChildren<Cargo>(true);
			Assert.Single(bag.GetContent());
			Assert.Equal(9f, bag.cargoMass);
			Assert.Equal(4938f, GM.Instance.Player.Balance);
		}

		[Fact]
		public void APartBoughtOnFootLeavesTheCarLeftInTheGarageWhole()
		{
			int parts = world.CarInGarage().parts.Count;
			// Walking leaves the garage car behind and sets no active car.
			GM.Instance.Event(GameEventType.UI, "Walk");
			Assert.Null(GM.Instance.Player.car);
			ShoppingCart cart = Open();
			GM.Instance.Event(GameEventType.UI, "add_to_shoppingcart", tyre);
			cart.Buy();

			CarLogic car = GM.Instance.Player.SetActiveCar("Walea_76");
			// The car is fetched again by name, and its part count must match the count taken
			// before the purchase. A car that is not found counts as zero parts.
			Assert.Equal(parts, car == null ? 0 : car.parts.Count);
		}
	}
}
