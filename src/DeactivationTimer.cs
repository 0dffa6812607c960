using System;
using UnityEngine;

/// <summary>
/// Removes its object by destroyMethod once the time set by SetTime has passed. One timer serves
/// an object, so a new time replaces the old one.
/// </summary>
[Serializable]
public class DeactivationTimer : MonoBehaviour
{
	public DestroyMethod destroyMethod;
	/// <summary>The lifetime a prefab asks for; 0 leaves it to the spawner.</summary>
	public float defaultTTL;
	/// <summary>The name the object takes back, and is pooled under, when it is deactivated.</summary>
	public string originalName = string.Empty;

	[NonSerialized]
	private float deactivateTime;

	/// <summary>
	/// Removes the object time seconds from now; 0 or less stops the timer.
	/// </summary>
	public virtual void SetTime(float time)
	{
		deactivateTime = time > 0 ? Time.time + time : 0;
	}

	/// <summary>
	/// Seconds left before removal; 0 when no time is set.
	/// </summary>
	public virtual float Remaining()
	{
		return deactivateTime == 0 ? 0 : Mathf.Max(deactivateTime - Time.time, 0);
	}

	/// <summary>
	/// The lifetime this timer gives its object: what is left of a running time, else defaultTTL.
	/// </summary>
	public virtual float DestroyTime()
	{
		return deactivateTime != 0 ? Remaining() : defaultTTL;
	}

	public virtual void Update()
	{
		if (deactivateTime == 0 || Time.time < deactivateTime)
			return;
		deactivateTime = 0;
		Zigfrak.DestroyWithMethod(gameObject, destroyMethod);
	}
}
