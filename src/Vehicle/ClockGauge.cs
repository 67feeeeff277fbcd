/*
 * Drives a clock instrument: Update sets the base value from car.GetClock(false) and turns a
 * minute hand from car.GetClock(true). When the dashboard becomes visible, the 2D graphic is
 * cloned into the dashboard HUD. The clone's pointer, minute hand, normal and warning objects are
 * then found by path, so later updates move the HUD copy rather than the template.
 */
using System;
using UnityEngine;

namespace JALVIVIK.Vehicle
{
    public class ClockGauge : Instrument
    {
        public GameObject standMesh;

        /// <summary>
        /// This is the minute hand inside the HUD clone; while it is null, SetMinutesHandle rotates
        /// minutesPointerAxis instead.
        /// </summary>
        RectTransform visibleMinutesPointer;
        public RectTransform minutesPointer;
        public Transform minutesPointerAxis;

        public override void Init()
        {
            base.Init();

            if (inited)
            {
                // For an instrument that is not brand dependent, the stand mesh is shown only on
                // racing dashboards.
                if(!brandDependent)
                {
                    if (standMesh != null)
                    {
                        standMesh.SetActive(dashboard.type == Dashboard.DashboardType.Racing);
                    }
                }
            }
        }

        void Update()
        {
            if (!inited)
            {
                return;
            }

            CurrentValue = car.GetClock(false);
            SetMinutesHandle();
        }

        private void SetMinutesHandle()
        {
            if (!inited || minutesPointer == null || minutesPointerAxis == null)
            {
                return;
            }

            float hourDegree = 1.0f;
            float minuteDegree = 0.0f;
            float secondDegree = 0.0f;

            float t = car.GetClock(true);
            try
            {
                hourDegree = 6.0f; //360 / 60
                // t is turned at six degrees per unit, so t = 15 gives 90 degrees. The Euler angle
                // is negated because a positive z rotation turns counterclockwise in Unity, and
                // negating it makes the hand move clockwise.
                minuteDegree = t * hourDegree;
                
                if (visibleMinutesPointer != null)
                {
                    visibleMinutesPointer.localRotation = Quaternion.Euler(0, 0, -minuteDegree);
                }
                else if (minutesPointerAxis != null)
                {
                    minutesPointerAxis.localRotation = Quaternion.Euler(0, 0, -minuteDegree);
                }
            }
            catch (Exception)
            {
            }
            
        }

        public override void OnDashboardVisibilityChanged(float index)
        {
            if (dashboard == null)
            {
                // The dashboard is fetched from the car when it is not yet set.
                dashboard = (Dashboard)car.Get("Dashboard", "Root");
            }
            if (gfx2d != null && dashboard != null)
            {
                if (dashboard.hud != null)
                {
                    GameObject c = GameObject.Instantiate(gfx2d.gameObject, Vector3.zero, Quaternion.identity) as GameObject;

                    if (c != null)
                    {

                        // The clone takes this object's name, so the paths below, "<name>/<path
                        // inside gfx2d>", resolve from the HUD root into the clone.
                        c.name = gameObject.name;
                        RectTransform cRectTransform = c.GetComponent<RectTransform>();
                        cRectTransform.SetParent(dashboard.hud.transform);
                        cRectTransform.localScale = Vector3.one;
                        cRectTransform.anchoredPosition = dashboard.GetMount2dPos(MountPoint);
                        cRectTransform.localRotation = gfx2d.localRotation;
                        // For example, a pointer at gfx2d/Face/Needle gives "Face/Needle" and is
                        // searched as "<name>/Face/Needle". Without a pointer, no lookup is made.
                        string path = pointer != null ? gameObject.name + "/" + GetGameObjectPath(pointer) : null;

                        Transform ff_ = path != null ? dashboard.hud.transform.Find(path) : null;
                        if (ff_ != null)
                        {
                            visiblePointer = ff_.gameObject.GetComponent<RectTransform>();
                        }

                        if (minutesPointer != null)
                        {
                            string path1 = gameObject.name + "/" + GetGameObjectPath(minutesPointer);
                            Transform ff_1 = dashboard.hud.transform.Find(path1);
                            if (ff_1 != null)
                            {
                                visibleMinutesPointer = ff_1.gameObject.GetComponent<RectTransform>();
                            }
                        }

                        // The normal object is looked up only when a warning object exists.
                        if (warning != null)
                        {
                            string path2 = gameObject.name + "/" + GetGameObjectPath(normal.transform);
                            Transform _ff2 = dashboard.hud.transform.Find(path2);
                            if (_ff2 != null)
                            {
                                visibleNormal = _ff2.gameObject;
                            }
                            string path3 = gameObject.name + "/" + GetGameObjectPath(warning.transform);
                            Transform _ff3 = dashboard.hud.transform.Find(path3);
                            if (_ff3 != null)
                            {

                                visibleWarning = _ff3.gameObject;
                            }
                        }
                        c.SetActive(true);
                    }
                }
            }

        }
        /// <summary>
        /// Walks up from the transform, prepending each parent's name, until the parent's name
        /// equals gfx2d's name. Names are compared rather than references, so any ancestor with
        /// that same name ends the walk there.
        /// </summary>
        string GetGameObjectPath(Transform transform)
        {
            string path = transform.name;

            while (transform.parent.gameObject.name != gfx2d.gameObject.name)
            {
                transform = transform.parent;
                path = transform.name + "/" + path;
            }
            return path;
        }

        public override void SetProp(VProp newProp)
        {
            try
            {
                // Exceptions from the base are swallowed, so a failing prop does not reach the
                // caller.
                base.SetProp(newProp);
            }
            catch(Exception)
            {

            }
        }

        public override VProp GetProp()
        {
            VProp prop = base.GetProp();
            return prop;
        }

    }

}
