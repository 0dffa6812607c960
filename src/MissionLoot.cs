using System;
using UnityEngine;

/// <summary>
/// Items a unit yields for a mission when it is killed (TakeDamage calls HandleLoot).
/// </summary>
[Serializable]
public class MissionLoot : MonoBehaviour
{
	public Item[] items;
	/// <summary>The mission these items serve; the loot is given only while the player is on it.</summary>
	public Mission mission;
	/// <summary>True puts the items straight into the looter's inventory; false drops pickups.</summary>
	public bool magicallyLoot;
	/// <summary>The chance, 0 to 1, that the items are given at all.</summary>
	public float chance = 1f;
	/// <summary>Set on loot a unit mutator added, which is purged when the unit is recycled.</summary>
	public bool wasMutation;

	/// <summary>
	/// Gives each item, tagged with the mission, to the looter or drops it around the source.
	/// </summary>
	public virtual void HandleLoot(Transform looter, Transform source)
	{
		if (items == null || !looter || !source) return;
		if (mission && !Inventory.IsPlayerOnMission(mission)) return;
		if (UnityEngine.Random.value > chance) return;
		Inventory inventory = looter.GetComponent<Inventory>();
		foreach (Item prefab in items) {
			if (!prefab) continue;
			Item item = Item.Spawn(prefab.name);
			if (!item) continue;
			if (mission) item.involvesMission = mission;
			if (magicallyLoot && inventory) {
				if (!inventory.AddItem(item)) item.Recycle();
			}
			else Loot.Drop(item, source.position);
		}
	}
}
