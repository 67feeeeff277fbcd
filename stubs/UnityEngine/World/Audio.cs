// Stand-in for the Unity engine's audio: sources, clips, the listener and the distortion filter. No
// sound is made: a source holds its settings, Play starts it and Stop ends it, and a source that does
// not loop stops by itself once its clip has run (clip length over pitch, in game time). A one-shot
// of a clip keeps the source playing while it runs; a one-shot of no clip plays nothing.
namespace UnityEngine
{
	public enum AudioRolloffMode
	{
		Logarithmic = 0,
		Linear = 1
	}

	public class AudioClip : Object
	{
		public float length { get; private set; }

		AudioClip()
		{
		}

		/// <summary>A clip of lengthSamples samples per channel at frequency samples per second.</summary>
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip { name = name, length = (float)lengthSamples / frequency };
		}
	}

	public class AudioSource : Behaviour
	{
		bool playing;
		float playStart;
		float oneShotEnd;

		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public bool mute;
		public bool playOnAwake = true;
		public float spatialBlend;
		public float maxDistance = 500f;
		public AudioRolloffMode rolloffMode = AudioRolloffMode.Logarithmic;

		public bool isPlaying
		{
			get
			{
				if (playing && !loop && clip != null && clip.length > 0f && pitch != 0f && Time.time - playStart >= clip.length / Mathf.Abs(pitch)) playing = false;
				return playing || Time.time < oneShotEnd;
			}
		}

		public void Play()
		{
			playing = true;
			playStart = Time.time;
		}

		public void Stop()
		{
			playing = false;
			oneShotEnd = 0f;
		}

		public void PlayOneShot(AudioClip clip)
		{
			PlayOneShot(clip, 1f);
		}

		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			if (clip != null && pitch != 0f) oneShotEnd = Mathf.Max(oneShotEnd, Time.time + clip.length / Mathf.Abs(pitch));
		}
	}

	public class AudioListener : Behaviour
	{
		public static float volume = 1f;
	}

	public class AudioDistortionFilter : Behaviour
	{
		public float distortionLevel = 0.5f;
	}
}
