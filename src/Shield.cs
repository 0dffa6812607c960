using System;
using UnityEngine;

// A periodic effect that transfers and regenerates damage away from the Player's Health
// As long as it is an ancestor of the effect, it should work
[Serializable]
public class Shield : MonoBehaviour
{
    private Item item;

    public float mitigation = 1.0f;
    public DamageType resistanceType = DamageType.None;
    public float regeneration = 0.05f;
    public float healthRegeneration;
    public Item depletionEffect;
    public bool scaleWithLevel;
    public float regenDelay = 2.5f; // A delay before regen begins when the item is no longer taking damage.

    private float originalMitigation;
    private DamageType originalResistanceType;
    private float originalRegeneration;
    private float originalHealthRegeneration;
    private float originalRegenDelay;
    private Item originalPeriodicEffect;
    /// <summary>
    /// Stored as object and cast back to Item in ResetStates.
    /// </summary>
    private object originalDepletionEffect;

    public void Awake()
    {
        item = GetComponent<Item>();

        // Store the original states
        originalMitigation = mitigation;
        originalResistanceType = resistanceType;
        originalRegeneration = regeneration;
        originalHealthRegeneration = healthRegeneration; // The bonus Armor regeneration
        originalRegenDelay = regenDelay;
        // Awake needs an Item on the same GameObject. Its subItem is captured as the periodic
        // effect to restore.
        originalPeriodicEffect = item.subItem;
        originalDepletionEffect = depletionEffect;
    }

    /// <summary>
    /// This restores every value captured in Awake, so any change made since then is discarded.
    /// </summary>
    public void ResetStates()
    {
        // Put everything back to normal
        mitigation = originalMitigation;
        resistanceType = originalResistanceType;
        regeneration = originalRegeneration;
        healthRegeneration = originalHealthRegeneration; // Bonus Armor regeneration
        regenDelay = originalRegenDelay;
        item.subItem = originalPeriodicEffect;
        depletionEffect = (Item)originalDepletionEffect;
    }

    public void OnEvent(RegistrarEvent @event)
    {
        // Ignore events about other objects, and events for items that are not in an inventory.
        if (!item.ownerInventory || @event.obj1 != gameObject)
            return;
        CombatUnit cu = item.ownerInventory.combatUnit;

        if (!cu) return;

        TakeDamage td = cu.td;
        if (@event.eventName == ZigEvent.EquippedItem)
        {
            td.hasShield = this;
            // Capacity is computed once, at equip time. Later changes to health or level do not
            // update maxShield here.
            td.maxShield = ShieldCapacity();

            // The player's shield starts empty and must regenerate. Other units start full.
            if (td == Zigfrak.playerTD)
            {
                // Don't start full
                td.shield = 0;
            }
            else
            {
                td.shield = td.maxShield;
            }
        }
        else if (@event.eventName == ZigEvent.UnequippedItem)
        {
            td.hasShield = null;
            td.maxShield = 0;
            td.shield = 0;
        }
    }

    public void ApplyEffect(Item effect)
    {
        Armor.ApplyEffect(item, effect);
    }

    public int ShieldCapacity()
    {
        // An item without an owner or combat unit has zero capacity.
        if (!item.ownerInventory)
            return 0;
        CombatUnit cu = item.ownerInventory.combatUnit;
        if (!cu)
            return 0;
        TakeDamage td = cu.td;

        // Example: maxHealth 1000 with a multiplier of 0.2 gives 200. The int cast truncates
        // fractions.
        if (scaleWithLevel)
        {
            // Percent bonus over the ship's health (low, with the current Armor modifiers)
            return (int)(td.maxHealth * item.EfficiencyMultiplier());
        }
        else
        {
            // Percent base over what it would be at level 5 with no Armor modifiers
            return (int)(KillCount.HealthForLevel((int)td.baseHealth, item.requireLevel, true) * item.EfficiencyMultiplier());
        }
    }

    public Item GetItem()
    {
        return item;
    }
}
