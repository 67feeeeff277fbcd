/*
 * Switches music when the active scene changes and moves through each scene's playlist, working on
 * AudioManager's music source every frame. A scene change sets musicMode from AudioManager.Scenes,
 * fades the music down 0.05 per frame and then starts the scene's first song. While either fade
 * flag is set, scene checks and playlist steps wait. GM race events either silence the music or
 * restart it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace JALVIVIK.DirtyRace
{
	public class AudioController : MonoBehaviour {
		string activeScene = null;
		int activeSceneBuildIndex = -1;
		AudioManager audiomanager;
		bool zeroingVolume;
		bool raisingVolume;
		bool musicContinues;

		void Awake()
		{
			// Keeps this controller alive across scene loads, since scene changes are what it
			// reacts to.
			DontDestroyOnLoad(transform.gameObject);	
		}

		void Start () 
		{
			audiomanager = AudioManager.Instance;
			if (Application.isEditor)
			{
				audiomanager.MenuMusicVolume = 0;
				audiomanager.RaceMusicVolume = 0;
			}
			// -1 makes the first SetSceneName see a change and start the current scene's music.
			activeSceneBuildIndex = -1;
		}
		
		
		void Update () 
		{
			if (audiomanager == null)	return;
			if (!zeroingVolume && !raisingVolume)
			{
				SetSceneName();
				ControlPlaylist();
			}
			if (zeroingVolume)	ZeroMusicVolume();
			if (raisingVolume)	ResetMusicVolume();
		}

		private void SetSceneName()
		{
			if (audiomanager == null)	return;
			if (!Application.isPlaying)	return;

			var activeScene = SceneManager.GetActiveScene();
			if (activeScene.buildIndex != activeSceneBuildIndex)
			{
				this.activeScene = activeScene.name;
				this.activeSceneBuildIndex = activeScene.buildIndex;
				// Scenes holds name/mode pairs, so only even indices are names; a scene missing
				// from it keeps the previous musicMode.
				for (var i = 0; i < audiomanager.Scenes.Length; i += 2)
				{
					if (audiomanager.Scenes[i] == activeScene.name)
					{
						audiomanager.musicMode = audiomanager.Scenes[i + 1];
						break;
					}
				}
				this.zeroingVolume = true;
				this.musicContinues = true;
			}
		}

		private void ZeroMusicVolume () 
		{
			float vol = audiomanager.audioMusic.volume;
			// From 0.4 the volume reaches 0 after about eight frames; the last step clamps to
			// exactly 0 so the check below can match.
			vol = vol > 0.05f ? vol - 0.05f : 0.0f;
			audiomanager.audioMusic.volume = vol;
			if (vol == 0.0f)
			{
				zeroingVolume = false;
				if (audiomanager.audioMusic.isPlaying)	audiomanager.audioMusic.Stop();
				if (musicContinues)
				{
					audiomanager.StartMusic(activeScene, false);
					raisingVolume = true;
				}
				else
				{
					audiomanager.audioMusic.Stop();
					musicContinues = false;
				}
			}
		}

		private void ResetMusicVolume()
		{
			float currVol = audiomanager.audioMusic.volume;
			float resetVol = audiomanager.MusicOwnVolume;
			if (audiomanager.musicMode == "ui")
				resetVol *= audiomanager.MenuMusicVolume;
			else if (audiomanager.musicMode == "race")
				resetVol *= audiomanager.RaceMusicVolume;
			currVol = currVol < resetVol ? currVol + 0.05f : resetVol;
			audiomanager.audioMusic.volume = currVol;
			if (currVol == resetVol)	raisingVolume = false;
		}
		
		private void ControlPlaylist()
		{
			if (audiomanager.audioMusic.clip != null)
			{
				// A clip that stopped while music should continue means the song ended, so the
				// next one in the scene's list starts.
				if (!audiomanager.audioMusic.isPlaying && musicContinues)
				{
					audiomanager.audioMusic.volume = 0f;
					audiomanager.StartMusic(activeScene, true);
					raisingVolume = true;
				}
			}
		}

		public void ProcessEvent(string eventName, string eventData="")
		{
			if (eventName == "Ready")
			{
				musicContinues = false;
				zeroingVolume = true;
			}

			if (eventName == "Start")	audiomanager.PlaySound("sfx.race.start");

			if (eventName == "Stop")
			{
				musicContinues = true;
				audiomanager.StartMusic(activeScene, false);
				raisingVolume = true;
			}
		}

		protected virtual void OnEnable()
		{
			 GM.OnRaceEvent += ProcessEvent;
		}
		
		protected virtual void OnDisable()
		{
			GM.OnRaceEvent -= ProcessEvent;
		}
	}
}
