using System;
using UnityEngine;

/// <summary>
/// One event on the bus: what happened (eventName) and the objects it is about.
/// </summary>
[Serializable]
public class RegistrarEvent
{
	public ZigEvent eventName;
	public GameObject obj1;
	public GameObject obj2;

	public RegistrarEvent(ZigEvent eventName, GameObject obj1, GameObject obj2)
	{
		this.eventName = eventName;
		this.obj1 = obj1;
		this.obj2 = obj2;
	}
}
