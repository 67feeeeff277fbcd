/*
 * Edits a stripe bitmask on the ServiceIcon two parents up, where each of the eight toggles is one
 * bit and stripeA is bit 0. Enabling fills the toggle array in order, checks toggles from the
 * stored mask and loads preview sprites by brand and body type. Any change rebuilds the mask and
 * sends it back.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    public class StripesPanel : MonoBehaviour
    {
        public  int stripes;

        public Toggle stripeA;
        public Toggle stripeB;
        public Toggle stripeC;
        public Toggle stripeD;
        public Toggle stripeE;
        public Toggle stripeF;
        public Toggle stripeG;
        public Toggle stripeH;
        Toggle[] toggles;

        ServiceIcon serviceicon;

        public  string stripePhotoPath = "UI/StripePreviews/";

        void OnEnable()
        {
            toggles = new Toggle[8];
            toggles[0] = stripeA;
            toggles[1] = stripeB;
            toggles[2] = stripeC;
            toggles[3] = stripeD;
            toggles[4] = stripeE;
            toggles[5] = stripeF;
            toggles[6] = stripeG;
            toggles[7] = stripeH;

            serviceicon = transform.gameObject.transform.parent.parent.gameObject.GetComponent<ServiceIcon>();
            InitStripes();
        }

        private void InitStripes()
        {
           // The body part name adds a _pickup or _SE suffix to the preview path; other bodies add
           // nothing.
           stripes  = serviceicon.stripeType;
            int index = 0;
            string carType = string.Empty;

            if (GM.Instance.Player != null && GM.Instance.Player.car != null)
            {
                JALVIVIK.Vehicle.Body bodyPart = (JALVIVIK.Vehicle.Body)GM.Instance.Player.car.Get("Body", "Root");
                if (bodyPart != null)
                {
                    if (bodyPart.name.EndsWith("_pickup"))
                    {
                        carType = "_pickup";
                    }
                    else if (bodyPart.name.EndsWith("_SE"))
                    {
                        carType = "_SE";
                    }
                }
            }

            foreach (Toggle stripeToggle in toggles)
            {
                // Example: a mask of 5 has bits 0 and 2 set, so stripeA and stripeC are checked.
                int flag = 1 << index;

                if ((stripes & flag) == 0)
                {
                    stripeToggle.isOn = false;
                }
                else
                {
                    stripeToggle.isOn = true;
                }
                // Incremented before the sprite load, so preview names are numbered from 1; the
                // third toggle loads brand + carType + "_3".
                index += 1;

                if (serviceicon.brand != null)
                {               
                    Sprite stripeSprite = Resources.Load<Sprite>(stripePhotoPath + serviceicon.brand  + carType + "_" + index);
                    if (stripeSprite != null)
                    {
                        stripeToggle.targetGraphic.GetComponent<Image>().sprite = stripeSprite;
                        stripeToggle.targetGraphic.GetComponent<Image>().color = Color.white;
                    }
                    else
                    {
                        // A missing preview turns the toggle's image black.
                        stripeToggle.targetGraphic.GetComponent<Image>().color = Color.black;
                    }
                }
            }
        }

        public void ToggleChanged()
        {
            int stripeNumber= 0;
            int index = 0;

            foreach (Toggle stripeToggle in toggles)
            {
                // Example: with stripeA and stripeD checked the mask is 1 + 8 = 9.
                stripeNumber = stripeNumber + ( (stripeToggle.isOn) ? ( 1 << index ) : 0 );
                index += 1;
            }

            serviceicon.stripeType = stripeNumber;
            serviceicon.UpdateValue();
        }

        
        /// <summary>
        /// Takes a position numbered from 1, so 1 maps to stripeA; it switches the Toggle component
        /// off or on.
        /// </summary>
        void LockToggle(int toLock)
        {
            toggles[toLock-1].enabled = false;
        }
        
        void UnlockToggle(int toUnlock)
        {
            toggles[toUnlock-1].enabled = true;
        }
	}
}
