/*
 * A dashboard instrument that shows the generator's charge rate. Init fetches the Generator from
 * the car after the base init succeeds, and Update copies ChargeRate into CurrentValue each frame,
 * marking the gauge disconnected while the dashboard isn't current or no generator was found. The
 * warning light is on while the charge rate is zero or below.
 */
using System;
using UnityEngine;


namespace JALVIVIK.Vehicle {
	public class BatteryChargeGauge : Instrument {

		/* References */
		private Generator generator;


		public override void Init() {
			base.Init();

			if (inited) {
				//get refs
				generator = (Generator)car.Get("Generator", "Root");
			}
		}

		private void Update() {
			if (!inited)
				return;

			if (!dashboard.Current || generator == null) {
				Disconnected = true;
				return;
			} else {
				CurrentValue = generator.ChargeRate;
			}
		}

		public override void SetWarningLight(bool disconnected) {
			if (warning == null)
				return;

			if (dashboard.Current && !disconnected) {
				// A rate of exactly 0 counts as not charging and lights the warning.
				bool chargeIsNegative = generator.ChargeRate <= 0f;
				if (warningLight3d != null) {
					warningLight3d.material.SetColor("_EmissionColor", (chargeIsNegative) ? warningLight3dColor : Color.clear);
				}
				SetVisibleWarning(chargeIsNegative);
			} else {
				if (normal != null) {
					normal.SetActive(true);
				}

				if (warningLight3d != null) {
					warningLight3d.material.SetColor("_EmissionColor", Color.clear);
				}

				SetVisibleWarning(false);
			}
		}

		public override void SetProp(VProp newProp) {
			// Any exception from the base SetProp is discarded and never reaches the caller.
			try {
				base.SetProp(newProp);
            } catch(Exception){
            }
		}

		public override VProp GetProp() {
			VProp prop = base.GetProp();

			return prop;
		}
	}
}
