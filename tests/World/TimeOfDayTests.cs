using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using UnityEngine;
using Xunit;

namespace Tests.World
{
	/// <summary>GM's clock events reach the shop boards, the petrol station board, the
	/// reflection probes and the AI cars' lights.</summary>
	public class TimeOfDayTests : EngineTest
	{
		static T Inactive<T>(string name) where T : Component
		{
			GameObject go = new GameObject(name);
			go.SetActive(false);
			return go.AddComponent<T>();
		}

		static GameObject Child(Component parent, string name)
		{
			GameObject go = new GameObject(name);
			go.transform.SetParent(parent.transform);
			return go;
		}

		static ShopBoardToggle Board(ShopMode shops, ShopBoardToggle.BoardType type, string shop = "Parts")
		{
			ShopBoardToggle board = Inactive<ShopBoardToggle>(type + "Board");
			board.type = type;
			board.shopID = shop;
			board.shopMode = shops;
			board.mesh = Child(board, "Mesh");
			board.gameObject.SetActive(true);
			return board;
		}

		/// <summary>Runs the clock (GM through Main) from the hour given until past the next hour.</summary>
		static void RunFrom(float hour, float seconds = 3f)
		{
			Profile.time = ((hour - 8f + 24f) % 24f) * GM.OneHour;
			EngineLoop.Run(seconds);
		}

		[Fact]
		public void ClockEventsSwitchBoardsPricesReflectionsAndAiLights()
		{
			Profile.Instance.CreateProfile(1);
			new GameObject("Main").AddComponent<Main>();
			RunFrom(16.99f, 0.1f);

			ShopMode shops = Inactive<ShopMode>("Shops");
			shops.shops = new[] { new ShopProperties { ID = "Parts", openingTime = 9, closingTime = 17 } };
			ShopBoardToggle open = Board(shops, ShopBoardToggle.BoardType.Open);
			ShopBoardToggle closed = Board(shops, ShopBoardToggle.BoardType.Closed);
			PetrolStationBoard station = Inactive<PetrolStationBoard>("Station");
			station.petrolStationName = "Noordu Fuel";
			station.minimumFuelPrice = 1.2f;
			station.maximumFuelPrice = 1.8f;
			TextMesh price = Child(station, "PriceValue").AddComponent<TextMesh>();
			TextMesh stationName = Child(station, "StationName").AddComponent<TextMesh>();
			station.gameObject.SetActive(true);
			ReflectionProbe probe = Inactive<ReflectionProbe>("Probe");
			probe.gameObject.AddComponent<TOD_ReflectionProbe>();
			probe.gameObject.SetActive(true);
			CarLogic car = TestCar.Build("RacerCar");
			car.Driver = new Driver("Racer");
			car.AiMode = AIMode.Stop;

			// Open at 16:59, the open board shows; at 17:00 the boards swap. The price stays.
			Assert.True(open.mesh.activeSelf);
			Assert.False(closed.mesh.activeSelf);
			Assert.Equal("Noordu Fuel", stationName.text);
			price.text = "old";
			RunFrom(16.99f);
			Assert.False(open.mesh.activeSelf);
			Assert.True(closed.mesh.activeSelf);
			Assert.Equal("old", price.text);

			// Sunset lights the AI car; at 19:00 the reflections are halfway to night.
			RunFrom(18.99f);
			Assert.True(car.lightSwitch);
			Assert.InRange(probe.intensity, 0.86f, 0.89f);

			// A new fuel price is put up at midnight.
			RunFrom(23.99f);
			Assert.Matches(@"^\$1\.[2-8]\d/L$", price.text);

			// By day the lights go off and the reflections are full.
			RunFrom(6.99f);
			Assert.False(car.lightSwitch);
			Assert.Equal(1f, probe.intensity);
		}
	
		[Fact]
		public void ThePlayersLightsAndAnUnknownShopsBoardsKeepToThemselves()
		{
			Profile.Instance.CreateProfile(1);
			new GameObject("Main").AddComponent<Main>();
			TestCar.Build("PlayerCar");
			CarLogic car = GM.Instance.Player.SetActiveCar("PlayerCar");
			car.lightSwitch = false;
			ShopMode shops = Inactive<ShopMode>("Shops");
			shops.shops = new ShopProperties[0];
			RunFrom(11.99f);
			ShopBoardToggle open = Board(shops, ShopBoardToggle.BoardType.Open, "Gone");
			ShopBoardToggle closed = Board(shops, ShopBoardToggle.BoardType.Closed, "Gone");

			RunFrom(19.99f);
			Assert.False(car.lightSwitch);
			Assert.False(open.mesh.activeSelf);
			Assert.True(closed.mesh.activeSelf);
		}
	}
}
