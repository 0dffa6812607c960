/*
 * Carries the player's unit into another scene. On first trigger contact by a player unit it keeps
 * this object, the unit and its first three materials across loads, freezes the unit at the
 * origin, mutes audio and starts loading loadLevelName. Update waits for that load, adds
 * addLevelName additively, moves the main camera's parent to the unit's pose, unfreezes the unit
 * and destroys this loader.
 */
using UnityEngine;

[System.Serializable]
public  class LevelLoader : MonoBehaviour {
	public string loadLevelName = string.Empty;
	public string addLevelName = string.Empty;
	
	public AsyncOperation async;
	
	public GameObject unit;
	
	public void Update () {
		if (!unit) return;
		if (async == null) return;
		
		if (async.isDone) {
			Application.LoadLevelAdditive(addLevelName);
			this.enabled = false;

			Renderer r = unit.transform.GetComponent(typeof(Renderer)) as Renderer;
			Camera.main.transform.parent.position = unit.transform.position;
			Camera.main.transform.parent.rotation = unit.transform.rotation;
			unit.GetComponent<Rigidbody>().isKinematic = false;
			
			Destroy(this.gameObject);
		}
	}
	
	public void OnTriggerEnter (Collider other) {
		// Once unit is set, later contacts are ignored.
		if (unit) return;
		
		TargetAcquire ta = other.transform.GetComponent(typeof(TargetAcquire)) as TargetAcquire;
		if (!ta || !ta.IsPlayer()) return;
		
		Material[] mats = other.transform.GetComponent<Renderer>().materials;
		
		unit = other.gameObject;
		DontDestroyOnLoad(this.gameObject);
		DontDestroyOnLoad(unit.gameObject);
		DontDestroyOnLoad(unit.transform.GetComponent<Renderer>().materials[0]);
		DontDestroyOnLoad(unit.transform.GetComponent<Renderer>().materials[1]);
		DontDestroyOnLoad(unit.transform.GetComponent<Renderer>().materials[2]);
		AudioListener.volume = 0;
		unit.GetComponent<Rigidbody>().isKinematic = true;
		unit.transform.position = Vector3.zero;
		unit.transform.LookAt (Vector3.forward*-10);
		async = Application.LoadLevelAsync(loadLevelName);
	}
}
