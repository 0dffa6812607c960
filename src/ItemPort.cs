/*
 * Holds one equipped item. Equip fires an unequip event for any previous item, parents the new one
 * under this port, fires the equip event and clears the inventory's pending item.
 */
using System;
using UnityEngine;

[Serializable]
public class ItemPort : MonoBehaviour
{
    public Item item;

    public virtual void Equip(Item equipItem, Inventory inventory)
    {
        if (item == equipItem) return;

        Item oldItem = item;
        if (oldItem)
        {
            Zigfrak.Throw(ZigEvent.UnequippedItem, oldItem.gameObject, inventory.gameObject);
            item = null;
        }

        item = equipItem;
        // Pets get no last-used timestamp.
        if (equipItem.type != ItemType.Pet) equipItem.SetLastUsedTime();
        equipItem.inUseByPort = transform;
        equipItem.transform.parent = transform;
        Zigfrak.Throw(ZigEvent.EquippedItem, equipItem.gameObject, inventory.gameObject);
        inventory.pendingItem = null;
    }

    public virtual void Main()
    {
    }
}
