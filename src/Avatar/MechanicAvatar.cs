/*
 * Avatar that switches between a locomotion animator and the mechanic animator according to Mode,
 * and re-runs ResetAnimator on every Mode assignment. Awake makes sure a MechanicMaleAnimator
 * component exists before base setup runs. In LOCO mode FixedUpdate defers to the base avatar; in
 * MECHANIC mode it only forwards the turn axis as Direction.
 */
using JALVIVIK.Avatar.Animation;
using UnityEngine;

namespace JALVIVIK.Avatar
{
    public sealed class MechanicAvatar : LocoAvatar
    {
        [SerializeField]
        private Modes mode;

        public Modes Mode
        {
            get { return mode; }
            set
            {
                mode = value;
                ResetAnimator();
            }
        }



        /// <summary>
        /// Male mechanic animator
        /// </summary>
        [HideInInspector]
        public MechanicMaleAnimator mechanicMale;


        protected override void Awake()
        {
            // An existing component is reused, and one is added only when none is present.
            mechanicMale = gameObject.GetComponent<MechanicMaleAnimator>();

            if (mechanicMale == null)
                mechanicMale = gameObject.AddComponent<MechanicMaleAnimator>();

      

            if (mechanicMale == null)
                throw new System.ArgumentNullException("Cannot create MechanicAnimator!");

            base.Awake();
        }


        public override void ResetAnimator()
        {
            // The mechanic animator is disabled first, so in LOCO mode it stays off after the base
            // reset.
            mechanicMale.enabled = false;

            switch (mode)
            {
                case Modes.LOCO:
                    currentAnimator = (animType == AnimType.FEMALE ? avatarFemale : avatarMale);
                    break;
                case Modes.MECHANIC:
                    currentAnimator = mechanicMale;
                    break;

            }

            base.ResetAnimator();
        }

        protected override void FixedUpdate()
        {

            if (currentAnimator != null)
            {

                switch (mode)
                {
                    case Modes.LOCO:
                        base.FixedUpdate();
                        break;
                    case Modes.MECHANIC:
                        // In MECHANIC mode, no other input reaches the animator from here.
                        currentAnimator.SetFloat("Direction", GetAxis(turnAxis));
                        
  
                        break;
                }


            }

      
        }

        public enum Modes
        {
            LOCO,
            MECHANIC
        };
    }
}
