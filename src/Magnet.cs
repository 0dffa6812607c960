/*
 * Pushes or pulls this rigidbody relative to nearby colliders with explosion forces; the default
 * negative force pulls. Every 1.5 to 2.5 seconds it rescans the radius for active colliders on
 * layers the main camera renders, skipping projectiles and, with ignoreSameFaction, colliders
 * whose faction the damage dealer does not hate. Each physics step applies one force per
 * still-active cached collider and sets attracting if any was applied.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public  class Magnet : MonoBehaviour {
	
	public int radius		= 5000;
	public int force		= -500;
	public bool ignoreSameFaction;
	public int colliderLimit = 10;
	
	private Collider[] colliders;
	private float rescanTime = 0f;
	
	public bool attracting;
	public bool following;
	
	public void FixedUpdate () {
		attracting = false;
		Collider col = null;
		
		int limit = 0;
		if (Time.time > rescanTime) { 
			List<Collider> list = new List<Collider>();
			
			foreach (Object obj in 
				Physics.OverlapSphere(this.transform.position, radius, Zigfrak.game.mainCamera.cullingMask)
			) {
				col = obj as Collider;
				if (!col || !col.gameObject.activeInHierarchy) continue;
	
				// never include bullets
				if (col.transform.parent==Gunner.projectiles) continue;
				
				// filter same faction
				if (ignoreSameFaction) {
					TakeDamage td = this.transform.GetComponent(typeof(TakeDamage)) as TakeDamage;
					if ((td != null) && (td.dealer != null)) { 
						TargetAcquire ta = col.transform.GetComponent(typeof(TargetAcquire)) as TargetAcquire;
						if (!ta) continue;
						
						TargetAcquire ta2 = td.dealer.GetComponent(typeof(TargetAcquire)) as TargetAcquire;
						if (!ta2) continue;
						if (ta2.ReputationForFaction(ta.faction) != Reputation.Hated) continue;
					}
				}
				
				list.Add(col);
			
				limit += 1;
				// limit counts accepted colliders only, so colliderLimit caps the cached list, not
				// the number inspected.
				if (limit == colliderLimit)
					break;
			}
			colliders = list.ToArray();
			rescanTime = Time.time + 1.5f + UnityEngine.Random.value;
		}
		
		if (colliders == null || colliders.Length == 0) return;
		
		foreach (Collider c in colliders) {
			col = c;
			if (!col || !col.gameObject.activeInHierarchy) continue;
			this.GetComponent<Rigidbody>().AddExplosionForce(force, col.transform.position, radius);
			attracting = true;
		}
	}
}
