using System;
using UnityEngine;

/// <summary>
/// The galaxy scene's voice: plays one voiceover at a time through this object's audio source,
/// cutting off the one before.
/// </summary>
[Serializable]
public class Voiceover : MonoBehaviour
{
	[NonSerialized]
	public static Voiceover current;

	public virtual void Awake()
	{
		current = this;
	}

	public virtual void Play(AudioClip voiceover)
	{
		AudioSource source = GetComponent<AudioSource>();
		if (!source)
			source = gameObject.AddComponent<AudioSource>();
		source.Stop();
		source.clip = voiceover;
		source.Play();
	}
}
