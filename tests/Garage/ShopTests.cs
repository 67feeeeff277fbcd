/*
 * Tests shops opened by id, with their catalogs, lookups, search and selling prices. The
 * constructor registers catalog part prefabs for two brands and the ShopUI prefab. It then sets up
 * one shop, "burnu_noordu", that sells Burnu tyres, rims and wheels through a catalog filter.
 * Tests open the shop with a ShopMode event inside and outside its hours and read the catalog
 * lines through Lines. They also query Shop's lookup and listing methods, check price rounding per
 * band, and type into the catalog's search field.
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
	/// <summary>A shop opened by its id, its catalog and search, the shop's item lists.</summary>
	public class ShopTests : WorldTest
	{
		readonly DialogUi dialogs;

		public ShopTests()
		{
			dialogs = new DialogUi();
			// Burnu, the first brand, gets product ids B50-100 and up at prices 50 and up.
			// Buthanbang, the second, gets B51-100 and up.
			World.CatalogParts(Brand.Burnu, Brand.Buthanbang);
			World.ShopUI();
			world.shop.shops = new[] { new ShopProperties
			{
				ID = "burnu_noordu", seller = "burnu", exitCarPosition = World.Place(world.shop.transform, "ShopExit", Vector3.zero),
				brands = new List<Brand> { Brand.Burnu }, categories = new List<Shop.Category> { Shop.Category.Tire, Shop.Category.Rim, Shop.Category.Wheel },
				filter = "CatalogFilterBurnuNoordu", catalogBrandPages = false
			} };
			EngineLoop.Step(0.02f);
		}

		/// <summary>The catalog's lines as "product id price".</summary>
		static string[] Lines(GameObject ui)
		{
			// Inactive lines are included. Each line's data is its product id, followed by the
			// text of its price child.
			return ui.GetComponentsInChildren<ButtonHelper>(true).Where(b => b.name == "LineItem")
				.Select(b => b.data + " " + b.transform.Find("Text_Price").GetComponent<Text>().text).ToArray();
		}

		[Fact]
		public void ShopOpensByItsIdInItsHoursAndItsCatalogListsTheShopsPartsWithPrices()
		{
			GM.Instance.Event(GameEventType.GAME, "ShopMode", "burnu_noordu");
			Assert.Equal(GameController.Mode.DRIVE, world.ctrl.ActiveMode); // 08:00, opens at 09:00

			Profile.time = 2f * GM.OneHour;
			GM.Instance.Event(GameEventType.GAME, "ShopMode", "burnu_noordu");
			Assert.Equal(GameController.Mode.SHOP, world.ctrl.ActiveMode);
			Assert.Equal(new[] { "Bruce: G'day! Tyres, rims and wheels. What are you after?", "Just looking", "Show me the catalog" }, dialogs.Shown());
			dialogs.Press("Show me the catalog");
			// Catalog prices are item prices times 1.1, rounded up by band: 56 gives 61.6, shown
			// as $62.00, and 83 gives 91.3, shown as $92.00.
			string[] lines = Lines(GM.Instance.GetUI("ShopUI"));
			Assert.Contains("B15-175 $200.00", lines);      // the wheel: 180 x 1.1, up to the next 5
			Assert.Contains("B50-106 $62.00", lines);       // OffroadTire_Jarrah175x75R15 at 56
			Assert.Contains("B50-133 $92.00", lines);       // Rim_Jarrah175R15 (steel) at 83
			// The shop's filter keeps this drag tyre off the shop's list.
			Assert.DoesNotContain(lines, l => l.StartsWith("B50-100 "));  // a drag tyre
			Assert.DoesNotContain(lines, l => l.StartsWith("B50-125 "));  // RimGT245R20 (alloy)

			GM.Instance.Event(GameEventType.UI, "shop_leave");
			Assert.Equal(GameController.Mode.DRIVE, world.ctrl.ActiveMode);
			// Leaving the shop removes its window.
			Assert.Null(GM.Instance.GetUI("ShopUI"));
		}

		[Fact]
		public void ShopListsItemsByBrandCategoryAndProductId()
		{
			Shop shop = GM.Instance.Shop;
			// An unknown product id gives null.
			Assert.Null(shop.GetItem("B50-999"));
			ShopItem tyre = shop.GetItem("B50-106");   // "B" loads Burnu (and Buthanbang) first
			Assert.Equal("OffroadTire_Jarrah175x75R15", tyre.name);
			Assert.Equal(Shop.Category.Tire, tyre.category);
			Assert.Equal(new[] { "offroad" }, tyre.properties);
			Assert.Equal(56f, tyre.price);

			List<Brand> brands = new List<Brand> { Brand.Burnu };
			List<Shop.Category> rims = new List<Shop.Category> { Shop.Category.Rim };
			// Search matches a product-id prefix within the given brands and categories.
			Assert.Equal(new[] { "B50-130", "B50-131", "B50-132" }, shop.Search("B50-13", 3, null, ref brands, ref rims).Select(i => i.productID));
			Assert.Single(shop.Search("B50-1", 0, null, ref brands, ref rims));
			List<Brand> none = new List<Brand>();
			// An empty brand list finds nothing, whatever the text.
			Assert.Empty(shop.Search("B", 7, null, ref none, ref rims));

			ShopItem[] burnu = shop.GetItemsByBrand(null, false, Brand.Burnu);
			// The 98 Burnu items are ordered by category, with rims first and wheels last.
			Assert.Equal(98, burnu.Length);
			Assert.Equal(Shop.Category.Rim, burnu[0].category);     // Rim comes before Tire and Wheel
			Assert.Equal(Shop.Category.Wheel, burnu[97].category);
			Assert.Equal(30, shop.GetItemsByCategory(null, Shop.Category.Rim, Shop.OrderBy.TYPE, ref brands).Length);
		}

		[Theory]
		[InlineData(54.3f, 55f)]       // under 100: the next whole
		[InlineData(123.4f, 125f)]     // under 500: the next 5
		[InlineData(612f, 620f)]       // under 1000: the next 10
		[InlineData(1234f, 1250f)]     // under 5000: the next 50
		[InlineData(5001f, 5100f)]     // above: the next 100
		public void SellingPricesRoundUpByBand(float price, float selling)
		{
			// For example, 54.3 is under 100 and rounds up to the next whole, 55, as the first row
			// expects.
			ShopItem item = new ShopItem("Wheel_Jarrah175R15", true) { price = price };
			// A factor of 1 leaves only the band rounding to be tested.
			Assert.Equal(selling, item.GetSellingPrice(1f));
		}

		[Fact]
		public void SearchFieldTakesALetterTwoDigitsADashAndDigits()
		{
			Profile.time = 2f * GM.OneHour;
			GM.Instance.Event(GameEventType.GAME, "ShopMode", "burnu_noordu");
			dialogs.Press("Show me the catalog");
			new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
			GM.Instance.Event(GameEventType.UI, "catalog_search");
			CatalogPageSearch search = GM.Instance.GetUI("ShopUI").GetComponentInChildren<CatalogPageSearch>();
			InputField field = search.inputField;
			// The listener is hooked by hand, so each text assignment reaches OnValueChanged,
			// which may rewrite the text.
			field.onValueChanged.AddListener(search.OnValueChanged);

			// Typing is replayed one character at a time, so each step fires the listener.
			foreach (string typed in new[] { "b", "b5", "b50" })
			{
				field.text = typed;
			}
			Assert.Equal("B50-", field.text);   // upper case, the dash added after two digits
			field.text = "B50-x13";
			Assert.Equal("B50-13", field.text);   // letters refused past the first place
			// One engine step lets the results page fill before it is read.
			EngineLoop.Step(0.02f);
			// The shop's filter holds here too: B50-130 to 132 are alloy rims.
			Assert.Equal(new[] { "B50-133", "B50-134", "B50-135" }, search.results.GetComponentsInChildren<ButtonHelper>().Select(b => b.data).Take(3));
			field.text = "7";
			Assert.Equal(string.Empty, field.text);  // a digit first is refused
		}
	}
}
