/*
 * Like the charge gauge, but shows the battery's voltage and marks itself disconnected when the
 * dashboard isn't current or no battery was found.
 */
using System;

namespace JALVIVIK.Vehicle {
	public class BatteryLevelGauge : Instrument {

		/* References */
		private Battery battery;


		public override void Init() {
			base.Init();

			if (inited) {
				//get refs
				battery = (Battery)car.Get("Battery", "Root");
			}
		}

		void Update() {
			if (!inited)
				return;

			if (!dashboard.Current) {
				Disconnected = true;
				return;
			}

			if (battery != null) {
				CurrentValue = battery.Volt;
			} else {
				Disconnected = true;
			}

		}

		public override void SetProp(VProp newProp) {
			// Exceptions from the base SetProp are discarded here as well.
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
