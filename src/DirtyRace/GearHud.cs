/*
 * Each frame writes the active car's gear to the UI Text, or to the TextMesh only when the Text is
 * unset; gear 0 shows R, 1 shows N, 2 shows 1.
 */
using UnityEngine;
using UnityEngine.UI;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
	public class GearHud : MonoBehaviour
	{
		public Text gear;
		public TextMesh gear3d;

		private static readonly string[] digits = new string[] 
		{
	      "R", "N", "1", "2", "3", "4", "5", "6", "7", "8", "9"
		};
		
		private void Update()
		{
			if (gear == null && gear3d == null) return;
			
			CarLogic car = RaceManager.Instance.ActiveCar;
			if (car == null) return;
			
			if (gear != null)
			{
				gear.text = digits[car.Gear];
			}
			else if (gear3d != null)
			{
				gear3d.text = digits[car.Gear];
			}
		}
	}
}
