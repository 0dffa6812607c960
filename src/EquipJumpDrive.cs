/*
 * Puts an item into a jump drive port by parenting it there and stamping its last-used time, and
 * always returns true. With an inventory, a callback passed to
 * Registrar.WrapFunctionAroundActiveState marks the item in use, raises an equip event and, for
 * the player's hyperdrive, sets the game's jump range.
 */
using System;
using UnityEngine;

[Serializable]
public class EquipJumpDrive : MonoBehaviour
{
	public static bool EquipInPortFromInventory(Item item, JumpDrivePort port, Inventory inventory)
	{
		// Without an inventory, an earlier port item is overwritten below with no unequip event.
		if (inventory)
		{
			Item item2 = port.item;
			if (item2)
			{
				port.item = null;
				Zigfrak.Throw(ZigEvent.UnequippedItem, item2.gameObject, inventory.gameObject);
			}
		}
		item.transform.parent = port.transform;
		port.item = item;
		item.SetLastUsedTime();
		if ((bool)inventory)
		{
			Registrar.WrapFunctionAroundActiveState((CompilerGenerated.mq)delegate
			{
				item.inUseByPort = port.transform;
				Zigfrak.Throw(ZigEvent.EquippedItem, item.gameObject, inventory.gameObject);
				if ((bool)Zigfrak.game && (bool)inventory && (UnityEngine.Object)Zigfrak.player == (UnityEngine.Object)inventory.transform && item.type == ItemType.Hyperdrive)
				{
					JumpDrive component = item.GetComponent<JumpDrive>();
					Zigfrak.game.positionManager.jumpRange = component.range;
				}
				return true;
			}, inventory.gameObject);
		}
		return true;
	}

	public virtual void Main()
	{
	}
}
