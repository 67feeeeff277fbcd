using System.Reflection;
using System.Runtime.CompilerServices;
using JALVIVIK.DirtyRace;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.World
{
	/// <summary>The audio object, its volumes, the music of each scene and the sounds by id.</summary>
	public class AudioTests : EngineTest
	{
		/// <summary>The game's clips are art: blank placeholders under the names the sfx and music
		/// keys give (Localization/Common/data_sfx, data_music), there before AudioManager's first use
		/// loads them, in any test.</summary>
		[ModuleInitializer]
		internal static void AddClips()
		{
			foreach (string sfx in new[] { "onClick", "whiteClick", "bubblePop", "inflateTire", "deflateTire", "pay", "fail", "income", "raceStart", "checkPoint", "unlock" })
			{
				Resources.AddAsset("Audio/" + sfx, AudioClip.Create(sfx, 44100, 1, 44100, false));
			}
			for (int i = 1; i <= 5; i++)
			{
				Resources.AddAsset("Audio/Music/music" + i, AudioClip.Create("music" + i, 44100 * 300, 2, 44100, false));
			}
		}

		readonly AudioManager audio = AudioManager.Instance;
		readonly string scene = SceneManager.GetActiveScene().name;

		public AudioTests()
		{
			// The Audio object lives as long as the game; the stand-in engine's reset between
			// tests destroyed the one AudioManager made on first use, so it makes it again.
			if (GameObject.Find("Audio") == null)
			{
				typeof(AudioManager).GetMethod("InitAudio", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(audio, null);
			}
			Profile.Instance.CreateProfile(1);
		}

		public override void Dispose()
		{
			SceneManager.LoadScene(scene);
			EngineLoop.Step(0.02f);
			base.Dispose();
		}

		[Fact]
		public void TheSceneMusicFadesInAndRaceSoundsPlayByTheirKeys()
		{
			GameObject audioObject = GameObject.Find("Audio");
			Assert.NotNull(audioObject.GetComponent<AudioController>());
			Assert.Equal(0.5f, audio.audioSfx.volume);

			SceneManager.LoadScene("Redland");
			EngineLoop.Run(2f);
			Assert.Equal("ui", audio.musicMode);
			Assert.Equal("music5", audio.audioMusic.clip.name);
			Assert.True(audio.audioMusic.isPlaying);
			Assert.Equal(0.3f * 0.2f, audio.audioMusic.volume, 3);

			GM.Instance.Event(GameEventType.RACE, "Start");
			Assert.True(audio.audioSfx.isPlaying);

			// Ready fades the music out and keeps it off; Stop brings it back.
			GM.Instance.Event(GameEventType.RACE, "Ready");
			EngineLoop.Run(1f);
			Assert.False(audio.audioMusic.isPlaying);
			GM.Instance.Event(GameEventType.RACE, "Stop");
			Assert.True(audio.audioMusic.isPlaying);
		}

		[Fact]
		public void EachSceneHasItsPlaylistAndMusicVolume()
		{
			audio.RaceMusicVolume = 0.5f;
			audio.StartMusic("Imalona", false);
			Assert.Equal("music1", audio.audioMusic.clip.name);
			Assert.Equal(0.5f * 0.3f, audio.audioMusic.volume, 3);
			for (int i = 0; i < 4; i++) audio.StartMusic("Imalona", true);
			Assert.Equal("music5", audio.audioMusic.clip.name);
			audio.StartMusic("Imalona", true);
			Assert.Equal("music1", audio.audioMusic.clip.name);

			// A volume applies to the music playing only in its own mode.
			audio.musicMode = "race";
			audio.MenuMusicVolume = 0f;
			Assert.Equal(0.5f * 0.3f, audio.audioMusic.volume, 3);
			audio.RaceMusicVolume = 1f;
			Assert.Equal(0.3f, audio.audioMusic.volume, 3);

			audio.StartMusic("Setup", false);
			Assert.Equal("music2", audio.audioMusic.clip.name);
			audio.SFXVolume = 0.2f;
			Assert.Equal(0.2f, audio.audioSfx.volume);
		}

		[Fact]
		public void TheTownScenesFadeTheirMusicToTheVolumeOfItsMode()
		{
			audio.MenuMusicVolume = 0.1f;
			audio.RaceMusicVolume = 0.6f;
			SceneManager.LoadScene("Setup");
			EngineLoop.Run(2f);
			foreach ((string scene, string mode, float volume) in new[] { ("Yanagin", "ui", 0.1f), ("Gutta", "race", 0.6f), ("Boodja", "ui", 0.1f) })
			{
				SceneManager.LoadScene(scene);
				EngineLoop.Run(2f);
				Assert.Equal((scene, mode), (scene, audio.musicMode));
				Assert.Equal(volume * audio.MusicOwnVolume, audio.audioMusic.volume, 3);
			}
		}
	}
}
