/*
 * Sets an audio source's volume to the global SFX volume times its own factor. This happens on
 * enable and on each "SFXVolume" game event.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
	public class EnvAudio : MonoBehaviour
	{
		public AudioSource sfx;
		public float sfxOwnVolume = 1;

		void OnEnable()
		{
			GM.OnGameEvent += this.ProcessGameEvent;

			if (sfx != null)
			{
				sfx.volume = AudioManager.Instance.SFXVolume * sfxOwnVolume;
			}
		}

		void OnDisable()
		{
			GM.OnGameEvent -= this.ProcessGameEvent;
		}

		private void ProcessGameEvent(string eventName, string data)
		{
			if (eventName == "SFXVolume" && sfx != null)
			{
				float sfxGlobalValue = 0;

				// Data that does not parse leaves the volume unchanged.
				if (float.TryParse(data, out sfxGlobalValue))
				{
					sfx.volume = sfxOwnVolume * sfxGlobalValue;
				}
			}
		}
	}
}
