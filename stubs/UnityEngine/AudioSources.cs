// Stand-in for UnityEngine.AudioClip, AudioSource, AudioListener, AudioHighPassFilter, their enums and
// UnityEngine.Audio.AudioMixerGroup: data only; sources keep their settings and whether they are
// playing, and each clip played at a volume above zero shows on the text screen as a line "Sound: name".
namespace UnityEngine
{
	public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }
	public enum AudioVelocityUpdateMode { Auto = 0, Fixed = 1, Dynamic = 2 }

	public class AudioClip : Object { }

	public class AudioSource : Behaviour
	{
		bool playing;

		public AudioClip clip { get; set; }
		public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
		public AudioRolloffMode rolloffMode { get; set; } = AudioRolloffMode.Logarithmic;
		public AudioVelocityUpdateMode velocityUpdateMode { get; set; } = AudioVelocityUpdateMode.Auto;
		public bool loop { get; set; }
		public float dopplerLevel { get; set; } = 1f;
		public float maxDistance { get; set; } = 500f;
		public float pitch { get; set; } = 1f;
		public float spatialBlend { get; set; }
		public float volume { get; set; } = 1f;
		/// <summary>From Play until Stop (a clip's length is not known).</summary>
		public bool isPlaying { get { return playing; } }

		public void Play() { playing = true; Internal.TextScreen.Hear(clip, volume); }
		public void Stop() { playing = false; }
		/// <summary>A one-shot plays beside the source's clip and leaves isPlaying as it was.</summary>
		public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }
		public void PlayOneShot(AudioClip clip, float volumeScale) { Internal.TextScreen.Hear(clip, volume * volumeScale); }
	}

	public class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
	}

	public class AudioHighPassFilter : Behaviour
	{
		public float cutoffFrequency { get; set; } = 5000f;
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixerGroup : Object { }
}
