using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Music that plays while its requireTarget lives: of all music boxes only the one with the
/// highest priority is heard. On fadeEvent, or when the target is gone, it fades out over two
/// seconds and removes itself.
/// </summary>
[Serializable]
public class MusicBox : MonoBehaviour
{
	public AudioClip[] clips = new AudioClip[0];
	public int priority;
	public ZigEvent fadeEvent;
	public GameObject requireTarget;

	[NonSerialized] private static List<MusicBox> boxes = new List<MusicBox>();
	[NonSerialized] private AudioSource source;
	[NonSerialized] private bool hadTarget;
	[NonSerialized] private float fadeStart;

	public virtual void OnEnable()
	{
		boxes.Add(this);
	}

	public virtual void OnDisable()
	{
		boxes.Remove(this);
		if (source) source.Stop();
	}

	public virtual void OnEvent(RegistrarEvent e)
	{
		if (e.eventName == fadeEvent && fadeStart == 0)
			fadeStart = Time.time;
	}

	public virtual void Update()
	{
		if (requireTarget) hadTarget = true;
		else if (hadTarget && fadeStart == 0) fadeStart = Time.time;
		float volume = fadeStart == 0 ? 1 : 1 - (Time.time - fadeStart) / 2;
		if (volume <= 0)
		{
			Destroy(gameObject);
			return;
		}
		if (!source)
		{
			source = gameObject.AddComponent<AudioSource>();
			source.loop = clips.Length < 2;
		}
		source.volume = volume;
		boxes.RemoveAll(b => !b);
		bool heard = true;
		foreach (MusicBox box in boxes)
			if (box.priority > priority) heard = false;
		if (!heard)
		{
			if (source.isPlaying) source.Stop();
		}
		else if (!source.isPlaying && clips.Length > 0)
		{
			source.clip = clips[UnityEngine.Random.Range(0, clips.Length)];
			source.Play();
		}
	}
}
