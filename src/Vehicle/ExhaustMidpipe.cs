/*
 * Models an exhaust midpipe with up to two muffler mounts and blends any fitted mufflers into
 * exhaust figures. Init finds the mounts and their Muffler children, derives twin and distortion
 * from them, then asks the car's ExhaustManifold to recalculate power; Detach asks the same
 * manifold again. GetTipPosition, GetAccumulatedModifier and GetMidpipePerformanceRate each check
 * the left mount, then the right, using the fitted muffler's value or a fixed fallback when the
 * mount is empty. Before Init has succeeded, these three re-find the mounts but keep whatever
 * muffler fields were last set. InternalCheckCompatibility accepts only a body of the same brand
 * whose manifold layout matches forV.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JALVIVIK.Vehicle
{
    public class ExhaustMidpipe : VComp
    {
        public Transform tipPositionR;
        public Transform tipPositionL;
        public float performanceRate = 1f;
        public bool forV = false;
        public bool verticalTip = false;
        public bool sideSkirtTip = false;
        public string[] mufflersFit;

        [HideInInspector] public bool twin = false;
        [HideInInspector] public float distortion = 0f;

        private Transform mufflerMountL;
        private Transform mufflerMountR;
        private Muffler leftMuffler;
        private Muffler rightMuffler;
        private ExhaustManifold manifold;
        private int mufflerCount = 0;

        public override void Init()
        {
            base.Init();
            mufflerMountL = VFactory.FindChild(transform, "MufflerMountL");
            mufflerMountR = VFactory.FindChild(transform, "MufflerMountR");

            // Twin only when both mounts exist; a single mount or none counts as non-twin.
            twin = (mufflerMountL != null) && (mufflerMountR != null);

            leftMuffler = mufflerMountL != null ? mufflerMountL.gameObject.GetComponentInChildren<Muffler>() : null;
            mufflerCount = leftMuffler != null ? 1 : 0;

            rightMuffler = mufflerMountR != null ? mufflerMountR.gameObject.GetComponentInChildren<Muffler>() : null;
            mufflerCount += rightMuffler != null ? 1 : 0;

            // Examples: twin with one muffler gives (2-1)/2 = 0.5, twin with none gives 1, a
            // single mount with its muffler gives 0, and a missing or empty single mount gives 1.
            distortion = twin ? ((2 - mufflerCount) / 2f) : (1 - mufflerCount);

            if (inited)
            {
                // The manifold field is only filled here when inited, so Detach can only
                // recalculate power if an earlier Init succeeded.
                manifold = (ExhaustManifold)car.Get("ExhaustManifold", "Root");
                if (manifold != null)
                {
                    manifold.RecalculatePower();
                }
            }
        }

        private void getMufflers()
        {
            mufflerMountR = VFactory.FindChild(transform, "MufflerMountR");
            mufflerMountL = VFactory.FindChild(transform, "MufflerMountL");
        }
        
        private void Update()
        {
            if (!inited)
            {
                return;
            }
            // The wear interval in frames scales with frame time: at 60 fps it is about 2000
            // frames, at 30 fps about 4000. Each hit subtracts RPM times 1e-7, for example 0.0003
            // at 3000 RPM. Wear stops once modifier is at or below 0.1.
            if ((tick++ % Mathf.Max(1, Mathf.RoundToInt(2000f * Time.deltaTime * 60f))) == 0 && car.RPM > 0 && modifier > 0.1f)
            {
                modifier -= car.RPM * 0.0000001f;
            }
        }

        public Transform[] GetTipPosition()
        {
            if (!inited)
            {
                // Only the mount transforms are refreshed here; leftMuffler and rightMuffler keep
                // their values from the last Init.
                getMufflers();
            }

            List<Transform> result = new List<Transform>();

            if (mufflerMountL != null)
            {
                // An empty mount falls back to the midpipe's own tip transform, and a missing
                // mount adds nothing, so the array holds zero to two entries.
                result.Add(leftMuffler != null ? leftMuffler.TipPosition : tipPositionL);
            }
            if (mufflerMountR != null)
            {
                result.Add(rightMuffler != null ? rightMuffler.TipPosition : tipPositionR);
            }

            return result.ToArray();
        }

        public float GetAccumulatedModifier()
        {
            float result = modifier;

            if (!inited)
            {
                getMufflers();
            }

            if (mufflerMountL != null)
            {
                // Each present mount either averages in its muffler or costs 5 percent. Example:
                // modifier 1, left muffler 0.8 gives 0.9, then an empty right mount gives 0.855.
                result = leftMuffler != null ? (leftMuffler.Modifier + result) / 2f : (result * 0.95f);
            }
            if (mufflerMountR != null)
            {
                result = rightMuffler != null ? (rightMuffler.Modifier + result) / 2f : (result * 0.95f);
            }

            return result;
        }

        public float GetMidpipePerformanceRate()
        {
            float result = performanceRate;

            if (!inited)
            {
                getMufflers();
            }

            if (mufflerMountL != null)
            {
                result += leftMuffler != null ? leftMuffler.performanceRate : 0.93f;
            }
            if (mufflerMountR != null)
            {
                result += rightMuffler != null ? rightMuffler.performanceRate : 0.93f;
            }

            // Subtracting one per mount makes each mount contribute its rate minus 1. Example:
            // rate 1, left muffler 1.05, right empty gives 1 + 1.05 + 0.93 - 2 = 0.98.
            result -= (mufflerMountL != null ? 1 : 0) + (mufflerMountR != null ? 1 : 0);

            return result;
        }

        public bool CheckFit(string mufflerName, string mufflerBrand)
        {
            bool retval = false;
            // Entries in mufflersFit must read exactly "brand/name"; the comparison is ordinal and
            // case-sensitive.
            string needle = string.Format("{0}/{1}", mufflerBrand, mufflerName);
            foreach (string fit in mufflersFit)
            {
                if (fit == needle)
                {
                    retval = true;
                    break;
                }
            }
            return retval;
        }

        public override void SetProp(VProp newProp)
        {
            try
            {
                base.SetProp(newProp);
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
            str = str.Replace("[forv]", GetLabelForDetailedInfo( string.Format("forv.{0}", forV ? "yes" : "no") ));

            // A rate of 1.1 shows as "10%", 0.95 as "-5%", and exactly 1 shows "-".
            str = str.Replace("[performance]", performanceRate == 1f ? "-" : string.Format("{0:F0}%", (performanceRate - 1f) * 100f));
            return str;
        }

        public override bool Detach(Transform newParent = null, bool detachChilds = false)
        {
            if (base.Detach(newParent, detachChilds))
            {
                if (manifold != null)
                {
                    manifold.RecalculatePower();
                }
                return true;
            }
            return false;
        }

        protected override Compatibility InternalCheckCompatibility(VComp comp)
        {
            // Only a body can take a midpipe, and a brand mismatch is reported before the engine
            // layout is checked.
            if (comp.Id == VComponent.Body)
            {
                if (comp.Brand != brand)
                {
                    return Compatibility.Brand;
                }

                // This lookup goes through the body's car, not the midpipe's. V6 and V8 need forV,
                // L4 and L6 need it false, and any other layout or no manifold passes.
                ExhaustManifold manifold = (ExhaustManifold)comp.Car.Get("ExhaustManifold", "Root");
                if (manifold != null)
                {
                    if ((manifold.distribution == Motor.Distributions.V6) || (manifold.distribution == Motor.Distributions.V8))
                    {
                        if (!forV)
                        {
                            return Compatibility.Manifold;
                        }
                    }
                    if ((manifold.distribution == Motor.Distributions.L4) || (manifold.distribution == Motor.Distributions.L6))
                    {
                        if (forV)
                        {
                            return Compatibility.Manifold;
                        }
                    }
                }
                return Compatibility.Compatible;
            }
            return Compatibility.Incompatible;
        }
    }
}
