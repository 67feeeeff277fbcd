/*
 * Shows the car's speed on a dashboard instrument, and on instruments that are not brand dependent
 * shows the stand only for racing dashboards.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.Vehicle
{
    public class Speedometer : Instrument
    {
        public GameObject standMesh;
        public override void Init() {
            base.Init();

            if (inited && !brandDependent && standMesh != null)
                standMesh.SetActive(this.dashboard.type == Dashboard.DashboardType.Racing);
        }
        void Update() {
            if (!inited) return;

            this.CurrentValue = car.speed;
        }
    }

}
