/*
 * Sends the owner on to a new hated unit within radius and chains a boost toward it. On the first
 * Update after enable that has an owner, it picks the first qualifying collider, skipping the
 * owner and its current target. Boost then resets overheat and re-enables damage. If a target was
 * found, it turns the unit and applies the Specialist skill's Ram effect without the usual wait.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class Ricochet : MonoBehaviour {

	public float radius = 25000f;
	bool didRun;
	Transform nextTarget;

	CombatUnit unit;
	Item item;

	public virtual void Awake() {
		item = GetComponent<Item>();
	}
	public virtual void OnDisable() {
		// Lets the scan run again the next time the item is enabled.
		didRun = false;
	}

	public virtual void Update () {
		if (item == null || item.owner == null) return;
		if (didRun) return;
		didRun = true;

		Collider[] colliders = Physics.OverlapSphere(transform.position, radius, Zigfrak.game.mainCamera.cullingMask);
		nextTarget = null;
		unit = item.owner.GetComponent<CombatUnit>();
		if (unit == null) {
			item.Recycle();
			return;
		}
		foreach (Collider c in colliders) {
			if (c.transform == item.owner) continue;
			if (c.transform == unit.ta.target) continue;
			CombatUnit cu = c.transform.GetComponent<CombatUnit>();
			if (cu == null) continue;
			if (cu.ta == null) continue;
			if (cu.ta.ReputationForFaction(unit.ta.faction) != Reputation.Hated) continue;
			nextTarget = c.transform;
			break;
		}

		StartCoroutine(Boost());
	}

	public virtual IEnumerator Boost() {
		yield return null; // ensure that LateUpdates have run
		if (unit == null) { item.Recycle(); yield break; }

		unit.thrust.overheatTimer = 0;
		unit.thrust.overheatAmount = 0;
		unit.td.Enable();
		unit.td.ClearLastChance();

		if (nextTarget == null) { item.Recycle(); yield break; }

		unit.ta.SetTarget(nextTarget);
		// Points from this position toward the next target; velocity keeps its speed but takes
		// this direction.
		Vector3 direction = nextTarget.position - transform.position;
		direction.Normalize();
		unit.transform.rotation = Quaternion.LookRotation(direction, nextTarget.up);
		// Only the direction changes: a body moving at 300 along any axis keeps moving at 300, now
		// toward the new target.
		unit.GetComponent<Rigidbody>().velocity = direction * unit.GetComponent<Rigidbody>().velocity.magnitude;

		Skill skill = Skills.GetSkill(SkillType.Specialist, SkillSlot.None);
		var effect = skill.ApplyEffect(unit); var ram = effect.GetComponent<Ram>();
		// Makes the new Ram boost on its next physics step instead of waiting for overheat to
		// rise.
		ram.DontWaitForBoost();

		item.Recycle();
	}
}
