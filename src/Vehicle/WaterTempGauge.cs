/*
 * Feeds the dashboard gauge with the water temperature of the car's "Water" part. The gauge is
 * marked disconnected when the dashboard is not current or the part is missing.
 */
using JALVIVIK.DirtyRace;

namespace JALVIVIK.Vehicle
{
    public class WaterTempGauge : Instrument
    {
        private Water water;

        public override void Init()
        {
            base.Init();

            // The part is looked up only when base initialisation succeeded.
            if(!inited) return;

            water = (Water)car.Get("Water", "Root");
        }

        void Update()
        {
            if(!inited) return;

            if(!dashboard.Current)
            {
                this.Disconnected = true;
                return;
            }

            if(water != null)
            {
                this.CurrentValue = water.Temperature;
            }
            else
            {
                this.Disconnected = true;
            }
        }

        public override void SetProp(VProp newProp)
        {
            // Any exception from the base SetProp is swallowed, so a failing property leaves the
            // gauge as it was.
            try
            {
                base.SetProp(newProp);
            }
            catch(System.Exception)
            {
            }
        }

        public override VProp GetProp()
        {
            VProp prop = base.GetProp();

            return prop;
        }
    }
}
