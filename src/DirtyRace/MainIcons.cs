/*
 * Switches input on or off for every button in buttonset; the buttons stay visible either way.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
	public class MainIcons : MonoBehaviour
	{
		public Button[] buttonset;
		
		public void SetIconVisibility(bool status)
		{
			foreach (Button control in buttonset)
			{	
				control.interactable = status;
			}
		}
	}
}
