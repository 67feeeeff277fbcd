/*
 * Shows GM's FPS and LPS as whole numbers on this object's Text. Start hides the text, so nothing
 * updates until something enables it. The colour is red below 10 FPS, yellow below 30, otherwise
 * green.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
	public class HUDFPS : MonoBehaviour
	{
		public Text fpsText;
		
		private void Start() 
		{
			fpsText = GetComponent<Text>();
			if (fpsText == null)
			{
				enabled = false;
				return;
			}
			
			fpsText.enabled = false;
		}
		
		private void Update()
		{
			if (fpsText.enabled) 
			{
				float fps = GM.Instance.FPS;
				float lps = GM.Instance.LPS;
				string text = string.Format("FPS:{0:F0} LPS:{1:F0}", fps, lps);
				fpsText.text = text;
				
				if (fps < 10)
					fpsText.color = Color.red;
				else if (fps < 30)
					fpsText.color = Color.yellow;
				else
					fpsText.color = Color.green;
			}
		}
		
	}
}
