/*
 * Keeps a visual half-axle aimed from the differential to a wheel hub and relays drive and brake
 * torque to that hub. Init reads the side and end from the parent's name, finds the hub at the
 * matching suspension mount and the car's DifferentialBox, and marks the hub as motorized. When no
 * hub is found it tilts the mesh to a fixed pose and stops updating. Update stretches the mesh
 * along z and points it at the hub's target. The mesh's first transform is saved so
 * RestoreInitialTransform can reset it later.
 */
using UnityEngine;

namespace JALVIVIK.Vehicle
{
	public class HalfAxle : VComp
	{
        private DifferentialBox diff;
		private Hub hub;

		private bool isFront;
		private bool isLeft;
        public float RPM
        {
            get { return (!inited || car == null || hub == null) ? 0 : hub.RPM; }
        }

        /// <summary>
        /// Reads come from the differential, but writes go to the hub, so a value that is set is
        /// not what is read back.
        /// </summary>
        public float MotorTorque
        {
            get { return (!inited || car == null || diff == null) ? 0 : diff.torque; }
            set { if (inited && car != null && hub != null) hub.MotorTorque = value; }
        }

		public float BrakeTorque
		{
			get { return (!inited || car == null || diff == null) ? 0 : diff.brakeTorque; }
            set { if (inited && car != null && hub != null) hub.BrakeTorque = value; }
		}

		public bool IsFront
		{
			get { return isFront; }
		}

		public bool IsLeft
		{
            get { return isLeft; }
        }

		private Transform target;
		private GameObject model;
		/// <summary>
		/// Z length of the mesh bounds; Update divides the target distance by it to get the z
		/// scale.
		/// </summary>
		private float originalLength;

        private Vector3 InitialPosition = Vector3.zero;
        private Quaternion InitialRotation = Quaternion.identity;
	    private Vector3 InitialScale = Vector3.zero;
        private bool InitialPositionSaved;


        public override void Init()
        {
            base.Init();

			Transform model3DNode = VFactory.FindChild(transform, "3D");
			if (model3DNode != null && model3DNode.childCount > 0)
            {
				model = model3DNode.GetChild(0).gameObject;
				if(model != null)
				{
					// save position for later ragdoll resets
					if(!InitialPositionSaved)
					{
                        InitialPosition = model.transform.localPosition;
                        InitialRotation = model.transform.localRotation;
                        InitialScale = model.transform.localScale;
                    }
                    // The mesh is only read in play mode, so outside it the length falls back to 1
                    // below.
                    if (Application.isPlaying)
						originalLength = model.GetComponent<MeshFilter>().mesh.bounds.size.z;
				}
			}

			if (!inited || transform.parent == null) return;

			// Guards the division in Update against a zero-length mesh.
			if (originalLength == 0)
				originalLength = 1;
			
			// The parent's name suffix decides the corner: a parent ending in "FL" gives left and
			// front, and the mount searched is "SuspensionMountFL".
			isLeft = transform.parent.name.EndsWith("L");
			isFront = transform.parent.name.EndsWith("FR") || transform.parent.name.EndsWith("FL");
			
			hub = null;
			diff = null;
			target = null;
			
			Frame frame = (Frame)car.Get("Frame", "Root");
			
			if (frame != null)
			{
				string mount = "SuspensionMount" + (isFront ? "F" : "R") + (isLeft ? "L" : "R");
				
				hub = (Hub)car.Get("Hub", mount);
                // With no hub, the mesh is turned 20 degrees down and 90 degrees toward its side,
                // and inited is cleared so Update leaves that pose alone.
                if (hub == null)
                {
                    if(isLeft)
                    {
                        model.transform.localRotation = Quaternion.Euler(20, -90, 0);
                    }
                    else
                    {
                        model.transform.localRotation = Quaternion.Euler(20, 90, 0);
                    }
                    inited = false;
                }
                else
                {
                    // The hub's HalfAxleTarget child is the point the mesh stretches toward.
                    target = VFactory.FindChild(hub.gameObject.transform, "HalfAxleTarget");
                    hub.IsMotorized = true;
                }
				
				DifferentialBox differ = (DifferentialBox)car.Get("DifferentialBox", "Root");
				if (differ != null)
				{
					diff = differ;
				}
			}

            InitialPositionSaved = true;
        }


        private void Update()
        {
            if (!inited)
                return;

            if (Time.timeScale == 0) return;

            if (model != null)
            {
                if (target != null)
                {
                    float dist = (target.transform.position - model.transform.position).magnitude;
                    // Z scale is distance over mesh length, e.g. 0.5 over 0.25 gives 2, so the
                    // mesh exactly spans the gap before LookAt aims it.
                    model.transform.localScale = new Vector3(model.transform.localScale.x, model.transform.localScale.y, dist / originalLength);
                    model.transform.LookAt(target.transform.position);
                }
                else
                {
                    // With no target, the z scale is set to the raw mesh length rather than a
                    // ratio.
                    model.transform.localScale = new Vector3(model.transform.localScale.x, model.transform.localScale.y, originalLength);
                    model.transform.localRotation = Quaternion.Euler(Vector3.forward);
                }
            }
        }

		public override string GetDetailedInfo(string str)
		{
			str = str.Replace("[mass]", string.Format("{0:F1}",mass));
			return str;
		}

		public bool IsConnected()
		{
            return diff != null ? diff.IsConnected(this) : false;
		}

        /// <summary>
        /// Returns without doing anything until one Init has completed; after that it resets the
        /// first child of obj to the saved local scale, position and rotation.
        /// </summary>
        public override void RestoreInitialTransform(GameObject obj)
        {
            // not fully initialized
            if (!InitialPositionSaved)
            {
                return;
            }

            if(obj.transform.childCount > 0)
            {
                Transform t = obj.transform.GetChild(0);
                // sets the new pos
                if (t != null)
                {
                    t.localScale = InitialScale;
                    t.localPosition = InitialPosition;
                    t.localRotation = InitialRotation;
                }
            }

        }
    }
}
