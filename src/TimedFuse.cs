using System;
using UnityEngine;

/// <summary>
/// Makes a projectile explode through its TakeDamage 2.5 seconds after launch, hit or not.
/// </summary>
[Serializable]
public class TimedFuse : MonoBehaviour
{
	[NonSerialized]
	private float explodeTime;

	public virtual void OnEnable()
	{
		explodeTime = Time.time + 2.5f;
	}

	public virtual void Update()
	{
		if (explodeTime == 0 || Time.time < explodeTime)
			return;
		explodeTime = 0;
		SendMessage("Explode", SendMessageOptions.DontRequireReceiver);
	}
}
