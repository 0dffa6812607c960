using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays clips through a few audio sources in turn, so quick repeats overlap instead of cutting
/// each other off. Every source shares one mixer group, volume and pitch.
/// </summary>
[Serializable]
public class AudioSauce : MonoBehaviour
{
	[NonSerialized] private List<AudioSource> sources = new List<AudioSource>();
	[NonSerialized] private int next;
	[NonSerialized] private UnityEngine.Audio.AudioMixerGroup group;
	[NonSerialized] private float volume = 1, pitch = 1;

	public virtual void SetMixerGroup(UnityEngine.Audio.AudioMixerGroup mixerGroup)
	{
		group = mixerGroup;
		foreach (AudioSource s in sources) s.outputAudioMixerGroup = group;
	}

	public virtual void SetVolume(float value)
	{
		volume = value;
		foreach (AudioSource s in sources) s.volume = volume;
	}

	public virtual void SetPitch(float value)
	{
		pitch = value;
		foreach (AudioSource s in sources) s.pitch = pitch;
	}

	/// <summary>
	/// Plays snd on an idle source, adding one (up to four) when all are busy; past that the
	/// oldest is reused.
	/// </summary>
	public virtual void Play(AudioClip snd)
	{
		AudioSource source = sources.Find(s => s && !s.isPlaying);
		if (!source && sources.Count < 4)
		{
			source = gameObject.AddComponent<AudioSource>();
			source.outputAudioMixerGroup = group;
			source.volume = volume;
			source.pitch = pitch;
			sources.Add(source);
		}
		if (!source)
		{
			source = sources[next % sources.Count];
			next++;
		}
		source.Stop();
		source.clip = snd;
		source.Play();
	}
}
