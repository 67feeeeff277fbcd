/*
 * Drives one dashboard gauge. It maps a numeric value to a pointer rotation and switches warning
 * visuals when the value falls inside a warning band. Setting CurrentValue stores the value and
 * then updates the pointer and the warning light. Setting Disconnected runs both updates in their
 * disconnected mode. Init records the pointer's resting rotation and looks up the Dashboard; when
 * dashboard visibility changes, gfx2d is cloned into the dashboard HUD and the clone's pointer,
 * normal and warning children are found by path. Those clones are what later updates move, with
 * pointerAxis used when no cloned pointer exists.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using System;
using JALVIVIK.Vehicle;

namespace JALVIVIK.Vehicle
{
    public class Instrument : VComp
    {
        public Canvas canvas;
        public RectTransform gfx2d;
        public GameObject normal;
        public GameObject warning;

        public Renderer warningLight3d;

        /// <summary>
        /// HDR colour without alpha, written to the 3D light's _EmissionColor while the value is in
        /// the warning band.
        /// </summary>
        [ColorUsage(false, true, 0.0f, 4.0f, 0.0f, 3.0f)]
        public Color warningLight3dColor;

        /// <summary>
        /// Pointer z angle shown at startValue.
        /// </summary>
        public float startAngle = 0;

        /// <summary>
        /// Degrees swept between startValue and endValue; a value of zero or more makes the angle
        /// decrease from startAngle, a negative value makes it increase. The attribute keeps data
        /// saved under the old field name.
        /// </summary>
        [FormerlySerializedAs("maxAngle")]
        public float maxMovementAngle = 0;

        public float startValue = 0;
        public float endValue;
        /// <summary>
        /// The warning band is exclusive at the bottom and inclusive at the top; with both limits
        /// at 0 no value can enter it.
        /// </summary>
        public float warningLimitBottom = 0;
        public float warningLimitTop = 0;
        public RectTransform pointer;
        public Transform pointerAxis;

        /// <summary>
        /// When true, the pointer steps back to its rest angle while the dashboard is not current,
        /// the component is damaged, or it is disconnected.
        /// </summary>
        public bool springLoaded = true;

        /// <summary>
        /// Rest z rotation, captured from the pointer in Init.
        /// </summary>
        protected float undriven = 0;

        private float currentValue;
        protected Dashboard dashboard;

        [HideInInspector]
        public RectTransform visiblePointer;
        [HideInInspector]
        public GameObject visibleNormal;
        [HideInInspector]
        public GameObject visibleWarning;

        /// <summary>
        /// Angle used only while returning to rest. Driven updates never write it, so each return
        /// starts from where the last return ended.
        /// </summary>
        private float previousPointerRotation;

        /// <summary>
        /// HUD clone from the last visibility change, destroyed before a new clone is made.
        /// </summary>
        private GameObject hudInstance;

        /// <summary>
        /// Passes the flag to both updates; true forces the rest or disconnected visuals.
        /// </summary>
        protected bool Disconnected
        {
            set
            {
                SetPointer(value);
                SetWarningLight(value);
            }
        }

        protected float CurrentValue
        {
            set
            {
                currentValue = value;

                SetPointer();
                SetWarningLight();
            }
        }

        public override void Init()
        {
            base.Init();

            if (pointer != null)
            {
                // eulerAngles reports z in the 0 to 360 range, so undriven uses that range too.
                undriven = pointer.localRotation.eulerAngles.z;
            }

            if (inited)
            {
                dashboard = (Dashboard)car.Get("Dashboard", "Root");
                if (dashboard == null)
                {
                    // Clearing inited without a dashboard makes SetPointer return immediately.
                    inited = false;
                }

                visualMode = (car.hasInterior) ? VMode.All : VMode.Edit;
            }

            if (canvas != null)
            {
                // The authoring canvas stays hidden; only the HUD clone made in
                // OnDashboardVisibilityChanged is shown.
                canvas.gameObject.SetActive(false); 
            }

            currentValue = 0;
        }

        /// <summary>
        /// Builds a slash-separated path from transform up to, but not including, the first
        /// ancestor whose name equals gfx2d's name. Example: gfx2d/Face/Needle gives "Face/Needle".
        /// Matching is by name, so such an ancestor must exist.
        /// </summary>
        private string GetGameObjectPath(Transform transform)
        {
            string path = transform.name;
            while (transform.parent.gameObject.name != gfx2d.gameObject.name)
            {
                transform = transform.parent;
                path = transform.name + "/" + path;
            }
            return path;
        }

        /// <summary>
        /// Example: startValue 0, endValue 200, maxMovementAngle 240, startAngle 120, value 50
        /// gives unitToAngle 1.2, m 60 and angle 120 - 60 = 60.
        /// </summary>
        public virtual void SetPointer(bool disconnected  = false)
        {
            if (!inited || !car)
            {
                return;
            }

            float unitToAngle = 1;
            float m = 0, angle = 0;

            try
            {
                // Spring loaded instruments needs an update on further frames to rotate
                if (springLoaded)
                {
                    // The rest branch runs per call, so the pointer moves at most 5 degrees each
                    // time it is called.
                    if (!dashboard.Current || modifier <= maxDamage || disconnected)
                    {
                        // While more than 5 degrees from rest, it steps 5 degrees in the direction
                        // of maxMovementAngle's sign and not toward undriven. Example: from 0 with
                        // undriven 30 and a positive sweep, the steps are 5, 10, …, 30.
                        if (Mathf.Abs(previousPointerRotation - undriven) >= 5)
                        {
                            previousPointerRotation = Mathf.Sign(maxMovementAngle) == 1 ? previousPointerRotation + 5 : previousPointerRotation - 5;
                        }
                        else
                        {
                            previousPointerRotation = undriven;
                        }

                        if (visiblePointer != null)
                        {
                            visiblePointer.localRotation = Quaternion.Euler(0, 0, previousPointerRotation);
                        }
                        else if (pointerAxis != null)
                        {
                            pointerAxis.localRotation = Quaternion.Euler(0, 0, previousPointerRotation);
                        }

                        // Skips the value mapping, so the pointer shows only the return motion.
                        return;
                    }
                }

                unitToAngle = maxMovementAngle / (endValue - startValue);
                // The clamped value is written back to the field, so the later warning check in
                // the CurrentValue setter sees it.
                currentValue = Mathf.Clamp(currentValue, startValue, endValue);
                m = (currentValue - startValue) * unitToAngle;
                // Only the magnitude of m is used; the sign of maxMovementAngle alone sets the
                // direction.
                angle = maxMovementAngle >= 0 ? startAngle - Mathf.Abs(m) : startAngle + Mathf.Abs(m);

                if (visiblePointer != null)
                {
                    visiblePointer.localRotation = Quaternion.Euler(0, 0, angle);
                }
                else if (pointerAxis != null)
                {
                    pointerAxis.localRotation = Quaternion.Euler(0, 0, angle);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Unlike SetPointer, this checks neither inited nor damage, only that a dashboard exists.
        /// </summary>
        public virtual void SetWarningLight(bool disconnected = false)
        {
            if (dashboard == null)
            {
                return;
            }

            // With the dashboard inactive or disconnected, the normal graphic shows, the warning
            // hides and the emission goes dark, whatever the value.
            if (!dashboard.Current || disconnected)
            {
                if (visibleWarning != null)
                {
                    if (visibleNormal != null)
                    {
                        visibleNormal.SetActive(true);
                    }
                    visibleWarning.SetActive(false);
                }

                if (warningLight3d != null)
                {
                    warningLight3d.material.SetColor("_EmissionColor", Color.clear);
                }

                return;
            }

            // Example: bottom 0 and top 20 give false for 0 and true for 0.1 and for 20.
            bool state = currentValue > warningLimitBottom && currentValue <= warningLimitTop;

            if (visibleWarning != null)
            {
                if (visibleNormal != null)
                {
                    visibleNormal.SetActive(!state);
                }

                visibleWarning.SetActive(state);
            }

            if (warningLight3d != null)
            {
                warningLight3d.material.SetColor("_EmissionColor", state ? warningLight3dColor : Color.clear);
            }
        }

        /// <summary>
        /// Sets the HUD normal and warning graphics directly, ignoring the value and the 3D light.
        /// </summary>
        public void SetVisibleWarning(bool state = false)
        {
            if (visibleWarning == null)
            {
                return;
            }

            if (visibleNormal != null)
            {
                visibleNormal.SetActive(!state);
            }

            visibleWarning.SetActive(state);
        }

        /// <summary>
        /// Find and adjust instruments
        /// </summary>
        public override void OnDashboardVisibilityChanged(float index)
        {
            // Lazy lookup, since this can run before Init has found the dashboard.
            if (dashboard == null)
            {
                dashboard = (Dashboard)car.Get("Dashboard", "Root");
            }

            if (gfx2d != null && dashboard != null)
            {
                if (dashboard.hud != null)
                {
                    // The clone is detached before Destroy, which only takes effect at frame end,
                    // so a later Find on the HUD does not match the old clone's paths.
                    if (hudInstance != null)
                    {
                        hudInstance.transform.SetParent(null);
                        GameObject.Destroy(hudInstance);
                    }

                    GameObject i = GameObject.Instantiate(gfx2d.gameObject, Vector3.zero, Quaternion.identity) as GameObject;
                    if (i != null)
                    {
                        hudInstance = i;
                        // The clone takes this object's name, so the paths below can start with
                        // gameObject.name beneath the HUD.
                        i.name = gameObject.name;

                        RectTransform rt = i.GetComponent<RectTransform>();
                        rt.SetParent(dashboard.hud.transform);
                        rt.localScale = Vector3.one;
                        // The HUD position comes from the dashboard's 2D mount position for this
                        // component's MountPoint.
                        rt.anchoredPosition = dashboard.GetMount2dPos(MountPoint);
                        rt.localRotation = gfx2d.localRotation;

                        // Example: the name "Speedo" and a pointer at gfx2d/Face/Needle give
                        // "Speedo/Face/Needle", searched under the HUD.
                        string pointerPath = pointer != null ? gameObject.name + "/" + GetGameObjectPath(pointer) : null;
                        Transform p = pointerPath != null ? dashboard.hud.transform.Find(pointerPath) : null;

                        if (p != null)
                        {
                            visiblePointer = p.gameObject.GetComponent<RectTransform>();
                        }

                        string normalPath = null;
                        string warningPath = null;

                        // The normal and warning clones are looked up only when a warning object
                        // is assigned, and the normal path uses normal as well.
                        if (warning != null)
                        {

                            normalPath = gameObject.name + "/" + GetGameObjectPath(normal.transform);
                            Transform n = dashboard.hud.transform.Find(normalPath);

                            if (n != null)
                            {
                                visibleNormal = n.gameObject;
                            }

                            warningPath = gameObject.name + "/" + GetGameObjectPath(warning.transform);
                            Transform w = dashboard.hud.transform.Find(warningPath);

                            if (w != null)
                            {
                                visibleWarning = w.gameObject;
                            }
                        }

                        i.SetActive(true);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first direct child whose name exactly equals path. It searches one level
        /// only and returns null when none matches.
        /// </summary>
        Transform GetTransform(Transform parent, string path)
        {
            foreach (Transform child in parent)
            {
                if (child.name == path)
                {
                    return child;
                }
            }
            return null;
        }
    } 
}
