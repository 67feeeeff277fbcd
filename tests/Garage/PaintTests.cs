/*
 * Tests the garage paint service from choosing to paying. The constructor puts the player's car on
 * the lift with half its body rusted. It then builds the paint icon and its colour, stripe and rim
 * panels by field wiring, and hooks every stripe and rim toggle to its panel's ToggleChanged.
 * Choose opens the icon, activates each panel, clicks the palette and ticks one stripe and one rim
 * toggle. One test pays through the popup that closing the panel raises. The other pays with too
 * little money and finds the body unchanged.
 */
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.GarageJobs
{
	/// <summary>The paint shop: colour, stripes and rim preset, their price, paying.</summary>
	public class PaintTests : WorldTest
	{
		readonly CarLogic car;
		readonly Body body;
		readonly ServiceIcon icon;
		readonly Toggle[] stripes;
		readonly Toggle[] rimColors;

		public PaintTests()
		{
			car = world.CarInGarage();
			body = (Body)car.Get("Body");
			// Half rust enters the paint price. The paying test expects paying to reset it to 0.
			body.Rust = 0.5f;
			BodyPaint bodyPaint = body.GetComponent<BodyPaint>();
			bodyPaint.stripe2 = bodyPaint.stripe1; // the test car's body has stripe A's asset only

			// The paint icon of the service bar; its panel holds the colour, stripe and rim panels.
			GameObject bar = new GameObject("ServiceIcons");
			// The icon sits at ServiceIcons/Icons/PaintIcon under the world root, which gives the
			// icon a bar two levels up.
			bar.transform.SetParent(world.root.transform);
			GameObject go = new GameObject("PaintIcon", typeof(RectTransform));
			// The icon stays inactive until everything under it is wired, so its scripts get no
			// enable messages before the setup finishes.
			go.SetActive(false);
			go.transform.SetParent(new GameObject("Icons").transform);
			go.transform.parent.SetParent(bar.transform);
			// Wiring gives the icon its panel child, which Panel needs as the parent of the three
			// panels, so this must come first.
			icon = World.Wired<ServiceIcon>(go);
			icon.serviceType = ServiceIcon.ServiceType.Paint;

			GameObject colour = Panel("BodyPaintPanel");
			PaintPanel paint = World.Wired<PaintPanel>(colour);
			paint.colorPalette = new GameObject("Palette", typeof(RectTransform)).AddComponent<ColorPickerImage>();
			paint.colorPalette.transform.SetParent(colour.transform, false);
			paint.colorPalette.rectTransform.sizeDelta = new Vector2(100f, 100f);
			// A red-to-blue gradient makes the slider's start pure red, which both tests check as
			// the paint colour.
			paint.gradient = new Gradient { colorKeys = new[] { new GradientColorKey(Color.red, 0f), new GradientColorKey(Color.blue, 1f) } };
			StripesPanel stripesPanel = World.Wired<StripesPanel>(Panel("StripesPanel"));
			// The array keeps the order A to H, so index 1 in Choose is stripe B.
			stripes = new[] { stripesPanel.stripeA, stripesPanel.stripeB, stripesPanel.stripeC, stripesPanel.stripeD,
				stripesPanel.stripeE, stripesPanel.stripeF, stripesPanel.stripeG, stripesPanel.stripeH };
			RimPanel rimPanel = World.Wired<RimPanel>(Panel("RimPanel"));
			// There are twelve rim preset toggles, and Choose ticks index 2.
			rimColors = new Toggle[12];
			for (int i = 0; i < rimColors.Length; i++)
			{
				rimColors[i] = new GameObject("Rim" + i).AddComponent<Toggle>();
				rimColors[i].transform.SetParent(rimPanel.transform);
				// Each toggle calls RimPanel.ToggleChanged when its value changes, as a wired
				// scene toggle would.
				rimColors[i].onValueChanged.AddListener(on => rimPanel.ToggleChanged());
			}
			rimPanel.colors = rimColors;
			foreach (Toggle t in stripes)
			{
				t.targetGraphic = t.gameObject.AddComponent<Image>();
				// Stripe toggles likewise report to StripesPanel.ToggleChanged.
				t.onValueChanged.AddListener(on => stripesPanel.ToggleChanged());
			}
			// The icon is activated only after every panel and toggle is wired.
			go.SetActive(true);
			// Events raised during setup are dropped, so the tests only see those their own
			// actions raise.
			world.events.Clear();
		}

		/// <summary>
		/// Each panel is an inactive child of the icon's panel, and Choose activates all of them.
		/// </summary>
		GameObject Panel(string name)
		{
			GameObject go = new GameObject(name, typeof(RectTransform));
			go.SetActive(false);
			go.transform.SetParent(icon.panel.transform);
			return go;
		}

		/// <summary>Opens the paint panel, picks the palette's top right corner at the slider's
		/// start (pure red), stripe B beside the body's stripe A, and rim preset 2.</summary>
		void Choose()
		{
			icon.OnClick();
			foreach (Transform panel in icon.panel.transform)
			{
				panel.gameObject.SetActive(true);
			}
			// This is the mouse position that the palette's OnMouseClick reads, measured against
			// the palette's 100 by 100 rect.
			Input.mousePosition = new Vector3(50f, 50f, 0f);
			icon.panel.GetComponentInChildren<PaintPanel>().OnMouseClick();
			stripes[1].isOn = true;
			rimColors[2].isOn = true;
			// One engine step lets the panels react to the toggles before the price and the body
			// are read.
			EngineLoop.Step(0.02f);
		}

		[Fact]
		public void ChoicesArePricedAndPayingAppliesThem()
		{
			Choose();
			Assert.Equal(Color.red, body.Paintcolor);
			Assert.Equal("$600.00", icon.priceText.text);
			// Closing the panel asks whether to pay for the new paint or lose it.
			Tests.Profiles.Ui.Popup();
			icon.OnClick();
			Popup popup = GM.Instance.GetUI("Popup").GetComponent<Popup>();
			Assert.Equal(("New paint", "Pay $600.00 for the new paint, or lose it?", "Lose it", "Pay"),
				(popup.title.text, popup.text.text, popup.answer1.text, popup.answer2.text));
			// The second answer is the "Pay" button.
			popup.OnAnswer2Click();

			// 150 + 2 x 150 x rust 0.5, stripes 100, four steel rims at 50
			Assert.Equal(4400f, GM.Instance.Player.Balance);
			Assert.Contains("paint_car 600.0", world.events);
			Assert.Equal(PaintMode.Normal, body.BodyMode);
			Assert.Equal(Color.red, body.Paintcolor);
			Assert.Equal(3, body.Stripetype);
			Assert.Equal(0f, body.Rust);
			Assert.All(car.GetComponentsInChildren<Rim>(), rim => Assert.Equal(0.95f, rim.Metallic));
			// Paying also closes the paint panel.
			Assert.False(icon.panel.activeSelf);
		}

		[Fact]
		public void TooLittleMoneyRefusesAndTheCarKeepsItsPaint()
		{
			Color before = body.Paintcolor;
			// This balance equals the $600 price, and the shown asserts expect the payment to be
			// refused even so.
			GM.Instance.Player.Balance = 600f;
			Choose();
			// The test pays directly, without the closing popup.
			icon.PayForPaint();

			Assert.Equal(600f, GM.Instance.Player.Balance);
			Assert.Contains("Message You don't have enough money.", world.events);
			Assert.Equal(before, body.Paintcolor);
			// The stripe stays 1 and the rust 0.5, so nothing of the choice reaches the body.
			Assert.Equal(1, body.Stripetype);
			Assert.Equal(0.5f, body.Rust);
		}
	}
}
