using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Named counters, each the list of game objects that count toward it.
/// </summary>
[Serializable]
public class CounterManager
{
	public static Dictionary<string, List<GameObject>> counters = new Dictionary<string, List<GameObject>>();

	/// <summary>
	/// How many live objects the named counter holds; a missing counter is 0. Destroyed objects
	/// are dropped from it.
	/// </summary>
	public static int CounterValue(string counterName)
	{
		List<GameObject> list;
		if (counters == null || !counters.TryGetValue(counterName, out list))
			return 0;
		list.RemoveAll(go => !go);
		return list.Count;
	}
}
