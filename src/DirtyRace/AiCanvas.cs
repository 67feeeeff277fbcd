/*
 * Shows one AI car's debug state on a UI panel. Start places the row by the AI's sibling index,
 * sets the car name and paint color, and records the full widths of the throttle and brake bars.
 * Each frame Update copies the driver's flags into toggles, prints speeds and track positions as
 * text, and scales the bars by the AI's acceleration and brake values. A visibility toggle shows
 * or hides the background.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{

	public class AiCanvas : MonoBehaviour
	{
		public Toggle visibilitySwitch;
		public Image backGround;

		public Image image;
		public Image carColor;
		public Text carname;
		public Text gearText;

		public Toggle blockedLeft;
		public Toggle blockedRight;
		public Toggle canOvertakeLeft;
		public Toggle canOvertakeRight;
		public Toggle overtakeLeft;
		public Toggle overtakeRight;
		public Toggle overtakeWait;

		public Toggle curveLeft;
		public Toggle curveRight;

		public Text speedText;
		public Text desiredSpeedText;
		public Text brakeDistanceText;
		public Text steeringAngleText;
		public Text positionOnTrackText;
		public Text distanceFromMidlineText;

		public Image accelerationIndicator;
		public Image brakeIndicator;

		public Vehicle.CarAI ai;

		private float accelWidth;
		private float brakeWidth;

		void Start()
		{
			if (ai != null)
			{
				if (ai.car != null)
				{
					// Each AI sibling gets its own row 40 units lower, so the sibling at index 2
					// sits at y = -80.
					image.rectTransform.anchoredPosition = new Vector2(0, ai.transform.GetSiblingIndex() * -40);
					carname.text = ai.car.name;

					// If no body part is found under this lookup, the color swatch is set to
					// clear.
					Vehicle.Body body = (Vehicle.Body)ai.car.Get("Body", "Root");

					if (body != null)
					{
						carColor.color = body.Paintcolor;
					} else
					{
						carColor.color = Color.clear;
					}
				}
			}

			if (accelerationIndicator != null)
			{
				// The authored widths are kept as full scale, because Update overwrites sizeDelta
				// every frame.
				accelWidth = accelerationIndicator.rectTransform.sizeDelta.x;
			}

			if (brakeIndicator != null)
			{
				// Abs stores the brake bar's width as a positive magnitude.
				brakeWidth = Mathf.Abs(brakeIndicator.rectTransform.sizeDelta.x);
			}
		}

		void Update()
		{
			if (ai != null)
			{
				if (ai.car != null)
				{
					backGround.gameObject.SetActive(visibilitySwitch.isOn);

					string text;
					// Gear 0 shows as R and gear 1 as N. Forward gears are shifted down by one, so
					// gear 3 displays as 2.
					switch (ai.car.Gear)
					{
						case 0: text = "R"; break;
						case 1: text = "N"; break;
						default: text = (ai.car.Gear - 1).ToString(); break;
					}

					gearText.text = text;

					blockedLeft.isOn = ai.car.Driver.blockedLeft;
					blockedRight.isOn = ai.car.Driver.blockedRight;
					overtakeLeft.isOn = ai.car.Driver.overtakeLeft;
					overtakeRight.isOn = ai.car.Driver.overtakeRight;
					canOvertakeLeft.isOn = ai.car.Driver.canOvertakeLeft;
					canOvertakeRight.isOn = ai.car.Driver.canOvertakeRight;
					overtakeWait.isOn = ai.overtakeWait;

					curveLeft.isOn = ai.car.Driver.leftCurve;
					curveRight.isOn = ai.car.Driver.rightCurve;

					speedText.text = string.Format("{0:F0}", ai.speed);
					desiredSpeedText.text = string.Format("{0:F0}", ai.desiredSpeed);
					brakeDistanceText.text = string.Format("{0:F0}", ai.freeDistance);
					steeringAngleText.text = string.Format("{0:F2}", ai.car.SteerAngle);
					positionOnTrackText.text = string.Format("{0:F1}", ai.car.Driver.positionOnTrack);
					distanceFromMidlineText.text = string.Format("{0:F2}", ai.car.Driver.distanceFromMidline);

					// The bars scale linearly with the inputs. With an authored width of 200, an
					// acceleration of 0.5 gives a width of 100, and the height is fixed at 25.
					accelerationIndicator.rectTransform.sizeDelta = new Vector2(ai.acceleration * accelWidth, 25.0f);
					brakeIndicator.rectTransform.sizeDelta = new Vector2(ai.brake * brakeWidth, 25.0f);
				}
			}
		}
	}

}
