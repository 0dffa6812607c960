/*
 * Repairs the player's equipped gear in periodic ticks for as long as its item lasts. Enabling
 * marks the item used and starts a loop that waits one frame, then reads the item's cooldown as
 * the tick interval, with a floor of 0.125 s, and ticks forever. A tick recycles the item if it
 * has no player owner, has expired or finds nothing to repair. Otherwise it heals the most damaged
 * matching slot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Boo.Lang;
using UnityScript.Lang;

[System.Serializable]
public class RepairOverTime : MonoBehaviour
{
    private Item item;
    public ItemType itemType;
    public float totalAmount;
    private float sleepTime;
    
    public RepairOverTime()
    {
        itemType = ItemType.None;
        totalAmount = 5000f;
    }

    public virtual void Awake()
    {
        item = (Item) transform.GetComponent(typeof(Item));
    }

    public virtual void OnEnable()
    {
        item.SetLastUsedTime();
        StartCoroutine(SlowUpdate());
    }

    private IEnumerator SlowUpdate() 
    {
        item.description = "Computing...";
        yield return null;
        sleepTime = item.Cooldown();
        if (sleepTime <= 0.125f) {
            sleepTime = 0.125f;
        }
        for (;;) {
            yield return new WaitForSeconds(sleepTime);
            _SlowUpdate();
        }
    }

    private void _SlowUpdate()
    {
        if (!item.owner || item.owner != Zigfrak.player) {
            item.Recycle();
            return;
        }
        if (Time.time > item.ExpireTime()) {
            item.Recycle();
            return;
        }
        float minDurability = 0;
        Item mostNeededItem = null;
        foreach (Item equippedItem in item.ownerInventory.equippedInventory.slots) {
            if (equippedItem == null) {
                continue;
            }
            if (itemType != ItemType.None && equippedItem.type != itemType) {
                continue;
            }
            if (equippedItem.maxDurability == 0 || equippedItem.durability >= equippedItem.maxDurability) {
                continue;
            }
            // Picks the slot with the lowest absolute durability, not the lowest fraction. An
            // itemType of None accepts every type, and slots with zero maxDurability or full
            // durability are skipped.
            if (mostNeededItem == null || equippedItem.durability < minDurability) {
                mostNeededItem = equippedItem;
                minDurability = equippedItem.durability;
            }
        }
        if (mostNeededItem == null) {
            item.Recycle();
        } else {
            // Each tick restores the share of totalAmount that one cooldown is of the lifetime;
            // with 5000 total, a 2 s cooldown and a 20 s lifetime, that gives 500 points.
            int repairAmount = (int) (totalAmount * (item.Cooldown() / item.timeToLive));
            item.description = "Repairing damage to your " + mostNeededItem.name;
            CombatConsole.Write("Repair", Color.green, mostNeededItem.transform, "Lesser Hit");
            // Clamping keeps durability between 1 and the item's maximum.
            mostNeededItem.durability = Mathf.Clamp(mostNeededItem.durability + repairAmount, 1f, mostNeededItem.maxDurability);
        }
    }

    public virtual void Main()
    {
    }

}
