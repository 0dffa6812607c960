using System;
using UnityEngine;

[Serializable]
public class Modifier : MonoBehaviour
{
	public ItemMutator mutator = null;
	public AmmoType requireAmmoType = AmmoType.Rocket;
	public Item requireAmmo = null;
	public Transform requirePrefab;

	private Item warheadItem = null;

	public Modifier()	{ }

	public virtual void Awake()
	{
		// The modifier is itself an inventory item, and its stack count is used up when it is
		// applied.
		warheadItem = (Item) GetComponent(typeof(Item));
	}

	// Attempt to apply the modifier on an item within an inventory (in InventoryUI).
	public virtual void ModifyItemFromInventory(Item originalItem, Inventory inventory)
	{

		// check if we can mutate this type of item
		if (!originalItem || !originalItem.CanApplyModifier())
		{
			StatusConsole.Write("Can't modify that type of item.", Zigfrak.game.yellow);
		}
		else if (requirePrefab && requirePrefab.name != originalItem.subItem.prefab.name)
		{
			StatusConsole.Write(name + " requires weapon using Projectile: " + requirePrefab.name,
                Zigfrak.game.yellow);
		}
		else if (requireAmmo && requireAmmo.name != originalItem.subItem.name)
		{
			StatusConsole.Write(name + " requires",
							Zigfrak.game.yellow, requireAmmo);
		}
		else if (originalItem.ammoType != requireAmmoType)
		{
			StatusConsole.Write(name + " requires " + requireAmmoType + " weapon.",
                Zigfrak.game.yellow);
		}
		else
		{
			// Create new item with the same base/origin as originalItem.
			Item modifiedItem = Item.Spawn(originalItem.originalName);
			modifiedItem.stackIndex = originalItem.stackIndex;
			modifiedItem.mutator = mutator; 				// assign the mutator
			// Clearing the quality mutator means only this modifier's mutation shows on the
			// result.
			modifiedItem.qualityMutator = null; 			// remove quality mutator if there is one
			modifiedItem.ApplyMutations();					// call ApplyMutations on the modifiedItem

			// Check if the modifiedItem exceeds the limit...
			if (modifiedItem.itemLimit > 0
                && inventory.GetItemCountEverywhere(modifiedItem.name) >= modifiedItem.itemLimit)
			{

				Inventory.WriteItemLimitPhrase(modifiedItem);
				modifiedItem.Recycle();
			}
			else if (inventory.AddItem(modifiedItem))
			{
				// Successfully added modifiedItem to inventory.

				// Decrement the quantity of modifier, otherwise destroy it.
				if (warheadItem.stackIndex > 1)
					warheadItem.stackIndex = (warheadItem.stackIndex - 1);
				else {
					inventory.RemoveItem(warheadItem);
					Destroy(gameObject);
				}

				// Remove the originalItem that we just modified from inventory, and
				// return it to the pool.
				inventory.RemoveItem(originalItem);
				originalItem.Recycle(); // return it to the pool.
			}
			else
			{
				// Unable to add modifiedItem to inventory.
				StatusConsole.Write("Unable to add item to inventory:", Zigfrak.game.yellow, modifiedItem);
				modifiedItem.Recycle();
			}
		}
	}

	public virtual void Main()
	{
	}
}
