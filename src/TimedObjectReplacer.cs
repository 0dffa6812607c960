/*
 * Once timeToLive seconds have passed after each enable, spawns replaceWithPrefab through Recycler
 * at this object's position, rotation and parent, then returns this object to Recycler. Each
 * OnEnable starts a fresh timer, so a reused object is armed again.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using UnityEngine;

[Serializable]
public class TimedObjectReplacer : MonoBehaviour
{
	public float timeToLive;

	public Transform replaceWithPrefab;

	public TimedObjectReplacer()
	{
	}

	public virtual void OnEnable()
	{
		StartCoroutine(SlowUpdate());
		return;
	}

	private IEnumerator SlowUpdate()
	{
		yield return new WaitForSeconds(timeToLive);
		Transform transform = Recycler.Activate(replaceWithPrefab, gameObject.transform.position, gameObject.transform.rotation);
		transform.parent = gameObject.transform.parent;
		Recycler.Deactivate(gameObject);
	}

	public virtual void Main()
	{
	}
}
