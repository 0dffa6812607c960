/*
 * Creates an atmosphere object around the position manager's last target when the system camera
 * gets close, and destroys it once the camera moves away. Each frame it caches the target's
 * Nameplate and compares the camera distance to the plate's local position times 1000 against a
 * fixed limit. At most one atmosphere exists at a time.
 */
using UnityEngine;

[System.Serializable]
public class AtmosphereManager : MonoBehaviour {
	Nameplate 		plate;
	public Transform 	atmospherePrefab;
	Transform 		atmosphere;

	public void Update () {
		if(Zigfrak.game && Zigfrak.player) {
			PositionManager manager = Zigfrak.game.positionManager;
			if(!manager)
				return;
			if(!manager.lastTarget) return;
			print("have last target " + manager.lastTarget.name);
			// The plate is cached and refreshed whenever lastTarget changes.
			if(!plate || plate.gameObject != manager.lastTarget.gameObject) {
				plate = (Nameplate)manager.lastTarget.GetComponent(typeof(Nameplate));
				if(!plate) return;
			}
			print("have plate");
			if(!plate.spawnPrefab) return;
			print("have spawnPrefab " + plate.spawnPrefab.name);
			float scale = 10f;
			float distance = Vector3.Distance(Zigfrak.game.systemCamera.transform.position, plate.transform.localPosition * 1000);
			// Limit is 10 + 1.25 = 11.25 units.
			float limit = scale + 1.25f;
			
			print("Have distance " + distance + ", scale " + scale + ", limit " + limit);
			
			// A distance exactly equal to the limit neither creates nor destroys.
			if(distance < limit) {
				if(!atmosphere) {
					atmosphere = (Transform)Instantiate(atmospherePrefab, plate.transform.localPosition * 1000, Quaternion.identity);
					atmosphere.localScale = plate.spawnPrefab.localScale;
				}
			} else if(distance > limit) {
				if(atmosphere)
					Destroy(atmosphere.gameObject);
			}
		}
	}

} // AtmosphereManager
