/*
 * Temporarily replaces the owner's combat target with a random replacement unit and restores the
 * original when the item is disabled. SlowAwake waits for the end of the frame, checks the owner
 * and target, then spawns the replacement at the old unit's level with its faction, name and
 * maximum pools before swapping it in. LateUpdate recycles the item once the replacement is gone,
 * and OnDisable swaps back and recycles the replacement.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class Polymorph : MonoBehaviour {
	public UnitProfile[] replacements;
	public Transform visualEffect;
	Item item;
	CombatUnit newUnit, oldUnit;
	bool started;

	public virtual void Awake() { item = GetComponent<Item>(); }

	public virtual void OnEnable() {
		newUnit = null;
		oldUnit = null;
		started = false;

		StartCoroutine(SlowAwake());
	}
	public virtual IEnumerator SlowAwake() {
		yield return new WaitForEndOfFrame();
		if (!item.ownerInventory) {
			Debug.LogError(name + " doesn't have an owner inventory (bug?)");
			item.Recycle();
			yield break;
		}
		CombatUnit unit = ((!item.ownerInventory) ? null :
			item.ownerInventory.combatUnit);

		if (!unit.ta.combatTarget) {
			StatusConsole.Write(name + " requires a hostile target!");
			item.Recycle();
			yield break;
		}
		oldUnit = unit.ta.combatTarget.GetComponent<CombatUnit>();

		// The level comes from kc, so a target without a CombatUnit or without kc cannot be
		// replaced.
		if (!oldUnit || !oldUnit.kc) {
			StatusConsole.Write("Can't apply " + name + " to " + (oldUnit ? oldUnit.name : unit.ta.combatTarget.name));
			item.Recycle();
			yield break;
		}
		int unitLevel = oldUnit.kc.GetMetric(Metric.Level);

		newUnit = CombatUnit.Spawn(replacements[Random.Range(0, replacements.Length)].name, unitLevel, true);
		newUnit.SetFaction((int)oldUnit.ta.faction);
		newUnit.name = oldUnit.name;
		newUnit.td.maxHealth = oldUnit.td.maxHealth;
		newUnit.td.maxShield = oldUnit.td.maxShield;

		SwapUnits(oldUnit, newUnit);
		// Set only after a successful swap, so LateUpdate and OnDisable ignore items that were
		// recycled early.
		started = true;
	}

	public virtual void LateUpdate() {
		if (!started) return;
		if (newUnit == null || !newUnit.gameObject.activeInHierarchy) item.Recycle();
	}
	public virtual void OnDisable() {
		if (!started) return;
		SwapUnits(newUnit, oldUnit);
		if (newUnit) newUnit.Recycle();
		newUnit = null;
		oldUnit = null;
		started = false;
	}
	/// <summary>
	/// Hides a and shows b in its place, carrying over position, rotation, velocity and current
	/// health and shield. Each TargetAcquire in allTargets that was aimed at a is pointed at b.
	/// Either side may be null, and the effect spawns at a.
	/// </summary>
	public virtual void SwapUnits(CombatUnit a, CombatUnit b) {
		if (visualEffect) {
			Transform vfx = Recycler.Activate(visualEffect, a.transform.position, Quaternion.identity);
			Recycler.Deactivate(vfx.gameObject, 0.95f);
		}

		if (a) a.gameObject.SetActive(false);
		if (b) {
			b.gameObject.SetActive(true);
			if (a) {
				b.GetComponent<Rigidbody>().MovePosition(a.transform.position);
				b.GetComponent<Rigidbody>().MoveRotation(a.transform.rotation);
				b.GetComponent<Rigidbody>().velocity = a.GetComponent<Rigidbody>().velocity;
				b.td.health = a.td.health;
				b.td.shield = a.td.shield;
				foreach (TargetAcquire ta in TargetAcquire.allTargets) {
					if (ta.target == a.transform) ta.SetTarget(b.transform);
				}
			}
		}
	}
}
