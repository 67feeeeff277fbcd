/*
 * Adds airflow boost to a car when the frame's motor state is Idle and carburetor throttle exceeds
 * one half. Each FixedUpdate reads the throttle from car.oldFrame and scales the result by
 * modifier. It writes the airflow into car.newFrame. Update drives a looping charger sound from
 * the same overBoost value. Init looks up the carburetor, motor and body, and places the bird
 * catcher at hood height. It leaves the part uninitialised when neither carburetor nor motor
 * exists, so no boost is produced.
 */
using UnityEngine;
using System;

namespace JALVIVIK.Vehicle
{
	public class Supercharger : VComp {

        public enum LayoutType
        {
            Low,
            Normal,
            Tower
        }

		public AudioSource chargerSfx;
        [SerializeField]
        protected LayoutType type;
        public float chargerSfxOwnVolume = 1;

		public Transform valves;

        public float maxOverboost = 0.3f;
        private float overBoost;
        public float OverBoost
        {
            get
            {
                return overBoost;
            }
        }

        public GameObject birdCatcher;
        public GameObject belt;
        private Carburetor carb;
	    private Motor motor;
        private Body body;

		public override void Init()
		{
			base.Init ();
            CalcMaxBoost();

            SetBeltVisibility();

            if (inited)
            {
                carb = (Carburetor)car.Get("Carburetor", "Root");
                motor = (Motor)car.Get("Motor", "Root");
                body = (Body)car.Get("Body", "Root");

                if (body != null)
                {
                    // The bird catcher's local position becomes the vertical gap between HoodLevel
                    // and this object's parent, with x and z zeroed.
                    Transform hoodLevelTrans = VFactory.FindChild(body.transform, "HoodLevel");
                    if (hoodLevelTrans != null)
                    {
                        if (birdCatcher != null)
                        {
                            Transform superTrans = this.transform.parent;
                            Vector3 localpos = Vector3.zero;
                            localpos.y = hoodLevelTrans.position.y - superTrans.position.y;
                            birdCatcher.transform.localPosition = localpos;
                        }
                    }
                }

                if (carb == null && motor == null)
                {
                    inited = false;
                }
			}
		}

		private void Update()
		{
            // Runs even when not inited. The sound plays only while overBoost is nonzero, and it
            // stops otherwise.
            if (overBoost != 0)
            {
                if (!chargerSfx.isPlaying)
                {
                    chargerSfx.loop = true;
                    chargerSfx.Play();
                }

                // Volume rises from half to full as overBoost reaches maxOverboost. Pitch at full
                // boost and 4000 RPM is 0.5 + 0.7 = 1.2.
                chargerSfx.volume = sfxVolume * chargerSfxOwnVolume * (0.5f + 0.5f * (overBoost / maxOverboost));
                chargerSfx.pitch = 0.5f + (overBoost / maxOverboost) * 0.7f * ((float)car.RPM / 4000);
            }
            else
            {
                if (chargerSfx.isPlaying)
                {
                    chargerSfx.Stop();
                }
            }
		}

		private void FixedUpdate()
		{
			if (!inited)
				return;

            VFrame frame = car.oldFrame;
            overBoost = 0;
            if (frame.stateMotor == MotorState.Idle)
            {
                // Throttle from 0.5 to 1 maps linearly onto the boost. For example, 0.75 gives
                // half of maxOverboost.
                if(frame.throtleCarb > 0.5)
                    overBoost = maxOverboost * ((frame.throtleCarb - 0.5f) * 2);

                if (valves != null)
                {
                    // The valves open up to 90°, with throttle capped at 1.
                    float angle = 90 * Mathf.Min(1, frame.throtleCarb);
                    valves.localRotation = Quaternion.Euler(new Vector3(0, 0, -angle));
                }
            }

            UpdateFrame(car.newFrame);
		}

		private void UpdateFrame(VFrame frame)
		{
			// With overBoost 0.3 and modifier 1, the airflow is 1.3.
			frame.airFlow = (1 + overBoost) * modifier;
		}


		private void SetBeltVisibility()
		{
			if (belt == null)
				return ;
			// Without a car, the belt is shown. With a car, it is shown only in Editing mode.
			if(car == null){
				belt.SetActive(true);
				return ;
			}

			belt.SetActive (car.EditMode == CarLogic.MechanicMode.Editing);
		}

        private void CalcMaxBoost()
        {
            // Overwrites the serialized value from the layout: Low gives 0.2, Normal 0.4 and Tower
            // 0.6.
            maxOverboost = 0.2f + (int)type * 0.2f;
        }


		protected override void InternalCommand(InternalCommandType command)
		{
			switch (command)
			{
			case InternalCommandType.MechanicModeChanged:
				if (belt != null)
					SetBeltVisibility();
				break;
			}
		}

		protected override Compatibility InternalCheckCompatibility (VComp comp)
		{
			if (comp.Id == VComponent.Carburetor)
			{
				Carburetor carb = (Carburetor)comp;

                // Low and Normal layouts fit V6 or V8 carburetors; Tower fits only V8. Any other
                // distribution reports Distribution.
                switch (type)
                {
                    case LayoutType.Low:
                    case LayoutType.Normal:
                        switch (carb.distribution)
                        {
                            case Motor.Distributions.V6:
                            case Motor.Distributions.V8:
                                return Compatibility.Compatible;
                            default:
                                return Compatibility.Distribution;
                        }
                    case LayoutType.Tower:
                        switch (carb.distribution)
                        {
                            case Motor.Distributions.V8:
                                return Compatibility.Compatible;
                            default:
                                return Compatibility.Distribution;
                        }
                }
			}

			// Reached for any component that is not a carburetor.
			return Compatibility.Incompatible;
		}

		public override void OnSFXVolumeChanged (float volume)
		{
			if (chargerSfx != null)
				chargerSfx.volume = volume * chargerSfxOwnVolume;
		}

		public override string GetDetailedInfo (string str)
		{
            // Recomputed so the shown value follows the layout even before Init.
            CalcMaxBoost();
            
			str = str.Replace ("[boost]", string.Format ("{0:F1}", maxOverboost));

			return str;
		}

	}
}
