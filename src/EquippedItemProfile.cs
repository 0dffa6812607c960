/*
 * Takes a snapshot of every item a unit has equipped, so the setup can be restored after a refit.
 * It reads the engine and hyperdrive directly from the inventory. The other single-item ports are
 * read only if the unit has them, so any missing port leaves its field null. Weapons and pets each
 * become a list in port order.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Struct to contain equipment backup for refit
/// </summary>
[System.Serializable]
public struct EquippedItemProfile
{
	public Item equippedArmor;
	public Item equippedShield;
	public Item equippedHyperdrive;
	public Item equippedCloak;
	public Item equippedTractor;
	public Item equippedDisruptor;
	public Item equippedDrill;
	public List<Item> equippedWeapons;
	public Item equippedEngine;
	public List<Item> equippedPets;

	public EquippedItemProfile (CombatUnit unit)
	{
		// A struct constructor must assign every field, and this does it in one step, leaving each
		// port null unless set below.
		this = default(EquippedItemProfile);
		Inventory inv = unit.inventory;
		equippedWeapons = new List<Item>();
		// Adds one entry per port even when that port's item is null, so positions in the list
		// line up with the ports.
		foreach(WeaponPort port in inv.weaponPorts)
		{
			equippedWeapons.Add (port.item);
		}
		equippedEngine = inv.engine.itemInstance;
		equippedHyperdrive = inv.jumpPort.item;
		if(unit.armorPort) equippedArmor = unit.armorPort.item;
		if(unit.ShieldPort()) equippedShield = unit.ShieldPort ().item;
		if(unit.cloakPort) equippedCloak = unit.cloakPort.item;
		if(unit.tractorPort) equippedTractor = unit.tractorPort.item;
		if(unit.disruptorPort) equippedDisruptor = unit.disruptorPort.item;
		if(unit.drillPort) equippedDrill = unit.drillPort.item;
		equippedPets = new List<Item>();
		foreach(ItemPort port in unit.petSlots)
		{
			equippedPets.Add (port.item);
		}
	}
}
