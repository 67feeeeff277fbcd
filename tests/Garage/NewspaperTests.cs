/*
 * Tests the newspaper's ads end to end: their values as read from config, what a new issue resets,
 * the open window's timed expiry, the refusals when buying, and what a purchase in the garage
 * produces. The tests act through GM.Instance.Event messages or direct calls on
 * GM.Instance.Newspaper, advance game time with EngineLoop.Step or Run, and then read the ads, the
 * player's balance and world.events. The window is not loaded from a prefab: NewspaperWindow
 * builds every object NewspaperUI refers to and registers it as Prefabs/UI/Newspaper, so it must
 * run before the Show event that opens it. The money checks assume a starting balance of 5000:
 * 4998 after an issue at 2, and 4970 after a part at 30.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CP.ProChart;
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.GarageJobs
{
	/// <summary>The newspaper, its issues, ads and buying them.</summary>
	public class NewspaperTests : WorldTest
	{
		/// <summary>
		/// Ad ids in the form Paper.Get takes: a used part at price 30 with modifier 0.8, a new
		/// part with modifier 1, and the used car whose purchase takes the balance from 4970 to
		/// 3470, so it costs 1500.
		/// </summary>
		const string airFilter = "newspaper_walea.AirFilter_Walea_used";
		const string oilFilter = "newspaper_walea.OilFilter_Walea_new";
		const string usedCar = "newspaper_walea.Walea_76_used";

		Newspaper Paper
		{
			get { return GM.Instance.Newspaper; }
		}

		/// <summary>
		/// Returns a T the fresh child already carries, if any, and adds one only otherwise, so T
		/// may be a component that World.Child puts on the object itself.
		/// </summary>
		static T Add<T>(GameObject parent, string name, float width = 100f, float height = 20f) where T : Component
		{
			GameObject go = World.Child(parent, name, width, height);
			return go.GetComponent<T>() ?? go.AddComponent<T>();
		}

		static GameObject Template(GameObject parent, string name, float height)
		{
			return World.Child(parent, name, 200f, height, false);
		}

		static AdvertTemplate Advert(GameObject parent, string name)
		{
			AdvertTemplate t = Template(parent, name, 40f).AddComponent<AdvertTemplate>();
			t.carName = Add<Text>(t.gameObject, "Name", 200f);
			t.description = Add<Text>(t.gameObject, "Description", 200f);
			t.price = Add<Text>(t.gameObject, "Price");
			t.favorite = Add<Image>(t.gameObject, "Favorite");
			t.separator = Add<Image>(t.gameObject, "Separator");
			return t;
		}

		/// <summary>The newspaper window, Prefabs/UI/Newspaper: one page of car slots and a parts column.</summary>
		void NewspaperWindow()
		{
			// The measuring object is kept inactive while TextTools is added and its texts are
			// assigned. It is activated only afterwards, so the activation callbacks, which Unity
			// runs when an object becomes active, already see both Text fields.
			GameObject measure = Add<RectTransform>(Add<RectTransform>(world.root, "Canvas").gameObject, "TextTools").gameObject;
			measure.SetActive(false);
			measure.AddComponent<TextTools>().texts = new[] { Add<Text>(measure, "AdDescription", 200f), Add<Text>(measure, "AdTitle", 200f) };
			measure.SetActive(true);

			World.Asset("Prefabs/UI/Newspaper", "Newspaper", go =>
			{
				NewspaperUI ui = go.AddComponent<NewspaperUI>();
				// These short timings are what the expiry test relies on: it runs 2.5 seconds and
				// expects two expired ads.
				ui.adExpireTime = 1f;
				ui.newspaperRefreshInterval = 2f;
				ui.pages.Add(NewspaperUI.Layout.CARS_PARTS);
				ui.pageParent = Add<RectTransform>(go, "Pages").gameObject;
				ui.nextButton = Add<Button>(go, "Next");
				ui.nextIcon = Add<Image>(go, "NextIcon");
				ui.prevButton = Add<Button>(go, "Prev");
				ui.prevIcon = Add<Image>(go, "PrevIcon");
				ui.pageNumberLeft = Add<Text>(go, "Left");
				ui.pageNumberRight = Add<Text>(go, "Right");
				ui.buyNewspaper = Add<Button>(go, "Buy");
				// Button.image is the target graphic cast to Image, so without this the sprite
				// checks on buy.image would have no image to read.
				ui.buyNewspaper.targetGraphic = ui.buyNewspaper.gameObject.AddComponent<Image>();
				ui.buyNewspaperPrice = Add<Text>(go, "BuyPrice");
				ui.buyNewspaperLabel = Add<Text>(go, "BuyLabel");
				ui.buyNewspaperProgressBg = Add<Image>(go, "BuyProgressBg");
				ui.buyNewspaperProgress = Add<PieChart>(go, "BuyProgress");
				ui.line1 = Add<RectTransform>(go, "Line1");
				ui.line2 = Add<RectTransform>(go, "Line2");
				ui.line3 = Add<RectTransform>(go, "Line3");
				foreach (Transform line in new[] { ui.line1, ui.line2, ui.line3 })
				{
					Add<Image>(line.gameObject, "Stroke");
				}
				ui.advCar = Advert(go, "AdvCar").gameObject;
				ui.advParts = Advert(go, "AdvParts").gameObject;
				GameObject category = Template(go, "AdvCategory", 20f);
				category.AddComponent<AdvPartsCategory>().categoryName = Add<Text>(category, "Name");
				ui.advCategory = category;
				GameObject placeholder = Template(go, "Placeholder", 300f);
				placeholder.AddComponent<Image>();
				ui.placeholders = new[] { placeholder };

				// Only the CARS_PARTS page is added, yet this one object stands in for all three
				// layouts; the tagged children mark the used-car and new-car slots.
				GameObject layout = Template(go, "LayoutCarsParts", 600f);
				GameObject slots = Add<RectTransform>(layout, "AdvSlots").gameObject;
				Add<RectTransform>(slots, "UsedCar").gameObject.tag = "usedCarSlot";
				Add<RectTransform>(slots, "NewCar").gameObject.tag = "newCarSlot";
				Add<RectTransform>(slots, "Column", 200f, 600f);
				ui.layoutCarsParts = layout;
				ui.layoutCars = layout;
				ui.layoutParts = layout;
			});
			World.Window<NewspaperPartsDialog>("Dialog_Newspaper_Parts");
			World.Window<NewspaperCarDialog>("Dialog_Newspaper_Car");

			// The new-issue button's sheet: six issue covers, then their highlights.
			Texture2D sheet = new Texture2D(768, 64, TextureFormat.RGB24, false);
			// 768 = 12 × 64, so sprite i is the i-th 64-pixel square of the sheet: 0 to 5 for the
			// covers, 6 to 11 for the highlights, matching the test's sprites[nextIssue] and
			// sprites[nextIssue + 6] (issue 2 uses squares 2 and 8).
			for (int i = 0; i < 12; i++)
			{
				Resources.AddAsset("Newspaper/btn_newspaper_new/" + i, Sprite.Create(sheet, new Rect(64f * i, 0f, 64f, 64f), Vector2.zero));
			}
		}

		[Fact]
		public void ConfigLoadsItsAdsFromTheIncludedFiles()
		{
			Ad ad = Paper.Get(airFilter);
			Assert.Equal(Ad.Category.Filter, ad.category);
			Assert.Equal("Walea", ad.brand);
			Assert.Equal("AirFilter", ad.model);
			Assert.Equal(new[] { "AirFilter" }, ad.items);
			Assert.Equal(30f, ad.price);
			Assert.Equal(0.8f, ad.modifier);
			// Only the first letter is raised before comparing, so the check holds whether Title
			// starts in lower or upper case.
			Assert.Equal("Used Walea air filter", ad.Title.Substring(0, 1).ToUpper() + ad.Title.Substring(1));
			Assert.Equal(1f, Paper.Get(oilFilter).modifier);
			Assert.Equal(3, Paper.GetAds(Ad.Category.Filter).Length);
		}

		/// <summary>
		/// A sold part comes back, unfavourited, on the very next issue. The car stays away longer:
		/// it is checked as missing after the first through fourth Randomize calls and is back
		/// after the fifth.
		/// </summary>
		[Fact]
		public void NewIssueResetsTheAdsAndKeepsABoughtUsedCarAwayForFiveIssues()
		{
			Ad car = Paper.Get(usedCar);
			Ad part = Paper.Get(airFilter);
			part.status = Ad.Status.Sold;
			part.favorite = true;
			car.status = Ad.Status.Sold;
			car.counter = 5; // as the garage leaves it after the sale
			int issue = Paper.nextIssue;

			Paper.Randomize();
			Assert.NotEqual(issue, Paper.nextIssue);
			Assert.Equal(Ad.Status.Available, part.status);
			Assert.False(part.favorite);
			for (int i = 1; i < 5; i++)
			{
				Assert.Equal(Ad.Status.NotAvailable, car.status);
				Assert.Empty(Paper.GetAds(Ad.Category.Usedcar));
				Paper.Randomize();
			}
			Assert.Equal(Ad.Status.Available, car.status);
			Assert.Same(car, Paper.GetAds(Ad.Category.Usedcar)[0]);
		}

		[Fact]
		public void OpenNewspaperShowsTheIssueExpiresAdsOneByOneAndSellsANewIssue()
		{
			NewspaperWindow();
			GM.Instance.Event(GameEventType.UI, "Show", "Newspaper");
			GameObject window = GM.Instance.GetUI("Newspaper");
			string[] shown = window.GetComponentsInChildren<AdvertTemplate>().Select(a => a.id).OrderBy(id => id).ToArray();
			Assert.Equal(Paper.GetAds().Select(a => a.id).OrderBy(id => id), shown);

			// With adExpireTime 1, the 2.5 seconds give two expired ads, which are hidden rather
			// than removed.
			EngineLoop.Run(2.5f);
			Assert.Equal(2, Paper.expiredItems);
			Assert.Equal(2, Paper.GetAds().Count(a => a.status == Ad.Status.ExpiredHidden));

			Button buy = window.GetComponent<NewspaperUI>().buyNewspaper;
			Assert.True(buy.interactable);
			GM.Instance.Event(GameEventType.UI, "newspaper_randomize");
			// 5000 − 2: buying a new issue costs 2, clears the expiry count and makes every ad
			// available again.
			Assert.Equal(4998f, GM.Instance.Player.Balance);
			Assert.Equal(0, Paper.expiredItems);
			Assert.All(Paper.GetAds(), a => Assert.Equal(Ad.Status.Available, a.status));
			// The sprite checks come after one 0.02 s step, once the window has had a frame to
			// show the new issue.
			EngineLoop.Step(0.02f);
			Sprite[] sprites = Resources.LoadAll<Sprite>("Newspaper/btn_newspaper_new");
			Assert.Same(sprites[Paper.nextIssue], buy.image.sprite);
			Assert.Same(sprites[Paper.nextIssue + 6], buy.spriteState.highlightedSprite);
		}

		/// <summary>The newspaper window hidden and shown again, with the same issue, shows each ad once.</summary>
		[Fact]
		public void NewspaperEnabledAgainShowsEachAdOnce()
		{
			NewspaperWindow();
			GM.Instance.Event(GameEventType.UI, "Show", "Newspaper");
			GameObject window = GM.Instance.GetUI("Newspaper");
			// Hiding and showing the window again must not add a second set of entries; the count
			// has to stay equal to the number of ads.
			window.SetActive(false);
			window.SetActive(true);
			EngineLoop.Step(0.02f);
			Assert.Equal(Paper.GetAds().Length, window.GetComponentsInChildren<AdvertTemplate>().Length);
		}

		[Fact]
		public void NoAdExpiresThatTheRunningJobNeeds()
		{
			World.CarParts();
			World.Window<JobHeader>("JobHeader");
			EngineLoop.Step(0.02f);
			GM.Instance.Event(GameEventType.GAME, "Garage");
			GM.Instance.Event(GameEventType.UI, "job");
			// The job needs every part the issue offers.
			GM.Instance.Player.job.requiredAds.AddRange(Paper.GetAds().Select(a => a.id));
			NewspaperWindow();
			GM.Instance.Event(GameEventType.UI, "Show", "Newspaper");
			Task open = Task.Run(() => EngineLoop.Run(2.5f));
			Assert.True(open.Wait(TimeSpan.FromSeconds(10)), "the newspaper never stops looking for an ad to expire");
			Assert.Equal(0, Paper.expiredItems);
			// Abandons the job so that the test leaves no job running.
			GM.Instance.Event(GameEventType.UI, "job_abandon");
		}

		[Fact]
		public void BuyingRefusesASoldOrExpiredAdTooLittleMoneyAndACarWithoutParkingSpace()
		{
			Ad part = Paper.Get(airFilter);
			part.status = Ad.Status.Sold;
			// Each refusal in turn: a sold ad, then a hidden expired ad (which BuyItem turns into
			// Expired), then a balance of 20, which is too little for the oil filter, and then a
			// used car with every parking place taken.
			Paper.BuyItem(airFilter);
			part.status = Ad.Status.ExpiredHidden;
			Paper.BuyItem(airFilter);
			Assert.Equal(Ad.Status.Expired, part.status);
			GM.Instance.Player.Balance = 20f;
			Paper.BuyItem(oilFilter);
			GM.Instance.Player.Balance = 5000f;
			for (int i = 0; i < ParkingManager.Instance.MaxNumberOfCars; i++)
			{
				Profile.Instance.AddCar("Car" + i);
			}
			Paper.BuyItem(usedCar);

			Assert.Equal(new[] { "Dialog item_soldout", "Dialog item_expired", "Message " + "message.unsufficient".i18n(), "Dialog max_cars_owned" },
				world.events.Where(e => e.StartsWith("Dialog ") || e.StartsWith("Message "))
					.Select(e => e.StartsWith("Dialog ") ? "Dialog " + e.Split(',').Last() : e));
			Assert.DoesNotContain(world.events, e => e.StartsWith("newspaper_buy_ad"));

			// With the balance back at 5000, the same oil filter now sells and raises
			// newspaper_buy_ad, which none of the refusals did.
			Paper.BuyItem(oilFilter);
			Assert.Equal(Ad.Status.Sold, Paper.Get(oilFilter).status);
			Assert.Contains("newspaper_buy_ad " + oilFilter, world.events);
		}

		[Fact]
		public void BuyingAnAdInTheGaragePaysMarksItSoldAndBringsThePartToTheStoreAndTheCarToTheLift()
		{
			World.CarParts();
			TestCar.Register(TestCar.Prefab<AirFilter>("AirFilter", VComponent.AirFilter, SubSystem.Power, 40f, 1f));
			EngineLoop.Step(0.02f);
			GM.Instance.Event(GameEventType.GAME, "Garage");
			NewspaperWindow();
			GM.Instance.Event(GameEventType.UI, "Show", "Newspaper");
			NewspaperUI ui = GM.Instance.GetUI("Newspaper").GetComponent<NewspaperUI>();

			ui.SelectItem(airFilter);                               // a click on the ad
			GM.Instance.Event(GameEventType.UI, "answer_buy_ad");   // the dialog's answer
			Assert.Equal(Ad.Status.Sold, Paper.Get(airFilter).status);
			// 5000 − 30. The part in the store keeps the ad's modifier of 0.8, while the price
			// stays at the listed 30.
			Assert.Equal(4970f, GM.Instance.Player.Balance);
			VComp filter = world.garage.GetStoreItems().Single();
			Assert.Equal("AirFilter", filter.name);
			Assert.Equal(0.8f, filter.Modifier);

			ui.SelectItem(usedCar);
			GM.Instance.Event(GameEventType.UI, "answer_buy_ad");
			// 4970 − 1500. The car becomes the player's only and current car and is parked at
			// garage_0.
			Assert.Equal(3470f, GM.Instance.Player.Balance);
			Assert.Equal("Walea_76", GM.Instance.Player.car.name);
			Assert.Equal(new[] { "Walea_76" }, GM.Instance.Player.CarList);
			Assert.Equal("Walea_76", ParkingManager.Instance.GetCarForPlace("garage_0"));
			Assert.Equal(Ad.Status.Sold, Paper.Get(usedCar).status);
			Assert.Contains("buy_car Walea_76", world.events);
		}
	}
}
