using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.Vehicle
{
	/// <summary>
	/// Defines the FPS counter base class
	/// </summary>
	public class FPSCounter : MonoBehaviour
	{
	    public float updateInterval;	//	How often should the number update?
	    float accum;			// Time accumulated over the interval
	    float timeleft; 		// Left time for current interval
		int fpsFrames; 			// Frames drawn over the interval
		int lpsFrames;
	    float fps;
		float lps;

	    void Awake()
	    {
	        timeleft = updateInterval;
	        accum = 0.0f;
			fpsFrames = 0;
			lpsFrames = 0;

			lps = 0;
			fps = 0;
	    }

	    void Update()
	    {
	        float time = Time.deltaTime;

	        timeleft -= time;
	        accum += time;
			++fpsFrames;

	        // Interval ended - update GUI text and start new interval
			if(timeleft <= 0.0)
	        {
				// Both rates divide by the real time elapsed, which can exceed updateInterval by
				// part of a frame.
				lps = lpsFrames / accum;
				fps = fpsFrames / accum;

				OnTrigger(fps, lps);

	            timeleft = updateInterval;
	            accum = 0.0f;

				fpsFrames = 0;
				lpsFrames = 0;

	        }
	    }

		void FixedUpdate()
		{
			// Counts physics steps so LPS reports the fixed-update rate next to the render rate.
			++lpsFrames;
		}

		public virtual void OnTrigger(float fps, float lps)
		{

		}
	}

	/// <summary>
	/// Defines the FPS counter implementation for UI text
	/// </summary>
	public class FPSHUD : FPSCounter
	{
	    //	The UI display
	    public Text fpsText;

		StringBuilder stringBuilder = new StringBuilder(16);

	    void Start()
	    {
	        fpsText = GetComponent<Text>();
	        if (fpsText == null)
	        {
	            enabled = false;
	            return;
	        }
			// The text starts hidden, and nothing is written until something enables it.
			fpsText.enabled = false;
	    }

	    /// <summary>
	    /// Update the FPS text
	    /// </summary>
		public override void OnTrigger(float fps, float lps)
	    {
			if(fpsText.enabled)
			{
				stringBuilder.Clear();

				stringBuilder.Append("FPS:");
				stringBuilder.Concat(Mathf.RoundToInt(fps), 1);
				stringBuilder.Append(" LPS:");
				stringBuilder.Concat(Mathf.RoundToInt(lps), 1);

				fpsText.text = stringBuilder.ToString();

				// Colour thresholds: below 10 red, below 30 yellow, otherwise green.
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
