/*
 * Drives a pair of lens flares and lights from the car's gear: at gear 0 they glow, scaled by
 * modifier, and in any other gear they are switched off.
 */
using UnityEngine;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace {
	public class Revlight: MonoBehaviour {
	
		public CarLogic car;

		public LensFlare leftFlare;
		public LensFlare rightFlare;
		public Light leftLight;
		public Light rightLight;

		float flareBrightness = 17;
		float lightIntensity = 1;

		[SerializeField, Range (0.0f, 1.0f)]
		float modifier = 1;
		public float Modifier {
			get { return modifier; }
			set { modifier = value; }
		}

		void Awake () {
			if (leftFlare == null) return;
			if (rightFlare == null) return;
			if (leftLight == null) return;
			if (rightLight == null) return;
		}
		
		void Update () {
			if (car.Gear == 0) {
				// Flare brightness falls with the square root of the distance to the active
				// camera; 4 units away gives 17 / 2 = 8.5 before modifier. A camera at the world
				// origin leaves the divisor at 1.
				Vector3 v = CameraManager.Instance.ActiveCamera.transform.position;
				float x = 1;
				if (v != Vector3.zero)
					x = Mathf.Sqrt (Vector3.Distance (leftFlare.transform.position, v));
				leftFlare.brightness = flareBrightness / x * modifier;
				if (v != Vector3.zero)
					x = Mathf.Sqrt (Vector3.Distance (rightFlare.transform.position, v));
				rightFlare.brightness = flareBrightness / x * modifier;
				leftLight.intensity = lightIntensity * modifier;
				rightLight.intensity = lightIntensity * modifier;				
			} else {
				leftFlare.brightness = 0;
				rightFlare.brightness = 0;
				leftLight.intensity = 0;
				rightLight.intensity = 0;
			}
		}
	}
}
