/*
 * Keeps a sway bar model stretched between its own mount and a target point on the car body. Init
 * builds a two-letter wheel code (F/R then L/R) from the Hub above it, picks a Bottom or Top
 * target by mount point name, and records the model's mesh length along z. Update then aims the
 * model at that target each frame and stretches the mesh to the distance.
 */
using UnityEngine;

#pragma warning disable 649
using System;
using System.Linq;
using System.Xml.Serialization;

namespace JALVIVIK.Vehicle
{
    public class SwayBar : VComp
    {
        public string WheelType { get { return wheelType; } }

        string wheelType;
        Transform innerMount;

        public Vector3 mirroringScale = Vector3.one;

        GameObject model;
        GameObject modelMesh;

        float originalLength;
        bool InitialPositionSaved = false;

        Vector3 InitialPosition = Vector3.zero;
        Quaternion InitialRotation = Quaternion.identity;
        Vector3 InitialScale = Vector3.zero;

        #region UNITY_API
        public override void Init()
        {
            base.Init();
            Hub hub = (Hub)VFactory.FindComponentUp("Hub", transform, false);
            // Needs both a successful base Init and a Hub somewhere above; otherwise inited is
            // cleared and Update does nothing.
            if (inited && hub != null)
            {
                wheelType = hub.IsFront ? "F" : "R";
                wheelType += hub.IsLeft ? "L" : "R";

                // Any mount point name containing "Bottom" picks the bottom target, anything else
                // picks the top, so a front-left hub on a bottom mount looks for
                // "SwaybarTargetFLBottom".
                string mount = mountPoint.Contains("Bottom") ? "Bottom" : "Top";

                innerMount = VFactory.FindChild(car.transform, "SwaybarTarget" + wheelType + mount);

                Transform modelTransform = VFactory.FindChild(transform, "3D");
                if (modelTransform != null && modelTransform.childCount > 0)
                {
                    // Only left-side hubs get mirroringScale; right-side ones are reset to unit
                    // scale.
                    modelTransform.localScale = hub.IsLeft ? mirroringScale : Vector3.one;           // mirroring model mesh
                    model = modelTransform.gameObject;
                    if (model != null)
                    {
                        modelMesh = model.transform.GetChild(0).gameObject;
                        if (modelMesh != null)
                        {
                            // Saved once, so a later Init after the model has been stretched keeps
                            // the first recorded transform.
                            if (!InitialPositionSaved)
                            {
                                InitialPosition = model.transform.localPosition;
                                InitialRotation = model.transform.localRotation;
                                InitialScale = model.transform.localScale;
                                InitialPositionSaved = true;
                            }
                            if (Application.isPlaying)
                                originalLength = modelMesh.GetComponent<MeshFilter>().mesh.bounds.size.z;
                        }
                    }
                }
            }
            else {
                inited = false;
            }
            // Keeps the division in Update finite when no mesh length was read, as outside play
            // mode or without a model.
            if (originalLength == 0)
                originalLength = 1.0f;
        }
        void Update()
        {
            if (inited == false || Time.timeScale == 0)
                return;

            if (innerMount != null && model != null)
            {
                model.transform.LookAt(innerMount.position);

                if (modelMesh != null)                  // scale modelu dle delky vzdalenosti
                {
                    float height = (innerMount.position - modelMesh.transform.position).magnitude;
                    // The z scale is distance over the original mesh length: 0.8 over 0.5 gives
                    // 1.6.
                    modelMesh.transform.localScale = new Vector3(modelMesh.transform.localScale.x, modelMesh.transform.localScale.y, height / originalLength);         // rotate / stretch mesh
                }
            }
        }
    	#endregion

    	#region METHODS
    	// info: mass
        public override string GetDetailedInfo(string str)
        {
            str = str.Replace("[mass]", string.Format("{0:F1}", mass));
            return str;
        }
        public override void RestoreInitialTransform(GameObject obj)
        {
            if (InitialPositionSaved == false) return;

            if (obj.transform.childCount > 0)
            {
                Transform t = obj.transform.GetChild(0);
                if (t != null)
                {
                    t.localScale = this.InitialScale;
                    t.localPosition = this.InitialPosition;
                    t.localRotation = this.InitialRotation;
                }
            }
        }
        #endregion
    }
}
