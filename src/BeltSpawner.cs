/*
 * Spawns copies of a prefab in a ring around this transform, one attempt every 10/count seconds,
 * with random drift, rotation and size. Each attempt advances the ring angle by 360/count, even
 * when a spot is rejected for being near a collider on the same layer. It disables itself once
 * count pieces exist or the angle completes a full turn.
 */
using UnityEngine;

[System.Serializable]
public class BeltSpawner : MonoBehaviour {
	public Transform	prefab;
	public float 	radius = 12500;
	public float	minSpacing = 500;
	int			 	haveCount;
	float			angle;
	public int		count = 10;
	
	public bool		randomRot = true;
	public bool		randomSize = true;
	public float	drift = 500;
	
	public float	nextSpawn;	
	public bool 	doCollide = true;

	public void Update () {
		// Disabling stops later frames only; this frame's attempt still runs.
		if(haveCount >= count || angle >= 360)
			enabled = false;
		if(!prefab)
			return;
		if(Time.time < nextSpawn) 
			return;
		// count 10 gives one attempt per second.
		nextSpawn = Time.time + 10f/count;
		
		GameObject anchor = new GameObject();
		float d = drift/2;
		// Each axis drifts by up to drift/2 with a random sign.
		Vector3 drifted = new Vector3(Random.value * d, Random.value * d, Random.value * d);
		if(Random.value >= 0.5f) drifted.x = -drifted.x;
		if(Random.value >= 0.5f) drifted.y = -drifted.y;
		if(Random.value >= 0.5f) drifted.z = -drifted.z;
		anchor.transform.position = transform.position;
		anchor.transform.rotation = transform.rotation;
		anchor.transform.parent = transform;				
		
		Vector3 anchorAngles = anchor.transform.localRotation.eulerAngles;
		anchorAngles.y = angle;
		anchor.transform.localRotation = Quaternion.Euler(anchorAngles);
		angle += 360f/count;
		// Pieces sit radius/2 from the center: 12500 gives 6250.
		Vector3 targetPos = anchor.transform.position + drifted + anchor.transform.forward * (radius/2);

		if(doCollide) {
			bool stop = false;
			// Any same-layer collider within minSpacing rejects the spot; its angle is already
			// used.
			foreach(Collider c in Physics.OverlapSphere(targetPos, minSpacing))
				if(c.gameObject.layer == gameObject.layer)
					stop = true;
			if(stop) {
				Destroy(anchor);
				return;
			}
		}
		
		Transform newPiece = (Transform)Instantiate(prefab, targetPos, anchor.transform.rotation);		
		
		if(randomRot) {
			Vector3 pieceAngles = newPiece.rotation.eulerAngles;
			pieceAngles.x = Random.value * 360;
			newPiece.rotation = Quaternion.Euler(pieceAngles);
			pieceAngles = newPiece.rotation.eulerAngles;
			pieceAngles.z = Random.value * 360;
			newPiece.rotation = Quaternion.Euler(pieceAngles);
		}
		if(randomSize) {
			// Scale grows by a factor between 1 and 6.
			float size = Random.value * 5;
			newPiece.localScale = new Vector3(
				newPiece.localScale.x * (1 + size),
				newPiece.localScale.y * (1 + size),
				newPiece.localScale.z * (1 + size)
				);
		}
		newPiece.parent = transform;
		newPiece.gameObject.layer = gameObject.layer;
		haveCount++;
		
		Destroy(anchor);
	}
	
} // BeltSpawner
