using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The galaxy scene's event bus. Subscribed game objects, and the objects an event is about, get
/// OnEvent(RegistrarEvent) by message, so every script on them that handles it hears it.
/// </summary>
[Serializable]
public class Registrar : MonoBehaviour
{
	public static Registrar current;

	[NonSerialized]
	private Dictionary<ZigEvent, List<GameObject>> subscribers = new Dictionary<ZigEvent, List<GameObject>>();

	public virtual void Awake()
	{
		current = this;
	}

	/// <summary>
	/// Subscribes target to eventName, once however often it is asked. False while the registrar
	/// is not running or there is no target, so the caller can queue it and try again.
	/// </summary>
	public virtual bool Sub(ZigEvent eventName, GameObject target)
	{
		if (!isActiveAndEnabled || !target)
			return false;
		List<GameObject> list;
		if (!subscribers.TryGetValue(eventName, out list))
			subscribers[eventName] = list = new List<GameObject>();
		if (!list.Contains(target))
			list.Add(target);
		return true;
	}

	public virtual bool Sub(RegistrarSubscription registration)
	{
		return Sub(registration.eventName, registration.target);
	}

	public virtual bool Throw(ZigEvent eventName, GameObject obj1, GameObject obj2)
	{
		return Throw(new RegistrarEvent(eventName, obj1, obj2));
	}

	/// <summary>
	/// Delivers the event to each live subscriber and its active children (as BroadcastMessage does,
	/// so the items and missions an inventory holds hear its events), then to obj1 and obj2
	/// themselves; each object hears it once. Destroyed subscribers are dropped. False while the
	/// registrar is not running.
	/// </summary>
	public virtual bool Throw(RegistrarEvent e)
	{
		if (!isActiveAndEnabled)
			return false;
		var heard = new List<GameObject>();
		var seen = new HashSet<GameObject>();
		List<GameObject> list;
		if (subscribers.TryGetValue(e.eventName, out list))
		{
			list.RemoveAll(go => !go);
			foreach (GameObject go in list)
				foreach (Transform t in go.GetComponentsInChildren<Transform>())
					if (seen.Add(t.gameObject))
						heard.Add(t.gameObject);
		}
		if (e.obj1 && seen.Add(e.obj1))
			heard.Add(e.obj1);
		if (e.obj2 && seen.Add(e.obj2))
			heard.Add(e.obj2);
		// A handler may subscribe, throw or destroy while this runs, so the copy is walked.
		foreach (GameObject go in heard)
			if (go)
				go.SendMessage("OnEvent", e, SendMessageOptions.DontRequireReceiver);
		return true;
	}

	/// <summary>
	/// Runs function with target active, so the messages it sends reach target, then makes target
	/// inactive again if it was.
	/// </summary>
	public static void WrapFunctionAroundActiveState(CompilerGenerated.mq function, GameObject target)
	{
		bool wasActive = !target || target.activeSelf;
		if (!wasActive)
			target.SetActive(true);
		function();
		if (!wasActive && target)
			target.SetActive(false);
	}
}
