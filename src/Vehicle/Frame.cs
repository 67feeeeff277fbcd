/*
 * Holds the chassis centre of mass and wheel dimensions, and places the four suspension anchor
 * objects from them. Init copies com to the car's rigidbody when inited and then positions the
 * anchors. The CenterOfMass setter applies changes at once, and SetProp repositions the anchors
 * after loading.
 */
using UnityEngine;

namespace JALVIVIK.Vehicle
{
    public class Frame : VComp
    {
        public GameObject suspensionPositionFR;
        public GameObject suspensionPositionFL;
        public GameObject suspensionPositionRR;
        public GameObject suspensionPositionRL;
        [SerializeField]
        private Vector3 com;
        public float wheelBase;
        [UnityEngine.Serialization.FormerlySerializedAs("track")]
        public float frontTrack;
        public float rearTrack;

        public Vector3 CenterOfMass
        {
            get
            {
                return com;
            }
            set
            {
                com = value;
                // Before a car or rigidbody exists, the value is only stored; Init applies it
                // later.
                if (car != null && car.RigidBody != null)
                {
                    car.RigidBody.centerOfMass = com;
                }
            }
        }

        public override void Init()
        {
            base.Init();
            if (inited)
            {
                car.RigidBody.centerOfMass = com;
            }
            // Anchors are placed even when Init failed, since Reset needs only this object's
            // fields.
            Reset();
        }

        private void Reset()
        {
            // Anchors keep their own height and sit half a track sideways and half a wheelbase
            // fore or aft. Example: wheelBase 2.6 and frontTrack 1.5 put FR at (0.75, y, 1.3) and
            // FL at (-0.75, y, 1.3).
            suspensionPositionFR.transform.localPosition = new Vector3(frontTrack / 2.0f, suspensionPositionFR.transform.localPosition.y, wheelBase / 2.0f);
            suspensionPositionFL.transform.localPosition = new Vector3(-frontTrack / 2.0f, suspensionPositionFL.transform.localPosition.y, wheelBase / 2.0f);
            suspensionPositionRR.transform.localPosition = new Vector3(rearTrack / 2.0f, suspensionPositionRR.transform.localPosition.y, -wheelBase / 2.0f);
            suspensionPositionRL.transform.localPosition = new Vector3(-rearTrack / 2.0f, suspensionPositionRL.transform.localPosition.y, -wheelBase / 2.0f);
        }

        public override void SetProp(VProp newProp)
        {
            try
            {
                base.SetProp(newProp);
                Reset();
            }
            catch { }
        }

        public override VProp GetProp()
        {
            VProp prop = base.GetProp();

            return prop;
        }

        public override string GetDetailedInfo(string str)
        {
            str = str.Replace("[mass]", string.Format("{0:F0}", mass));
            return str;
        }
    }
}
