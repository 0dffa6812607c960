using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Removes its object by a DestroyMethod when one of the registered events is thrown, then forgets
/// its registrations, so a pooled copy is only removed again once it is registered again.
/// </summary>
[Serializable]
public class DestroyOnEvent : MonoBehaviour
{
	[NonSerialized]
	private Dictionary<ZigEvent, DestroyMethod> methods = new Dictionary<ZigEvent, DestroyMethod>();

	/// <summary>
	/// Removes target by method when eventName is next thrown; registering the same event again
	/// replaces the method.
	/// </summary>
	public static void Register(GameObject target, ZigEvent eventName, DestroyMethod method)
	{
		DestroyOnEvent doe = target.GetComponent<DestroyOnEvent>();
		if (!doe)
			doe = target.AddComponent<DestroyOnEvent>();
		doe.methods[eventName] = method;
		Zigfrak.Sub(eventName, target);
	}

	public virtual void OnEvent(RegistrarEvent e)
	{
		DestroyMethod method;
		if (!methods.TryGetValue(e.eventName, out method))
			return;
		methods.Clear();
		Zigfrak.DestroyWithMethod(gameObject, method);
	}
}
