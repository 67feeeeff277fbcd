/*
 * Models the fuel tank: it keeps the amount between 0 and maxAmount, makes the tank mass follow
 * the amount, and burns fuel by engine state and load. Each physics step reads car.oldFrame,
 * updates mass and amount, and writes amount and performance into car.newFrame. SetProp and
 * GetProp save the amount and capacity.
 */
using UnityEngine;

namespace JALVIVIK.Vehicle
{
    public class Fuel : VComp
    {
        public float performance = 1f;
        public float maxAmount = 75f;
        [SerializeField]
        private float amount = 20f;
        /// <summary>
        /// Mass per unit of fuel, so 20 units weigh 20.
        /// </summary>
        private float massFactor = 1f;
        private Motor motor;

        public float Amount
        {
            get
            {
                if (amount < 0)
                {
                    return 0;
                }
                return amount;
            }
            set
            {
                amount = value;
                if (amount > maxAmount)
                {
                    amount = maxAmount;
                }
                if (amount < 0)
                {
                    amount = 0;
                }
                else if (float.IsNaN(amount))
                {
                    amount = 5f;
                }
            }
        }
        /// <summary>
        /// 5% of MaxAmount
        /// </summary>
        public float Reservoir
        {
            get
            {
                return maxAmount * 0.05f;
            }
        }

        public override void Init()
        {
            base.Init();
            mass = amount * massFactor;
            if (inited)
            {
                motor = (Motor)car.Get("Motor", "Root");
                if (motor == null)
                {
                    inited = false;
                }
                UpdateFrame(car.newFrame);
            }
        }

        private void FixedUpdate()
        {
            if (!inited)
            {
                return;
            }
            float nMass = amount * massFactor;
            // Mass only updates when it is above the fuel weight by more than 1, or below it. This
            // limits car.SetWeight calls to about one per unit burned. Example: mass 20 updates
            // once the amount falls below 19.
            if ((mass > (nMass + 1f)) || (mass < nMass))
            {
                mass = nMass;
                car.SetWeight(true);
            }

            VFrame frame = car.oldFrame;
            if ((frame.stateMotor == MotorState.Idle) && (amount > 0) && (frame.rpmMotorMax > 0f))
            {
                // Burn rate grows with economy, mixture and the rpm fraction. Example: economy
                // 0.01, step 0.02 s, mixture 1, and 3000 of 6000 rpm burn 0.0001 per step. The
                // rpmMotorMax guard above avoids dividing by zero.
                float consumption = frame.fuelEconomy * Time.deltaTime *
                    frame.mixtureCarb * (frame.rpmMotor / frame.rpmMotorMax);

                Amount -= consumption;
            }
            UpdateFrame(car.newFrame);
        }

        private void UpdateFrame(VFrame frame)
        {
            car.newFrame.fuelAmount = amount;
            car.newFrame.fuelPerformance = performance;
        }

        public override void SetProp(VProp newProp)
        {
            try
            {
                base.SetProp(newProp);
                // maxAmount is set before Amount, so its clamp uses the saved tank size.
                maxAmount = newProp.GetFloat("maxAmount", maxAmount);
                Amount = newProp.GetFloat("amount", amount);
            }
            catch { }
        }

        public override VProp GetProp()
        {
            VProp prop = base.GetProp();

            prop.SetFloat("amount", amount);
            prop.SetFloat("maxAmount", maxAmount);

            return prop;
        }

        public override string GetDetailedInfo(string str)
        {
            str = str.Replace("[capacity]", string.Format("{0:F0}", maxAmount));
            return str;
        }

        public override bool IsGood()
        {
            // With the default 75 capacity, the tank counts as good only above 3.75.
            return amount > Reservoir;
        }
    }
}
