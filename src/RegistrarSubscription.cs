using System;
using UnityEngine;

/// <summary>
/// A subscription waiting for the registrar: target is to hear every eventName.
/// </summary>
[Serializable]
public class RegistrarSubscription
{
	public ZigEvent eventName;
	public GameObject target;

	public RegistrarSubscription(ZigEvent eventName, GameObject target)
	{
		this.eventName = eventName;
		this.target = target;
	}
}
