/*
 * Spawns spawnPrefab at the crosshair when the subscribed event names the unit under the
 * crosshair, at most once every time seconds. Because chance is compared with Random.value, a
 * chance of 1 passes every roll and 0.25 passes about a quarter.
 */
using UnityEngine;

[System.Serializable]
public class SpawnOnApply : MonoBehaviour {
	public Transform spawnPrefab;
	public float chance = 1f;
	public float time = 20f;
	public ZigEvent subscribeToEvent = ZigEvent.DestroyedTarget;

	Item item;
	CombatUnit unit;

	float nextEvent;

	public virtual void Awake() {
		item = GetComponent<Item>();
		Zigfrak.Sub(subscribeToEvent, gameObject);
	}
	public virtual void ApplyToUnit(CombatUnit _unit) {
		unit = _unit;
	}
	public virtual void OnEvent(RegistrarEvent e) {
		if (Time.time < nextEvent) return;
		if (e.eventName != subscribeToEvent) return;
		if (Random.value > chance) return;
		if (e.obj1 == null) return;
		if (TargetAcquireUI.lowestCenterTarget == null || e.obj1 != TargetAcquireUI.lowestCenterTarget.gameObject) return;

		Transform spawn = Recycler.Activate(spawnPrefab, TargetAcquireUI.xhairPosition, Quaternion.identity);
		nextEvent = Time.time + time;
	}
}
