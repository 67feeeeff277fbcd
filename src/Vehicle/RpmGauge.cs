using System;
using UnityEngine;


namespace JALVIVIK.Vehicle
{
	/// <summary>
	/// RPM Gauge instrument class.
	/// Controlling a RPM Gauge's rpm.
	/// </summary>
	public class RpmGauge : Instrument
	{
		public GameObject standMesh;

		/// <summary>
		/// The stand mesh shows only on Racing dashboards, and only for gauges that are not brand
		/// dependent.
		/// </summary>
		public override void Init()
		{
			base.Init();

			// Enable the stand mesh for racing mode
			if (inited && !brandDependent && standMesh != null) {
                standMesh.SetActive(dashboard.type == Dashboard.DashboardType.Racing);
            }
        }
        
        void Update()
        {
			if (!inited) {
                return;
            }

			// The needle follows the car's RPM on every frame once Init has completed.
			CurrentValue = car.RPM;
		}

		/// <summary>
		/// Sets property
		/// </summary>
		public override void SetProp(VProp newProp)
		{
			// Any exception from the base setter is ignored, so a bad property leaves the gauge as
			// it was.
			try
			{
				base.SetProp(newProp);
			}
			catch (Exception)
			{}
		}

		/// <summary>
		/// Returns current property
		/// </summary>
		public override VProp GetProp()
		{
			VProp _prop = base.GetProp();			
			
			return _prop;
		}
    }
}
