/*
 * Builds the test car through TestCar and VFactory and checks what assembly produces: the part
 * count, the frame mount, each part's registration, blueprint templates and their overrides,
 * cleanup after a failed build, the save-and-load round trip, and CarLogic's registry operations.
 * Tests register TestCar's prefabs first, and where a blueprint text is needed, Blueprint stores
 * it as a TextAsset resource so VFactory reads it as it would a file. EngineLoop.Step advances a
 * frame wherever an assertion depends on work done after creation, such as initialisation or the
 * destruction of removed objects.
 */
using System;
using System.Reflection;
using System.Text;
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>VFactory assembles a car from its blueprint and part prefabs, saves and loads
	/// it as VProp records, and CarLogic keeps the parts list.</summary>
	public class AssemblyTests : EngineTest
	{
		[Fact]
		public void BlueprintCarIsAssembledOnItsFrameWithEveryPartRegistered()
		{
			CarLogic car = TestCar.Build();
			// All the asserts below are taken after one 60 Hz frame has run on the fresh car.
			EngineLoop.Step(1f / 60f);

			Assert.True(car.Inited);
			Assert.Same(car, GM.Instance.GetCar("TestCar"));
			// 43 is the default blueprint's part count; later tests reuse it to show that template
			// lines, overrides and skipped lines add no parts.
			Assert.Equal(43, car.parts.Count);
			Assert.Equal("FrameMount", car.Get("Frame").transform.parent.name);
			Assert.Equal(4, car.tires.Count);
			Assert.Equal(2000f, car.MaxBrakePower);
			Assert.Equal(300f, car.MaxTorque);
			Assert.NotNull(car.gearBox);
			Assert.NotNull(car.diff);
			Assert.All(car.parts, p => Assert.Same(car, p.Car));
			Assert.All(car.tires, t => Assert.NotNull(t.WheelC));
			// The hub found by mount name and the hub the rear-left tire links to must be one
			// object.
			Assert.Same(car.Get("Hub", "SuspensionMountRL"), ((Tire)car.Get("Tire", "SuspensionMountRL")).GetHub());
		}

		[Fact]
		public void TemplateLinesAreReplacedWithTheirCustomDataAndAddNothing()
		{
			TestCar.RegisterPrefabs();
			// The variant blueprint overrides only the rear-left tire, so the count stays 43 and
			// the front-left tire keeps pressure 0.8 and modifier 1.
			CarLogic car = VFactory.Instance.CreateCar("Variant", "TestCarVariant");

			Assert.Equal(43, car.parts.Count);
			Tire rl = (Tire)car.Get("Tire", "SuspensionMountRL");
			Tire fl = (Tire)car.Get("Tire", "SuspensionMountFL");
			Assert.Equal(0.5f, rl.Pressure);
			Assert.Equal(0.9f, rl.Modifier);
			Assert.Equal(0.8f, fl.Pressure);
			Assert.Equal(1f, fl.Modifier);
		}

		/// <summary>Supplies a blueprint text as the asset Configs/Blueprints/&lt;name&gt;, as its file
		/// there would be (in code, so its line endings are exactly the ones written).</summary>
		static void Blueprint(string name, string text)
		{
			// The TextAsset constructor taking a name and bytes is non-public, so reflection calls
			// it; the asset goes under VFactory.blueprintsPath plus the name, the path CreateCar
			// loads from.
			Resources.AddAsset(VFactory.blueprintsPath + name, (TextAsset)Activator.CreateInstance(typeof(TextAsset),
				BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { name, Encoding.UTF8.GetBytes(text) }, null));
		}

		[Fact]
		public void AMissingTemplateFailsTheCarWhileAShortLineIsSkippedAndCrlfLinesLoad()
		{
			TestCar.RegisterPrefabs();
			// NoTemplate names a template that does not exist, ShortLine's tire line has only two
			// fields, and Crlf ends its lines with \r\n, so "0.5" must still parse with a trailing
			// \r.
			Blueprint("NoTemplate", "template,Nowhere\nTire,SuspensionMountRL,TireMount,Tire,Walea\n");
			Blueprint("ShortLine", "template,Base\nTire,SuspensionMountRL\n");
			Blueprint("Crlf", "template,Base\r\nTire,SuspensionMountRL,TireMount,Tire,Walea,pressure=0.5\r\n");

			// A missing template makes CreateCar return null, while a short line is skipped and
			// the base car's 43 parts remain.
			Assert.Null(VFactory.Instance.CreateCar("NoTemplate"));
			Assert.Equal(43, VFactory.Instance.CreateCar("ShortLine").parts.Count);
			CarLogic crlf = VFactory.Instance.CreateCar("Crlf");
			Assert.NotNull(crlf);
			Assert.Equal(0.5f, ((Tire)crlf.Get("Tire", "SuspensionMountRL")).Pressure);
		}

		[Fact]
		public void ACarThatFailsToBuildLeavesNoObjectOrPartBehind()
		{
			TestCar.RegisterPrefabs();
			// Frameless holds only a Stats line and no frame, so its build must fail after it has
			// created that part.
			Blueprint("Frameless", "Stats,Root,StatsMount,Stats,Walea\n");

			Assert.Null(VFactory.Instance.CreateCar("NoSuchModel"));
			Assert.Null(VFactory.Instance.CreateCar("Frameless"));
			// Unity destroys objects at the end of the frame, so the lookups come after one Step.
			EngineLoop.Step(1f / 60f);

			Assert.Null(GameObject.Find("NoSuchModel"));
			Assert.Null(GameObject.Find("Frameless"));
			Assert.Null(VFactory.Instance.GetPart(1));   // the frameless car's Stats
		}

		[Fact]
		public void ASwayBarInitedOutsideACarKeepsItsModelScaleInThePartPreview()
		{
			// A sway bar with a "3D/Bar" model is initialised on its own, with no car around it.
			SwayBar bar = TestCar.Prefab<SwayBar>("SwayBar", VComponent.SwayBar, SubSystem.Drive, 60f, 4f, "3D/Bar");
			bar.Init();

			// The notepad's preview: a copy of the part's "3D" model, its pose restored.
			GameObject preview = UnityEngine.Object.Instantiate(bar.transform.Find("3D").gameObject);
			// Restoring the initial pose onto the copy must leave the bar child at unit scale.
			bar.RestoreInitialTransform(preview);
			Assert.Equal(Vector3.one, preview.transform.GetChild(0).localScale);
		}

		[Fact]
		public void SavedCarLoadsBackWithItsPartsAndANewPartGetsAFreeSerial()
		{
			// The save round trip needs a profile to exist.
			Assert.NotNull(Profile.Instance);
			CarLogic car = TestCar.Build("Saved");
			car.fuel.Amount = 12f;
			((Tire)car.Get("Tire", "SuspensionMountRL")).Pressure = 0.6f;
			car.motor.Modifier = 0.7f;
			VFactory.Instance.Save(car);
			// The old car is removed and a frame run before rebuilding, so Build("Saved") loads
			// from the save rather than finding the old object.
			GM.Instance.RemoveCar("Saved");
			EngineLoop.Step(1f / 60f);

			car = TestCar.Build("Saved");
			EngineLoop.Step(1f / 60f);

			Assert.Equal(43, car.parts.Count);
			Assert.Equal(12f, car.fuel.Amount);
			Assert.Equal(0.6f, ((Tire)car.Get("Tire", "SuspensionMountRL")).Pressure);
			Assert.Equal(0.7f, car.motor.Modifier);
			Assert.Equal("TireMount", car.Get("Tire", "SuspensionMountRL").transform.parent.name);
			// A part created after loading must take a serial that none of the loaded parts
			// already uses.
			VComp bought = VFactory.Instance.CreatePart("Tire", "Tire", "Walea");
			Assert.NotNull(bought);
			Assert.DoesNotContain(car.parts, p => p.serial == bought.serial);
		}

		[Fact]
		public void RegistryFindsReplacesAndRemovesParts()
		{
			CarLogic car = TestCar.Build();
			// Every part must be found again by its PropName.
			Assert.All(car.parts, p => Assert.Same(p, car.GetByFullname(p.PropName)));
			VComp oldTire = car.Get("Tire", "SuspensionMountRL");
			// Registering a part that is already registered must not add it twice.
			car.Register(oldTire);
			Assert.Equal(43, car.parts.Count);

			GameObject storage = new GameObject("Storage");
			VComp newTire = VFactory.Instance.CreatePart("Tire", "Tire", "Walea");
			newTire.transform.SetParent(storage.transform);
			// Replace puts the new tire on the old one's TireMount, moves the old tire under the
			// new one's former parent, and deactivates it.
			Assert.True(car.Replace(oldTire, newTire));

			Assert.Same(newTire, car.Get("Tire", "SuspensionMountRL"));
			Assert.Equal("TireMount", newTire.transform.parent.name);
			Assert.Contains(newTire, car.tires);
			Assert.DoesNotContain(oldTire, car.parts);
			Assert.Same(storage.transform, oldTire.transform.parent);
			Assert.False(oldTire.gameObject.activeSelf);

			// Remove unregisters the part and clears its Car, so the count drops from 43 to 42.
			VComp stats = car.Remove("Stats");
			Assert.DoesNotContain(stats, car.parts);
			Assert.Null(stats.Car);
			Assert.Equal(42, car.parts.Count);
		}
	}
}
