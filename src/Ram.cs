/*
 * Gives the owning unit a timed boost once its thrust overheat starts rising, or straight away
 * after DontWaitForBoost. ApplyToUnit records the unit and a baseline overheat. FixedUpdate waits
 * for the rise, then applies a velocity change each physics step for boostTime seconds while
 * fading the trail, and recycles the item when that time ends. If the unit is killed by a
 * collision first, OnEvent puts spawnItems into its inventory.
 */
using UnityEngine;

[System.Serializable]
public class Ram : MonoBehaviour {

	public float force = 100000;
	public float boostTime = 1;
	public TrailRenderer trail;
	public Item[] spawnItems;
	public DamageType damageType;

	CombatUnit unit;
	bool waitingForBoost = true;
	float minBoost;
	float stopBoosting;
	Item item;
	string tint = "_TintColor";
	bool dontWaitForBoost;

	/// <summary>
	/// Cleared each FixedUpdate for the player's unit and set again only while the trail is being
	/// coloured during a boost.
	/// </summary>
	public static bool playerIsBoosting;

	public virtual void Awake() {
		item = GetComponent<Item>();
		Zigfrak.Sub(ZigEvent.KilledByCollision, gameObject);
	}
	public virtual void OnEvent(RegistrarEvent e) {
		if (unit == null || e.obj1 == null) return;
		if (e.eventName != ZigEvent.KilledByCollision) return;
		if (e.obj1.transform != unit.transform) return;

		foreach (Item i in spawnItems) {
			Item newItem = null;
			if (i.type == ItemType.Effect) newItem = i.ApplyEffect(unit.inventory, i.timeToLive, name, damageType);
			else {
				newItem = Item.Spawn(i.name);
				if (newItem != null && !unit.inventory.AddItem(newItem)) newItem.Recycle();
			}
		}

		item.Recycle();
	}
	public virtual void DontWaitForBoost() { dontWaitForBoost = true; }

	public virtual void SetTrailColor(Color color) {
		trail.GetComponent<Renderer>().material.SetColor(tint, color);
	}

	/// <summary>
	/// Steers toward the combat target only when it is also the UI's lowest centre target, slerping
	/// at a rate of 8 per second; otherwise the force follows the unit's current facing.
	/// </summary>
	public virtual Vector3 UpdateUnitRotation() {
		Vector3 dir = new Vector3();
		if (unit.ta.combatTarget != null && unit.ta.combatTarget == TargetAcquireUI.lowestCenterTarget) {
			dir = unit.ta.combatTarget.position - transform.position;
			dir.Normalize();
				unit.transform.rotation = Quaternion.Slerp(
				unit.transform.rotation,
				Quaternion.LookRotation(dir, unit.ta.combatTarget.up),
				Time.deltaTime * 8f);
		} else dir = unit.transform.forward;
		return dir;
	}

	public virtual void ApplyToUnit(CombatUnit _unit) {
		unit = _unit;
		// Kinematic bodies are left uninitialised, and FixedUpdate skips them as well.
		if (unit.GetComponent<Rigidbody>().isKinematic) return;

		waitingForBoost = true;
		minBoost = unit.thrust.overheatAmount;
		if (trail != null)
			SetTrailColor(Color.clear);
	}

	public virtual void FixedUpdate () {
		if (unit == null || unit.GetComponent<Rigidbody>().isKinematic) return;
		if (unit == Zigfrak.playerUnit) playerIsBoosting = false; //this is reset to True below
		Vector3 direction = new Vector3();

		if (waitingForBoost) {
			if (dontWaitForBoost || unit.thrust.overheatAmount > minBoost) {
				dontWaitForBoost = false;
				waitingForBoost = false;
				stopBoosting = Time.time + boostTime;

				direction = UpdateUnitRotation();

				unit.GetComponent<Rigidbody>().AddForce(direction * force * Time.deltaTime, ForceMode.VelocityChange);
			}
			else {
				// The baseline follows overheat whenever it holds or drops, so the boost starts on
				// the first step where overheat exceeds the previous step's value.
				minBoost = unit.thrust.overheatAmount;
			}
		}
		else {
			direction = UpdateUnitRotation();

			unit.GetComponent<Rigidbody>().AddForce(direction * force * Time.deltaTime, ForceMode.VelocityChange);
			if (Time.time > stopBoosting) {
				item.Recycle();
			}
			else if (trail != null && boostTime != 0) {
				if (unit == Zigfrak.playerUnit) playerIsBoosting = true;
				// This is the fraction of the boost that has passed: with boostTime 1 and 0.25 s
				// left it is 0.75, three quarters of the way from opaque pale yellow to
				// transparent red.
				float distance = 1.0f - (stopBoosting - Time.time) / boostTime;
				Color targetColor = Color.Lerp(new Color(1f, 1f, 0.75f, 1f), new Color(1f, 0f, 0f, 0f), distance);
				SetTrailColor(targetColor);
			}
		}
	}
}
