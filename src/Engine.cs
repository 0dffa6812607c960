/*
 * Tracks which engine item a unit has equipped and shows it on each of the unit's engine ports.
 * Equip ignores a null item and refuses one already in use by a port. Otherwise it clears the old
 * engine, records the new item, spawns its prefab on every port, resets thrust and throws an
 * event. The unit is cached in Awake, so Equip and Unequip depend on it having run.
 */
using UnityEngine;

[System.Serializable]
public class Engine : MonoBehaviour
{
	/// <summary>
	/// Physical item instance goes here.
	/// </summary>
	public Item itemInstance;
	public TechType techType;
	/// <summary>
	/// Self reference goes here.
	/// </summary>
	private CombatUnit unit;

	public void Awake ()
	{
		unit = GetComponent<CombatUnit>();
	}

	public void Unequip()
	{
		if(itemInstance) Zigfrak.Throw (ZigEvent.UnequippedItem, itemInstance.gameObject, itemInstance.ownerInventory.gameObject);
		itemInstance = null;
		foreach(EnginePort port in unit.inventory.enginePorts){
			port.DespawnPrefab ();
		}
	}

	public void Equip(Item item)
	{
		if(!item){
			return;
		}
		if(item.inUseByPort){
			Debug.LogError (name+": "+item.name+" is already in use by "+item.inUseByPort.name);
			return;
		}
		// Clearing first despawns the old port copies, because SpawnPrefab overwrites each port's
		// stored instance.
		Unequip ();
		itemInstance = item;
		item.inUseByPort = transform;
		foreach(EnginePort port in unit.inventory.enginePorts){
			port.SpawnPrefab (item.prefab);
		}
		unit.thrust.ResetStates ();
		Zigfrak.Throw (ZigEvent.EquippedItem, item.gameObject, unit.inventory.gameObject);
	}
}
