/*
 * Owns the game's two audio sources and its sound and music tables through one static instance.
 * The constructor finds or creates the root "Audio" object, takes its first AudioSource for music
 * and its second for effects, and preloads every listed effect into clipList. Volume settings live
 * in Profile. Music plays at the mode's setting times the track's own volume, and effects play at
 * SFXVolume times the clip's volume. Clip paths pass through i18n before Resources.Load.
 */
using UnityEngine;
using System.Collections.Generic;

namespace JALVIVIK.DirtyRace
{
	public sealed class AudioManager {
		#region parameters

		static readonly AudioManager instance = new AudioManager();

		Dictionary<string, clip> clipList;
		
		GameObject	audioObject;
		public AudioSource audioMusic;
		public string musicMode;

		public int song;
		float musicOwnVolume = 0.0f;
		public AudioSource audioSfx;
		
		/// <summary>
		/// Shared result slot of LoadSound; each caller reads it right after the load.
		/// </summary>
		AudioClip newclip;
		
		public class sound {
			
			public string filename;
			public float volume;
			
			public sound (string fn, float vol) {
				filename = fn;
				volume = vol;
			
			}
		}
		public class clip {
			
			public AudioClip audioclip;
			public float volume;
			
			public clip (AudioClip cl, float vol) {
				audioclip = cl;
				volume = vol;
			
			}
		}
		
		sound[] sfxFilenames = new sound[] {
			new sound("sfx.ui.onClick", 0.3f),
			new sound("sfx.ui.whiteClick", 0.1f),
			new sound("sfx.race.start",0.8f),
			new sound("sfx.race.checkPoint", 0.8f),
			new sound("sfx.ui.bubblePop",0.8f),
			new sound("sfx.ui.inflateTire",0.8f),
			new sound("sfx.ui.deflateTire",0.8f),
			new sound("sfx.ui.pay",0.7f),
			new sound("sfx.ui.fail",0.7f),
			new sound("sfx.ui.income",0.7f),
			new sound("sfx.race.unlock", 0.8f) 

		};
		
		sound[] backyardMusicFilenames = new sound[] {
			new sound("music.music1", 0.3f),
			new sound("music.music2", 0.5f),
			new sound("music.music3", 0.5f),
			new sound("music.music4", 0.5f),
			new sound("music.music5", 0.5f),
		};

		sound[] redlandMusicFilenames = new sound[] {
			new sound("music.music5", 0.2f),
			new sound("music.music4", 0.5f),
			new sound("music.music3", 0.5f),
			new sound("music.music2", 0.5f),
			new sound("music.music1", 0.5f),
		};
		
		sound[] setupMusicFilenames = new sound[] {
			new sound("music.music2", 0.5f),
			new sound("music.music3", 0.5f),
			new sound("music.music4", 0.5f),
			new sound("music.music5", 0.5f),
			new sound("music.music1", 0.5f),
		};
		sound[] startMusicFilenames = new sound[] {
			new sound("music.music3", 0.5f),
		};
		string sfxPath = "Audio/";
		string musicPath = "Audio/Music/";		
		/// <summary>
		/// Name/mode pairs read two at a time by AudioController; keep the length even.
		/// </summary>
		public string[] Scenes =new string[] { 
			"Start", "ui", 
			"Redland", "ui", 
			"Yanagin", "ui", 
			"Boodja", "ui", 
			"Imalona", "race", 
			"Gutta", "race", 
			"Setup", "race", 
			"StarterTestScene", "ui" 
		};

		#endregion
		private AudioManager() {
			this.clipList = new Dictionary<string, clip>();
			InitAudio();
			InitSfx();
			return;
		}
		public static AudioManager Instance {
			get {
				return instance;
			}
		}


		
		#region Redland GamePlay
		public float Volume {
			get { return Profile.volume; }
			set {
				Profile.volume = value;
				// AudioListener.volume scales all audio output, music and effects alike.
				AudioListener.volume = value;
			}
		}

		public float SFXVolume {
			get { return Profile.sfxVolume; }
			set { 
				Profile.sfxVolume = value;
				// While the game is paused (timeScale 0) only the stored value changes.
				if (Time.timeScale != 0) ChangeSfxVolume(Profile.sfxVolume);
			}
		}

		public float MenuMusicVolume 
		{
			get { return Profile.menuMusicVolume; } 
			set 
			{
				Profile.menuMusicVolume = value;
				// Applied at once only in menu mode; for example, setting 0.8 with a track volume
				// of 0.5 gives 0.4.
				if (musicMode == "ui")	audioMusic.volume = Profile.menuMusicVolume * this.MusicOwnVolume;
			} 
		}
		public float RaceMusicVolume 
		{
			get { return Profile.raceMusicVolume; } 
			set 
			{
				Profile.raceMusicVolume = value;
				if (musicMode == "race")	audioMusic.volume = Profile.raceMusicVolume * this.MusicOwnVolume;
			} 
		}
		public float MusicOwnVolume
		{
			get { return musicOwnVolume; }
		}
		#endregion

		void InitAudio() {

			audioObject = GameObject.Find("Audio");
			// Builds the object only when no "Audio" object exists; the music and effect sources
			// are taken from it, or added when missing.
			if (audioObject == null) {
				audioObject = new GameObject();
				audioObject.name = "Audio";
				audioObject.AddComponent<AudioController>();
			}
			{
				AudioSource[] sources = audioObject.GetComponents<AudioSource>();
				// The first source is taken as music and the second as effects; missing ones are
				// added, so the object ends with at least two.
				audioMusic = sources.Length > 0 ? sources[0] : audioObject.AddComponent<AudioSource>();
				audioMusic.loop = false;
				audioMusic.playOnAwake = false;
				audioMusic.volume = MenuMusicVolume;
				
				audioSfx = sources.Length > 1 ? sources[1] : audioObject.AddComponent<AudioSource>();
				audioSfx.loop = false;
				audioSfx.playOnAwake = false;
				audioSfx.volume = SFXVolume;
			}

		}
		public void Init() {
		}
		public void ToggleMuteSFX( bool mute) {

			if (mute) {
				// Muting sends 0 without touching Profile, so unmuting can restore the stored
				// level.
				ChangeSfxVolume( 0);
			}
			else {
				ChangeSfxVolume( Profile.sfxVolume);
			}
		}

		void InitSfx() {
			for (int i = 0; i < sfxFilenames.Length; i++)
			{
				string snd = sfxFilenames[i].filename;
				// The clip is keyed by the untranslated id but loaded from the path of its
				// translated name.
				string sfxFullpath = sfxPath + snd.i18n();
				if (!clipList.ContainsKey(snd))
				{
					LoadSound(sfxFullpath);
					clip cp = new clip(newclip, sfxFilenames[i].volume);
					clipList.Add(snd, cp);
				}
			}

		}

	
		
		public void ChangeSfxVolume (float volume) {
			if (Time.timeScale <= 0)	return;
			// Broadcasts the new level as a GAME event with four decimals (0.3 becomes "0.3000"),
			// then applies it to every loaded car and to the effects source.
			GM.Instance.Event(GameEventType.GAME, "SFXVolume", volume.ToString("0.0000"));
			foreach (var item in GM.Instance.loadedCars)
			{
				item.Value.SetSFXVolume(volume);
			}
			// The double negation uses Unity's object-to-bool test, so a destroyed source is
			// skipped.
			if (!!audioSfx)	audioSfx.volume = volume;
		}

		void LoadSound(string fullname) {
			
			try {
				newclip =  Resources.Load<AudioClip>(fullname) as AudioClip;
			} catch (System.Exception ) {
				
			}
		}


		public void StartMusic(string scene, bool stepToNextMusic)
		{
			// Each list wraps on its own. In Redland at song 4, the next step gives 5, which is
			// past the five entries, so it resets to 0. Scenes without a case leave the current
			// clip as it is.
			this.song = stepToNextMusic ? this.song + 1 : 0;
			switch (scene)
			{
				case "Start":
					if (song >= startMusicFilenames.Length)	song = 0;
					PlayMusic(startMusicFilenames[song], false);
					break;
				case "Redland":
				case "Yanagin":
				case "Boodja":
					if (song >= redlandMusicFilenames.Length)	song = 0;
					PlayMusic(redlandMusicFilenames[song], false);
					break;
				case "Gutta":
				case "Imalona":
					if (song >= backyardMusicFilenames.Length)	song = 0;
					PlayMusic(backyardMusicFilenames[song], true);
					break;
				case "Setup":
					if (song >= setupMusicFilenames.Length)	song = 0;
					PlayMusic(setupMusicFilenames[song], true);
					break;
				default:
					break;
			}

		}
		/// <summary>
		/// Loads the clip, keeps its own volume for the mode setters, sets the volume from
		/// RaceMusicVolume or MenuMusicVolume and starts playback.
		/// </summary>
		void PlayMusic( sound snd, bool raceScene) {
			LoadSound(musicPath + snd.filename.i18n());
			musicOwnVolume = snd.volume;
			audioMusic.clip = newclip;
			if (raceScene) audioMusic.volume = RaceMusicVolume * musicOwnVolume;
			if (!raceScene) audioMusic.volume = MenuMusicVolume * musicOwnVolume;
			audioMusic.Play();
		}

		public void PlaySound( string id) {

			float volume = 0f;
			string snd = id;
			// An id that was not preloaded is loaded and cached on first use; if it is absent from
			// sfxFilenames its volume stays 0, so it plays silently.
			if (!clipList.ContainsKey(snd))
			{
				for (int i = 0; i < sfxFilenames.Length; i++)
				{
					if (sfxFilenames[i].filename == snd)
					{
						volume = sfxFilenames[i].volume;
						break;
					}
				}
				LoadSound(sfxPath + snd.i18n());
				clip cp = new clip(newclip, volume);
				clipList.Add(snd, cp);
			}
			if (!!audioSfx && clipList != null && clipList[snd] != null)
				audioSfx.PlayOneShot( clipList[snd].audioclip , SFXVolume * clipList[snd].volume);
		}

	}
}
