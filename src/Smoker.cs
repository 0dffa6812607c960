using System;
using UnityEngine;

/// <summary>
/// The galaxy scene's smoke: each explosion puffs the smoke particles under this object at the
/// blast, lasting the blast's duration.
/// </summary>
[Serializable]
public class Smoker : MonoBehaviour
{
	[NonSerialized]
	public static Smoker current;

	public virtual void Awake()
	{
		current = this;
	}

	public virtual void OnExplosion(Vector3 position, float size, float duration, Color color)
	{
		ParticleEmitter emitter = GetComponentInChildren<ParticleEmitter>();
		if (!emitter)
			return;
		emitter.transform.position = position;
		emitter.minEnergy = duration;
		emitter.maxEnergy = duration;
		emitter.Emit();
	}
}
