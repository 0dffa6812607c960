using System;
using UnityEngine;

/// <summary>
/// A bomb that lies still until a remote detonator (matching filterName) or the grenade key arms
/// it; three seconds later it explodes through its TakeDamage.
/// </summary>
[Serializable]
public class Timebomb : MonoBehaviour
{
	public bool isArmed;
	public string filterName = string.Empty;

	[NonSerialized]
	private float explodeTime;

	public virtual void OnEnable()
	{
		isArmed = false;
		explodeTime = 0;
	}

	public virtual void Update()
	{
		if (!isArmed)
			return;
		if (explodeTime == 0)
			explodeTime = Time.time + 3;
		if (Time.time < explodeTime)
			return;
		isArmed = false;
		explodeTime = 0;
		SendMessage("Explode", SendMessageOptions.DontRequireReceiver);
	}
}
