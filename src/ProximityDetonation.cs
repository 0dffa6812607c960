/*
 * Makes its own unit explode as soon as any CombatUnit lies within radius. After a 0.333 s delay
 * on enable, the sphere check repeats every 0.1 s while the object stays enabled.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class ProximityDetonation : MonoBehaviour {

	public float radius = 12500f;

	TargetAcquire ta;
	TakeDamage td;

	public virtual void Awake() {
		ta = GetComponent<TargetAcquire>();
		td = GetComponent<TakeDamage>();
	}

	public virtual void OnEnable() {
		StartCoroutine(SlowUpdate());
	}

	public virtual IEnumerator SlowUpdate() {
		yield return new WaitForSeconds(0.333f);
		while (true) {
			_SlowUpdate();
			yield return new WaitForSeconds(0.1f);
		}
	}

	public virtual void _SlowUpdate () {
		Collider[] colliders = Physics.OverlapSphere(transform.position, radius, Zigfrak.game.mainCamera.cullingMask);
		foreach (Collider c in colliders) {
			CombatUnit cu = c.GetComponent<CombatUnit>();
			if (cu == null) continue;
			td.Explode();
			break;
		}
	}
}
