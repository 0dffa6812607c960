using System;
using UnityEngine;

[Serializable]
public class MissionItemSpawner : MonoBehaviour
{
	public Mission mission;
	public Mission despawnMission;	// The item will be de-spawned if this mission is completed.
	public Item spawnItem;			// the unique item to be drawn.
	public bool subscribe = true;

	private Item item;
	private bool added = false;
	/// <summary>
	/// Holds the item spawned here so it can be destroyed when despawnMission is handed in.
	/// </summary>
	private Item spawnedItem = null;	// unreferenced Item specifically instantiated on 'mission' being added

	public virtual void Awake()
	{
		item = (Item)GetComponent(typeof(Item));
		if (subscribe)
		{
			// The 'spawner' may monitor two different events:
			Zigfrak.Sub(ZigEvent.AddedItemToInventory, gameObject);	// for spawning item into player inventory on mission being accepted
			Zigfrak.Sub(ZigEvent.HandedInMission, gameObject);	// for de-spawning item on 'despawnMission' being completed
		}
	}

	// Set defaults for pooled objects
	public virtual void ResetStates()
	{
		// Pooled spawners are reused, so a spawner that was used before must be able to spawn
		// again.
		added = false;
		spawnedItem = null;
	}

	public virtual void OnEvent(RegistrarEvent evt)
	{
		// Object that was added to inventory...
		if (!evt.obj1)
			return;

		switch (evt.eventName)
		{
			// Spawner will add the item upon accepting its corresponding mission OR itself
			case ZigEvent.AddedItemToInventory:
				if (added)
					break;
				// Matches either the mission being accepted or this spawner's own item being
				// added.
				if (evt.obj1.name == mission.name || evt.obj1.name == name)
					AddItem();
				break;
			case ZigEvent.HandedInMission:
				if (!despawnMission)
					break;
				if (evt.obj1.name != despawnMission.name)
					break;
				if (spawnedItem)
					Destroy(spawnedItem.gameObject);
				break;
		}
	}

	// Var: spawnItem
	// Optional globally unique <Item> component (for MissionItemSpawner).
	//
	// Description:
	// This component will detect when the <Mission> 'mission'
	// is added to the player's inventory and spawn an instance
	// of 'spawnItem' into the owning inventory.

	// Spawn the item once the player is on the mission
	private void AddItem()
	{
		if (added)
			return;

		Inventory inventory = item.ownerInventory;
		// Nothing is spawned until the mission is really in the player's inventory.
		if (!Inventory.IsPlayerOnMission(mission))
			return;

		Item itemRef = Item.Spawn(spawnItem.name);
		itemRef.persistent = false;

		// If the inventory is full, added stays false, so a later add event retries the spawn.
		if (inventory.AddItem(itemRef))
		{
			added = true;
			spawnedItem = itemRef;
		}
		else
			itemRef.Recycle();
	}

	public virtual void Main()
	{
	}
}
