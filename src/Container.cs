/*
 * Refills this object's Inventory from every LootTableSet on it. ResetStates finds or adds the
 * Inventory, clears it, and lets each set add items. Awake runs it once.
 */
using UnityEngine;
using Boo.Lang.Runtime;
using UnityScript.Lang;

[System.Serializable]
public class Container : MonoBehaviour
{
	private Inventory inventory;

	public virtual void ResetStates()
	{
		if (!inventory)
			inventory = GetComponent<Inventory>();

		if (!inventory)
			inventory = gameObject.AddComponent<Inventory>();

		inventory.Clear();

		LootTableSet[] sets = GetComponents<LootTableSet>();

		foreach (LootTableSet ltset in sets)
			ltset.AddItemsToInventory(inventory);

		return;
	}

	public virtual void Awake()
	{
		ResetStates();
	}

	public virtual void Main()
	{
	}

}
