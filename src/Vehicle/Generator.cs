/*
 * Each fixed step this works out the generator's output current from its wear modifier, the motor
 * rpm (capped at 2000) and the drive belt's modifier. It then adds up what the car's electric
 * components draw, and from the two derives a charge rate and a supply ratio that consumers
 * multiply their required current by. Init gathers the electric components and looks up the
 * battery, starter and belt once. Readings come from car.oldFrame, while the output current and
 * ratio are written to car.newFrame by Init, by FixedUpdate and by the not-yet-initialised path.
 */
using UnityEngine;
using System.Collections.Generic;

namespace JALVIVIK.Vehicle
{
    public class Generator : VComp
    {
        private Battery battery;
        private Starter starter;
        private DriveBelt belt;

        [SerializeField]
        private float chargeRate;

        /// <summary>
        /// Share of their required current that consumers actually get, where 1 means full supply;
        /// HeadLight and Horn multiply requiredAmper by it.
        /// </summary>
        private float actualConsumptionRatio;

        private float volt;

        [SerializeField]
        private float amper;

        [SerializeField]
        private float totalConsumption;


        /// <summary>
        /// Filled once in Init, so a component added later is not summed until Init runs again.
        /// </summary>
        private List<VComp> list = new List<VComp>();

        [SerializeField]
        private float maxAmper = 100;


        public float ChargeRate
        {
            get { return chargeRate; }
            set { chargeRate = value; }
        }

        public float ActualConsumptionRatio
        {
            get { return actualConsumptionRatio; }
        }

        public float Volt
        {
            get { return volt; }
            set { volt = value; }
        }

        public float Amper
        {
            get { return amper; }
            set { amper = value; }
        }

        public float MaxAmper
        {
            get { return maxAmper; }
            set { maxAmper = value; }
        }

        public override void Init()
        {
            base.Init();
            list = car.GetComponentsByType("Electric");
            battery = (Battery)car.Get("Battery", "Root");
            starter = (Starter)car.Get("Starter", "Root");
            belt = (DriveBelt)car.Get("DriveBelt", "Root");

            UpdateFrame(car.newFrame);
        }

        void FixedUpdate()
        {
            if (!inited)
            {
                // Until Init succeeds, zero output is published so frame readers see no generator
                // current.
                amper = 0;
                UpdateFrame(car.newFrame);
                return;
            }

            VFrame oldFrame = car.oldFrame;

            // tick is incremented on every step because it is evaluated first; only every 100th
            // step with the motor turning applies wear, and volt follows it, e.g. modifier 0.9
            // gives 12.6.
            if (tick++ % 100 == 0 && oldFrame.rpmMotor > 0)
            {
                if (modifier > 0.1f)
                    modifier -= 0.000000001f * Time.fixedDeltaTime * 60;
                volt = 14 * modifier;
            }

            // Output rises linearly to full maxAmper at 2000 rpm and stays there: with modifier 1,
            // belt modifier 1 and maxAmper 100, 1000 rpm gives 50. Without a belt, output is 0.
            float rpm = (oldFrame.rpmMotor > 2000) ? 2000 : oldFrame.rpmMotor;
            amper = (belt == null) ? 0 : modifier * maxAmper * (rpm / 2000f) * belt.Modifier;

            totalConsumption = 0;
            foreach (VComp comp in list)
            {
                // Only components that are currently drawing count; the starter adds its actual
                // consumption, every other component its full requiredAmper.
                if (comp.consumption > 0)
                {
                    if (comp != starter)
                        totalConsumption += comp.requiredAmper;
                    else if (starter != null)
                        totalConsumption += starter.consumption;
                }
            }

            // Positive means surplus current beyond the demand, negative means a deficit.
            chargeRate = amper - totalConsumption;

            actualConsumptionRatio = 1;
            if (battery != null)
            {
                // With a battery, parts get full power unless generator output plus battery
                // current cannot cover the demand, e.g. output 10 plus battery 20 against demand
                // 40 gives 0.75.
                if (amper + oldFrame.amperBattery < totalConsumption)
                    actualConsumptionRatio = (amper + oldFrame.amperBattery) / totalConsumption;
            }
            else
            {
                // Without a battery, supply is output over demand, e.g. 30 against 60 gives 0.5;
                // it is 0 when either side is 0 and goes above 1 when output exceeds demand.
                actualConsumptionRatio = (amper == 0 || totalConsumption == 0) ? 0 : amper / totalConsumption;
            }

            UpdateFrame(car.newFrame);
        }

        private void UpdateFrame(VFrame frame)
        {
            frame.actualConsumptionGenerator = actualConsumptionRatio;
            frame.amperGenerator = amper;
        }

        /// <summary>
        /// Only a Motor is accepted; if a DriveBelt sits among this object's children, its
        /// distribution must match the motor's or Distribution is returned.
        /// </summary>
        protected override Compatibility InternalCheckCompatibility(VComp comp)
        {
            if (comp.Id == VComponent.Motor)
            {
                Motor motor = (Motor)comp;
                DriveBelt driveBelt = GetComponentInChildren<DriveBelt>();
                if (driveBelt != null)
                {
                    if (motor.distribution != driveBelt.distribution)
                        return Compatibility.Distribution;
                    else
                        return Compatibility.Compatible;
                }
                else
                    return Compatibility.Compatible;
            }

            return Compatibility.Incompatible;
        }

        public override string GetDetailedInfo(string str)
        {
            str = str.Replace("[mass]", string.Format("{0:F1}", mass));
            str = str.Replace("[maxcharge]", string.Format("{0:F0}", maxAmper));

            return str;
        }
    }
}
