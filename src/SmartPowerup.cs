/*
 * Picks a random effect item within a level window, applies it to the inventory and, when the
 * applied effect carries a `WeaponPowerup`, sets the unit's damage multiplier for the effect's
 * lifetime.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class SmartPowerup : MonoBehaviour
{
	public Item[] effectItems;
	public virtual void Apply(Inventory inventory)
	{

		var combatUnit = inventory.combatUnit;														if (combatUnit == null) return;

		var level = (combatUnit.kc != null) ? combatUnit.kc.GetMetric(Metric.Level) : 0;

		var list = new List<Item>();

		foreach (Item item in effectItems) 
		{
			if (!item) 																						 { continue; }


			if (level != 0)
			{
				if (item.requireLevel > level)						 		    continue;
				// At level 30 this keeps items requiring 15 to 30, plus those requiring 0.
				if (item.requireLevel != 0 && item.requireLevel < (level - 15) ) continue;

			}

			list.Add(item);

		}


		if (list.Count == 0)  return;

		var effectItem 	   = list[UnityEngine.Random.Range(0, list.Count)];

		// The item returned by `ApplyEffect` replaces the chosen one, so the component lookup and
		// lifetime come from it.
		effectItem 		   = effectItem.ApplyEffect(inventory, effectItem.timeToLive);

		var    weaponTrigger  = effectItem.GetComponent<WeaponPowerup>();

		if (weaponTrigger != null) { combatUnit.SetDamageMultiplier(weaponTrigger.multiplier, effectItem.timeToLive, weaponTrigger.berserk, effectItem); }

		list.Clear();
		list = null;

	}
}
