/*
 * Keeps one spawned copy of an engine prefab, parented at the port's pose. A second spawn
 * overwrites the reference without destroying the first copy.
 */
using UnityEngine;

[System.Serializable]
public class EnginePort : MonoBehaviour
{
	/// <summary>
	/// Physical instance goes here
	/// </summary>
	public Transform instance;

	public void SpawnPrefab (Transform prefab)
	{
		instance = (Transform)GameObject.Instantiate (prefab, transform.position, transform.rotation);
		instance.name = prefab.name+" (Prefab Instance)";
		instance.transform.parent = transform;
	}
	
	public void DespawnPrefab ()
	{
		if(instance) Destroy (instance.gameObject);
	}
}
