/*
 * Dashboard instrument for the car's oil temperature: it looks up the root Oil part once in Init
 * and copies its Temperature to CurrentValue every frame. When the dashboard is not current or no
 * Oil part was found, it sets Disconnected instead.
 */
using JALVIVIK.Vehicle;
using System;
using UnityEngine;

namespace JALVIVIK.Vehicle
{
    public class OilTempGauge : Instrument
    {

        private Oil oil;

        public override void Init()
        {
            base.Init();
            if (inited)
            {
                oil = (Oil)car.Get("Oil", "Root");
            }
        }

        private void Update()
        {
            if (!inited)
            {
                return;
            }
            if (!dashboard.Current || oil == null)
            {
                Disconnected = true;
                return;
            }
            CurrentValue = oil.Temperature;
        }

        public override void SetProp(VProp newProp)
        {
            // Any exception from the base setter is discarded, leaving whatever state the base had
            // reached.
            try
            {
                base.SetProp(newProp);
            }
            catch (Exception)
            {
            }
        }
        
        public override VProp GetProp()
        {
            VProp vp = base.GetProp();
            return vp;
        }
    }
}
