/*
 * Edits a rim color on the ServiceIcon two parents up. Enabling unchecks all toggles. A change
 * sends the index of the checked toggle, or -1 when none is checked, and when several are checked
 * the highest index wins.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    public class RimPanel : MonoBehaviour
    {
        public Toggle[] colors;
        ServiceIcon serviceicon;

		void OnEnable()
		{
            serviceicon = transform.gameObject.transform.parent.parent.gameObject.GetComponent<ServiceIcon>();

            for (int i = 0; i < colors.Length; i++)
            {
				colors[i].isOn = false;
            }

		}


        public void ToggleChanged()
        {
			int index = -1;
			for (int i = 0; i < colors.Length; i++)
			{
				if (colors[i].isOn)
				{
					index = i;
				}
			}

			serviceicon.rimColor = index;
			serviceicon.UpdateValue();
		}
	}
}
