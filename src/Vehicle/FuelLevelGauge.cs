/*
 * Dashboard gauge that shows the car's fuel tank fill as a fraction from 0 to 1. It marks itself
 * disconnected when its dashboard is not current or no fuel part was found.
 */
using UnityEngine;
using System;

namespace JALVIVIK.Vehicle
{
    public class FuelLevelGauge : Instrument
    {
        private Fuel fuel;

        public override void Init ()
        {
            base.Init ();
            if (inited) {
                // The fuel part is resolved only when base initialisation succeeded.
                fuel = (Fuel)car.Get("Fuel", "Root");
            }
        }

        void Update () {
            if(!inited)
                return;

            if (!dashboard.Current || fuel == null) {
                Disconnected = true;
            } else {
                // Fill fraction, e.g. 30 of 60 units shows 0.5.
                CurrentValue = fuel.Amount/fuel.maxAmount;
            }
        }

        public override void SetProp (VProp newProp)
        {
            // Exceptions thrown by the base property setter are caught here and do not leave this
            // method.
            try {
                base.SetProp (newProp);
            } catch (System.Exception) {
            }
        }

        public override VProp GetProp ()
        {
            VProp v = base.GetProp ();

            return v;
        }
    }
}
