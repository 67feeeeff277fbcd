/*
 * Puts the test car on the garage lift and works its parts through the item notepad that GM opens
 * for a part's serial. Repairing costs by wear, removing moves a part into the garage store, and
 * installing from the store needs GM's install target set first. A loose part is sold from the
 * same notepad. The car itself is sold through the car notepad and Charlie's dialog. Other tests
 * have Charlie fill the garage's petrol can and a skill upgrade add a bonus car.
 */
using System.Linq;
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using UnityEngine;
using Xunit;

namespace Tests.GarageJobs
{
	/// <summary>The car's parts on the lift: inspect, repair, remove, install, sell; selling the car.</summary>
	public class GarageTests : WorldTest
	{
		readonly CarLogic car;
		readonly DialogUi dialogs;

		public GarageTests()
		{
			dialogs = new DialogUi();
			// The item window prefab must be registered before Open asks GM for it.
			World.Window<NotepadIteminfo>("NotepadIteminfo");
			car = world.CarInGarage();
		}

		/// <summary>The notepad a click on a part opens (GM.ShowItem, as Garage.CheckCursor does).</summary>
		NotepadIteminfo Open(VComp part)
		{
			GM.Instance.ShowItem(part.serial);
			return GM.Instance.GetUI("NotepadIteminfo").GetComponent<NotepadIteminfo>();
		}

		[Fact]
		public void RepairRemoveAndInstallAPartThroughItsNotepad()
		{
			VComp motor = car.Get("Motor");
			// At 0.7 the notepad shows 70%. The repair brings the motor back to 1, leaves 5000 −
			// 540 = 4460, and earns one mechanic point.
			motor.Modifier = 0.7f;
			NotepadIteminfo info = Open(motor);
			Assert.Equal("70%", info.statusText.text);
			Assert.Equal("$540.00", info.fixingPriceText.text); // 3000 x 0.3 x 0.6 for a motor
			Assert.True(info.fixUI.activeSelf);
			info.OnFix();
			Assert.Equal(1f, motor.Modifier);
			Assert.Equal(4460f, GM.Instance.Player.Balance);
			Assert.Equal(1, GM.Instance.Player.MechanicPoints);

			VComp filter = car.Get("OilFilter");
			new GameObject("3D").transform.SetParent(filter.transform); // its model, which the test car's filter lacks
			Open(filter).OnRemove();
			Assert.Null(car.Get("OilFilter"));
			Assert.Equal(new[] { filter }, world.garage.GetStoreItems());
			Assert.Contains("remove_part OilFilter", world.events);

			// A click on the empty mount marks it; the stored filter then installs there.
			EmptyNode slot = motor.GetComponentsInChildren<EmptyNode>().Single(n => n.MountPoint == "OilFilterMount");
			// These GM fields are what a click on the mount sets. With them set, the filter's
			// notepad offers to install it.
			GM.installParent = slot.parentSerial;
			GM.installMountPoint = slot.MountPoint;
			info = Open(filter);
			Assert.True(info.installLine.gameObject.activeSelf);
			info.OnInstall();
			Assert.Same(filter, car.Get("OilFilter"));
			Assert.Same(motor, filter.Parent);
			Assert.Empty(world.garage.GetStoreItems());
			// Installing ends GM's installing state.
			Assert.False(GM.Installing);
		}

		[Fact]
		public void SellingALooseSellsItAtItsSellPriceAndSellingTheCarAtItsOwn()
		{
			VComp filter = car.Get("OilFilter");
			new GameObject("3D").transform.SetParent(filter.transform);
			// The event takes the serial as text and takes the part off the car and into the
			// store.
			GM.Instance.Event(GameEventType.UI, "remove_component", filter.serial.ToString());
			NotepadIteminfo info = Open(filter);
			Assert.Equal(new[] { "vcomp.name.OilFilter".i18n(), "vcomp.id.OilFilter".i18n(), "Walea", "100%", "$0.00", "$16.20", "1.00 kg" },
				new[] { info.titleLabel, info.typeText, info.brandText, info.statusText, info.fixingPriceText, info.sellPriceText, info.weightLabel }.Select(t => t.text));
			Assert.Equal("OilFilter", GM.Instance.GetVCompData("id", filter));   // a sub-part row's type label
			Assert.True(info.sellUI.activeSelf);
			// A loose part offers selling, not removal.
			Assert.False(info.removeLine.gameObject.activeSelf);

			info.OnSell();
			// 5000 + 16.20, compared to three decimals.
			Assert.Equal(5016.2f, GM.Instance.Player.Balance, 3);
			Assert.Empty(world.garage.GetStoreItems());
			// Unity destroys an object only at the end of a frame, so the part compares equal to
			// null only after this step.
			EngineLoop.Step(0.02f);
			Assert.True(filter == null);

			World.Window<NotepadCarInfo>("NotepadCarInfo");
			GM.Instance.Event(GameEventType.UI, "car_info");
			// The price is read before selling, because the dialog quotes and pays this amount.
			float price = car.SellPrice;
			GM.Instance.GetUI("NotepadCarInfo").GetComponent<NotepadCarInfo>().OnSell();
			Assert.Equal(new[] { "Charlie: I can get $" + price + " for this car. Shall I sell it?", "Keep it", "Sell it" }, dialogs.Shown());
			dialogs.Press("Sell it");
			Assert.Equal(5016.2f + price, GM.Instance.Player.Balance, 2);
			Assert.Empty(GM.Instance.Player.CarList);
			Assert.Null(GM.Instance.Player.car);
			Assert.Equal(3, GM.Instance.Player.DealerPoints);
		}

		[Fact]
		public void CharlieFillsTheGaragesCanForTenAndRefusesWithoutTheMoney()
		{
			float can = ParkingManager.Instance.GetFuel("garage");
			dialogs.ClickCharlie();
			dialogs.Press("Fill the petrol can");
			Assert.Equal(new[] { "Charlie: I can fill the garage's petrol can with 5 litres for $10.", "No thanks", "Fill it" }, dialogs.Shown());
			dialogs.Press("Fill it");
			// The can costs 10 for 5 litres.
			Assert.Equal(4990f, GM.Instance.Player.Balance);
			Assert.Equal(can + 5f, ParkingManager.Instance.GetFuel("garage"));

			// 9 is below the can's price of 10, so the second request is refused and nothing
			// changes.
			GM.Instance.Player.Balance = 9f;
			dialogs.ClickCharlie();
			dialogs.Press("Fill the petrol can");
			dialogs.Press("Fill it");
			Assert.Equal(9f, GM.Instance.Player.Balance);
			Assert.Equal(can + 5f, ParkingManager.Instance.GetFuel("garage"));
			Assert.Contains("Dialog Charlie,charlie_no_money_no_fuel", world.events);
		}

		[Fact]
		public void TheRevheadUpgradesBonusCarIsBuiltFromItsBlueprintAndParked()
		{
			GM.Instance.Event(GameEventType.UI, "skill_upgrade_revhead");
			Assert.Contains("MaguraKing", GM.Instance.Player.CarList);
			// Gaining a bonus car does not change which car is active.
			Assert.Same(car, GM.Instance.Player.car);
			CarLogic king = GM.Instance.GetCar("MaguraKing");
			Assert.Equal("MaguraKing", king.Model);
			Assert.NotNull(king.Get("Motor"));
		}
	}
}
