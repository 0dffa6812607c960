using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// The object pool. Deactivated objects wait under their prefab's name, and Activate hands one of
/// them out again before it makes a new copy.
/// </summary>
[Serializable]
public class Recycler
{
	[NonSerialized]
	private static Dictionary<string, List<GameObject>> pool = new Dictionary<string, List<GameObject>>();
	[NonSerialized]
	private static ConditionalWeakTable<GameObject, string> prefabNames = new ConditionalWeakTable<GameObject, string>();

	/// <summary>
	/// An inactive copy of prefab placed at pos and rot, activated and told to ResetStates, or a new
	/// copy when none waits.
	/// </summary>
	public static Transform Activate(Transform prefab, Vector3 pos, Quaternion rot)
	{
		List<GameObject> list;
		if (pool.TryGetValue(prefab.name, out list))
			while (list.Count > 0)
			{
				GameObject go = list[list.Count - 1];
				list.RemoveAt(list.Count - 1);
				// Copies destroyed meanwhile (with a scene or a parent) or taken back into use are
				// skipped.
				if (!go || go.activeSelf)
					continue;
				Transform t = go.transform;
				t.position = pos;
				t.rotation = rot;
				go.SetActive(true);
				go.SendMessage("ResetStates", SendMessageOptions.DontRequireReceiver);
				return t;
			}
		Transform copy = UnityEngine.Object.Instantiate(prefab, pos, rot);
		prefabNames.AddOrUpdate(copy.gameObject, prefab.name);
		return copy;
	}

	/// <summary>
	/// Deactivates the object now and keeps it for reuse, out of its parent; a pending timer is
	/// stopped. The object takes back its prefab's name (the timer's originalName when set).
	/// </summary>
	public static DeactivationTimer Deactivate(GameObject gameObject)
	{
		DeactivationTimer timer = gameObject.GetComponent<DeactivationTimer>();
		string key = timer && !string.IsNullOrEmpty(timer.originalName) ? timer.originalName : PrefabName(gameObject);
		if (timer)
			timer.SetTime(0);
		if (!gameObject.activeSelf)
			return timer;
		gameObject.SetActive(false);
		gameObject.transform.parent = null;
		gameObject.name = key;
		List<GameObject> list;
		if (!pool.TryGetValue(key, out list))
			pool[key] = list = new List<GameObject>();
		list.RemoveAll(go => !go);
		list.Add(gameObject);
		return timer;
	}

	/// <summary>
	/// Deactivates the object after ttl seconds through its DeactivationTimer, which replaces any
	/// earlier time or method.
	/// </summary>
	public static DeactivationTimer Deactivate(GameObject gameObject, float ttl)
	{
		Zigfrak.DestroyWithMethod(gameObject, DestroyMethod.RecycleObject, ttl);
		DeactivationTimer timer = gameObject.GetComponent<DeactivationTimer>();
		if (string.IsNullOrEmpty(timer.originalName))
			timer.originalName = PrefabName(gameObject);
		return timer;
	}

	/// <summary>
	/// The name of the prefab the object was made from: the one Activate copied, else its own
	/// name without Instantiate's "(Clone)".
	/// </summary>
	private static string PrefabName(GameObject gameObject)
	{
		string name;
		if (prefabNames.TryGetValue(gameObject, out name))
			return name;
		return Regex.Replace(gameObject.name, @"(\(Clone\))+$", string.Empty);
	}
}
