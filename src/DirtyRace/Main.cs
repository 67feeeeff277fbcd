/*
 * Unity entry component that survives scene loads, does not run while the app is in the
 * background, starts the GM singleton once and advances it every fixed timestep.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
	public class Main : MonoBehaviour
	{
		GM gm;
		
		public void Awake()
		{
			DontDestroyOnLoad( gameObject.transform.gameObject );
			Application.runInBackground = false;
		}

		public void Start()
		{
			gm = GM.Instance;
			gm.Start();

            // Force our game to run in 1st Display
            if ( Display.displays.Length > 0 )
            {
                Display.displays[0].Activate();
            }
		}

		public void FixedUpdate()
		{
			gm.Update(Time.fixedDeltaTime);
		}		
	}
}
