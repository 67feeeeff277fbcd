/*
 * Sets the ReflectionProbe on the same GameObject from time-of-day events sent through GM. The
 * probe is cached in Awake. The handler is subscribed only while the component is enabled, so
 * disabled probes ignore events.
 */
using UnityEngine;

using Rewired;
using Rewired.Data;

using JALVIVIK.DirtyRace;

namespace JALVIVIK.DirtyRace
{
	public class TOD_ReflectionProbe : MonoBehaviour
	{
		ReflectionProbe reflectionProbe;

		public float dayIntensity = 1f;
		public float nightIntensity = 0.75f;

		void Awake()
		{
			reflectionProbe = gameObject.GetComponent<ReflectionProbe>();
		}

		void OnEnable()
		{
			GM.OnGameEvent += ProcessGameEvent;
		}

		void OnDisable()
		{
			GM.OnGameEvent -= ProcessGameEvent;
		}

		public void ProcessGameEvent(string eventName, string data)
		{
			if(eventName == "TimeOfDay_DayNight")
			{
				float val = 0f;
				// The data string is parsed as a blend factor. For example, 0.5 gives Lerp(0.75,
				// 1, 0.5) = 0.875 with the default values. Data that fails to parse leaves the
				// intensity unchanged.
				if(float.TryParse(data, out val))
					reflectionProbe.intensity = Mathf.Lerp(nightIntensity, dayIntensity, val);
			}
		}
	}
}
