/*
 * During Awake, spawns count copies of prefab through Recycler at random integer offsets within
 * range on each axis of this object, and parents each copy to it.
 */
using UnityEngine;

[System.Serializable]
public class InstantSphereSpawner : MonoBehaviour {

	public Transform prefab;
	public int range;
	public int count;
	
	public InstantSphereSpawner () {
		range = 12500;
		count = 10;
	}

	public void Awake () {
		
		for (int i = 0; i < count; i++) {
			Vector3 pos = new Vector3(Random.Range(-range, range), Random.Range(-range, range), Random.Range(-range, range));
			
			Transform rock = Recycler.Activate(prefab, transform.position + pos, transform.rotation);
			rock.parent = transform;
		}
	}
}
