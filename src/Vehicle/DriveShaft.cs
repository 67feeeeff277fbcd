/*
 * Stretches and aims the drive shaft's mesh from the shaft to a target point, either on the
 * gearbox or on the frame's GearBoxMount when no gearbox is fitted, and passes through load and
 * torque from the differential and gearbox. Init finds the mesh as the first child of the "3D"
 * child, records its local transform the first time, measures its length along z in play mode,
 * looks up the car's parts and then calls ResetVisual. RestoreInitialTransform writes the saved
 * transform back onto another object's first child.
 */
using System;
using Rewired;
using UnityEngine;
using UnityEngine.Events;
using Random = UnityEngine.Random;

namespace JALVIVIK.Vehicle
{
	#region Drive Chain

    public class DriveShaft : VComp
    {
        private GearBox gearbox;
        private DifferentialBox diffbox;
        private Transform target;
        private GameObject model;
        /// <summary>
        /// The mesh bounds size along z, measured in play mode; Init replaces zero with 1 so
        /// ResetVisual never divides by zero.
        /// </summary>
        private float originalLength;

        // collection of original transform values. these are used in RestoreInitialTransform
        private bool InitialPositionSaved = false;
        private Vector3 InitialPosition = Vector3.zero;
        private Quaternion InitialRotation = Quaternion.identity;
        private Vector3 InitialScale = Vector3.zero;
        /// <summary>
        /// Returns 0 until the part is initialised with a car and a differential; after that it
        /// returns the differential's rpmLoad.
        /// </summary>
        public float rpmLoad
		{
			get { return inited == false || car == null || diffbox == null ? 0 : diffbox.rpmLoad; }
		}

        /// <summary>
        /// Same guard as rpmLoad, but it reads the gearbox; brakeTorque below works the same way.
        /// </summary>
        public float torque
        {
			get { return inited == false || car == null || gearbox == null ? 0 : gearbox.torque; }
        }

        public float brakeTorque
		{
			get { return inited == false || car == null || gearbox == null ? 0 : gearbox.brakeTorque; }
        }

		public override void Init()
		{
			base.Init();

            Transform t = VFactory.FindChild(transform, "3D");

            if (t != null && t.childCount > 0)
            {
                model = t.GetChild(0).gameObject;

                if (model != null)
                {
                    // Captured only while nothing is saved yet, so later Init calls do not record
                    // a transform that ResetVisual has already stretched.
                    if (InitialPositionSaved == false)
                    {
                        InitialPosition = model.transform.localPosition;
                        InitialRotation = model.transform.localRotation;
                        InitialScale = model.transform.localScale;
                    }

                    // Length is measured only in play mode; in edit mode originalLength keeps its
                    // value and becomes 1 if it is still zero.
                    if (Application.isPlaying == true)
                    {
                        originalLength = model.GetComponent<MeshFilter>().mesh.bounds.size.z;
                    }
                }
            }

            if (inited == true)
			{
                diffbox = (DifferentialBox) car.Get("DifferentialBox");
                gearbox = (GearBox) car.Get("GearBox");

                target = null;
                // Without a gearbox the shaft aims at the frame's GearBoxMount, and stays
                // initialised only if that mount is found.
                if (gearbox == null)
                {
                    Frame frame = (Frame)car.Get("Frame");
                    if (frame != null)
                    {
                        target = VFactory.FindChild(frame.gameObject.transform, "GearBoxMount");
                    }

                    inited = target != null;

                }
                else 
                {
                    // With a gearbox, a missing DriveShaftTarget also clears inited in the check
                    // below.
                    target = VFactory.FindChild(gearbox.gameObject.transform, "DriveShaftTarget");
                }
                if (target == null)
                {
                    inited = false;
                }

                // Set whenever the lookups ran, even if the target search then failed, so the
                // first captured transform is kept from then on.
                InitialPositionSaved = true;
            }

            if (originalLength == 0)
            {
                originalLength = 1;
            }

            ResetVisual();
		}

        /// <summary>
        /// The z scale is the distance to the target divided by the mesh's own length, then LookAt
        /// turns the mesh's forward axis toward the target. Example: length 1.2 and distance 0.9
        /// give a z scale of 0.75.
        /// </summary>
        void ResetVisual()
        {
            if (model != null && inited == true)
            {
                if (target != null && originalLength != 0)
                {
                    float currentLength = (target.transform.position - model.transform.position).magnitude;
                    model.transform.localScale = new Vector3(model.transform.localScale.x, model.transform.localScale.y, currentLength/ originalLength);
                    model.transform.LookAt(target.transform.position);
                }
                else
                {
                    model.transform.localScale = new Vector3(model.transform.localScale.x, model.transform.localScale.y, originalLength);
                    model.transform.localRotation = Quaternion.Euler(Vector3.forward);
                }
            }
        }

        public override string GetDetailedInfo(string str)
		{
			str = str.Replace("[mass]", string.Format("{0:F0}", mass));

			return str;
		}

        /// <summary>
        /// Does nothing until a transform has been saved; otherwise it writes the saved scale,
        /// position and rotation onto obj's first child.
        /// </summary>
        public override void RestoreInitialTransform(GameObject obj)
        {
            if (InitialPositionSaved == false)
            {
                return;
            }


            if (obj.transform.childCount > 0)
            {
                Transform t = (obj.transform.GetChild(0));
                if (t != null)
                {
                    t.localScale = InitialScale;
                    t.localPosition = InitialPosition;
                    t.localRotation = InitialRotation;
                }
            }
        }

    }




    #endregion // Drive Chain

}
