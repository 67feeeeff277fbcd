/*
 * Holds seven fuse flags that start intact; the fan, for one, only runs while FanFuse is set.
 * InternalState can set all seven flags at once and reports the intact share. SetProp and GetProp
 * save each flag under its own key, and GetDetailedInfo shows a good or burnt label for each.
 */
using System;
using UnityEngine;

namespace JALVIVIK.Vehicle
{
    public class Fusebox : VComp
    {
        private bool headLightFuse = true;
        public bool HeadLightFuse
        {
            get
            {
                return headLightFuse;
            }
            set
            {
                headLightFuse = value;
            }
        }
        private bool tailLightFuse = true;
        public bool TailLightFuse
        {
            get
            {
                return tailLightFuse;
            }
            set
            {
                tailLightFuse = value;
            }
        }
        private bool brakeLightFuse = true;
        public bool BrakeLightFuse
        {
            get
            {
                return brakeLightFuse;
            }
            set
            {
                brakeLightFuse = value;
            }
        }
        private bool reverseLightFuse = true;
        public bool ReverseLightFuse
        {
            get
            {
                return reverseLightFuse;
            }
            set
            {
                reverseLightFuse = value;
            }
        }
        private bool hornFuse = true;
        public bool HornFuse
        {
            get
            {
                return hornFuse;
            }
            set
            {
                hornFuse = value;
            }
        }
        private bool fanFuse = true;
        public bool FanFuse
        {
            get
            {
                return fanFuse;
            }
            set
            {
                fanFuse = value;
            }
        }
        private bool dashFuse = true;
        public bool DashFuse
        {
            get
            {
                return dashFuse;
            }
            set
            {
                dashFuse = value;
            }
        }

        public override void Init()
        {
            base.Init();
            
        }

        /// <summary>
        /// A value above -1 sets every fuse at once: intact when it beats maxRepairDamage + 0.1,
        /// burnt otherwise. The return is the intact share: 1 when all are good, 1/7 with one left, 0
        /// with none.
        /// </summary>
        public override float InternalState(float value = -1)
        {
            // The default of -1 leaves the flags alone and only reports.
            if (value > -1)
            {
                // For example, if maxRepairDamage were 0.3, a value of 0.5 would restore all fuses
                // and 0.35 would burn them all.
                var intact = value > (maxRepairDamage + 0.1f);
                HeadLightFuse = intact;
                TailLightFuse = intact;
                BrakeLightFuse = intact;
                ReverseLightFuse = intact;
                HornFuse = intact;
                FanFuse = intact;
                DashFuse = intact;
            }
            float retval = 0f;
            retval += HeadLightFuse ? 1 : 0; 
            retval += TailLightFuse ? 1 : 0; 
            retval += BrakeLightFuse ? 1 : 0; 
            retval += ReverseLightFuse ? 1 : 0; 
            retval += HornFuse ? 1 : 0; 
            retval += FanFuse ? 1 : 0; 
            retval += DashFuse ? 1 : 0;
            return retval > 0f ? (retval / 7f) : 0f ;
        }

        public override void SetProp(VProp newProp)
        {
            try
            {
                base.SetProp(newProp);

                // A key missing from the saved data keeps the current flag.
                HeadLightFuse = newProp.GetBool("headLightFuse", HeadLightFuse);
                TailLightFuse = newProp.GetBool("tailLightFuse", TailLightFuse);
                BrakeLightFuse = newProp.GetBool("brakeLightFuse", BrakeLightFuse);
                ReverseLightFuse = newProp.GetBool("reverseLightFuse", ReverseLightFuse);
                HornFuse = newProp.GetBool("hornFuse", HornFuse);
                FanFuse = newProp.GetBool("fanFuse", FanFuse);
                DashFuse = newProp.GetBool("dashFuse", DashFuse);
            }
            catch { }
        }

        public override VProp GetProp()
        {
            VProp prop = base.GetProp();

            // Keys match those read in SetProp, so saving and loading round-trip every fuse.
            prop.SetBool("headLightFuse", HeadLightFuse);
            prop.SetBool("tailLightFuse", tailLightFuse);
            prop.SetBool("brakeLightFuse", brakeLightFuse);
            prop.SetBool("reverseLightFuse", reverseLightFuse);
            prop.SetBool("hornFuse", hornFuse);
            prop.SetBool("fanFuse", fanFuse);
            prop.SetBool("dashFuse", dashFuse);

            return prop;
        }

        public override string GetDetailedInfo(string str)
        {
            // Both labels are looked up once and reused for all seven placeholders.
            var sgood = GetLabelForDetailedInfo("misc.good");
            var sburnt = GetLabelForDetailedInfo("misc.burnt");
            str = str.Replace("[headLightFuse]", HeadLightFuse ? sgood : sburnt);
            str = str.Replace("[tailLightFuse]", TailLightFuse ? sgood : sburnt);
            str = str.Replace("[brakeLightFuse]", BrakeLightFuse ? sgood : sburnt);
            str = str.Replace("[reverseLightFuse]", ReverseLightFuse ? sgood : sburnt);
            str = str.Replace("[hornFuse]", HornFuse ? sgood : sburnt);
            str = str.Replace("[fanFuse]", FanFuse ? sgood : sburnt);
            str = str.Replace("[dashFuse]", DashFuse ? sgood : sburnt);
            return str;
        }
    }
}
