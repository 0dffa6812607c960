/*
 * Applies an armor pickup. With no armor installed, or armor about to expire, it spawns, mutates
 * and adds a random armor suited to the unit's level. Otherwise it applies the repair effect
 * matching the installed item's type.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class SmartArmorPowerup : MonoBehaviour
{
	public Item[] armorItems;
	public Item   repairArmorEffect;
	public Item   repairOvershieldEffect;
	public virtual void Apply(Inventory inventory)
	{

		var combatUnit = inventory.combatUnit;														if (combatUnit == null) return;
		if (combatUnit.armorPort == null) 															return;

		var powerupItem = (Item) null;

		if (combatUnit.armorPort.item == null || combatUnit.armorPort.item.GetArmor().AboutToExpire())
		{
			var level = (combatUnit.kc != null) ? combatUnit.kc.GetMetric(Metric.Level) : 0;

			var list = new List<Item>();

			foreach (Item armorItem in armorItems)
			{
				if (!armorItem) { continue; }

				// A level of 0, including a unit without `kc`, skips the level filter.
				if (level != 0)
				{
					if (armorItem.requireLevel > level)						 		    continue;
					// At level 30 this keeps items requiring 20 to 30, plus those requiring 0.
					if (armorItem.requireLevel != 0 && armorItem.requireLevel < (level - 10) ) continue;

				}

				list.Add(armorItem);

			}


			if (list.Count == 0)  return;

			// `Random.Range` with integers excludes the upper bound, so the index stays within the
			// list.
			var effectItem = list[UnityEngine.Random.Range(0, list.Count)];

			powerupItem 	  = Item.Spawn(effectItem.name);

			powerupItem.Mutate();
			inventory.AddItem(powerupItem);

			list.Clear();
			list = null;
		}
		else
		{
			powerupItem     = combatUnit.armorPort.item;

			if (powerupItem.type == ItemType.Armor) repairArmorEffect      .ApplyEffect(inventory, repairArmorEffect.timeToLive);
            else                                    repairOvershieldEffect .ApplyEffect(inventory, repairOvershieldEffect.timeToLive);

		}
	}
}
