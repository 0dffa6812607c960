/*
 * Builds a filtered list of candidate items and draws random picks from it. Items() starts from
 * one of three sources: all three grab bag loot tables together, one chosen table, or this
 * component's own array. It then drops null or deprecated items and any item that fails a limit
 * whose value is not None. With useLootLevel it also drops items above the level cap and items
 * that IsUnderleveled reports. Items(count) draws with replacement, so duplicates can occur.
 */
using UnityEngine;
using System.Collections.Generic;
using Boo.Lang.Runtime;

[System.Serializable]
public class ItemSet : MonoBehaviour {
	public GrabBagSet		useGrabBagSet;
	public ItemType			limitToItemType		= ItemType.None;
	public DamageType		limitToDamageType	= DamageType.None;
	public AmmoType			limitToAmmoType		= AmmoType.None;
	public TechType			limitToTechType		= TechType.None;
	public bool				useAllGrabBags;
	public Item[]			items;
	public bool				useLootLevel;
	
	/// <summary>
	/// A count of zero or less gives an empty array, and an empty pool is returned unchanged.
	/// </summary>
	public Item[] Items(int count) {
		Item[] all			= Items();
		if(all.Length == 0) return all;
		List<Item> result	= new List<Item>();
		for(int i=0; i<count;++i) result.Add(all[Random.Range(0,all.Length)]);
		return result.ToArray();
	}
	
	// Asks for the item list
	public Item[] Items() {
		Item[] items		= null;
		if(useAllGrabBags) {
			List<Item> allItems = new List<Item>();
			foreach(Item item in Item.standardGrabBagLoot.items) allItems.Add(item);
			foreach(Item item in Item.superiorGrabBagLoot.items) allItems.Add(item);
			foreach(Item item in Item.epicGrabBagLoot.items) allItems.Add(item);
			items = allItems.ToArray();
		} else {
			switch (useGrabBagSet) {
				case GrabBagSet.Standard:
					items = Item.standardGrabBagLoot.items;
					break;
				case GrabBagSet.Superior:
					items = Item.superiorGrabBagLoot.items;
					break;
				case GrabBagSet.Epic:
					items = Item.epicGrabBagLoot.items;
					break;
				// Any GrabBagSet value other than the three tables uses the inspector array.
				default:
					items = this.items;
					break;
			}
		}
		
		// The cap is Loot.MaxLevel() only when useLootLevel and Zigfrak.playerKC are both set;
		// otherwise it is 40. It only takes effect when useLootLevel is on.
		int levelLimit;
		if(useLootLevel && Zigfrak.playerKC) {
			levelLimit = Loot.MaxLevel();
		} else {
			levelLimit = 40;
		}
		List<Item> filteredItems = new List<Item>();
		foreach(Item item in items) {
			if(item == null || item.isDeprecated) {
				continue;
			}
			if(limitToItemType != ItemType.None && limitToItemType != item.type) {
				continue;
			}
			if(limitToDamageType != DamageType.None && limitToDamageType != item.GetDamageType()) {
				continue;
			}
			if(limitToAmmoType != AmmoType.None && limitToAmmoType != item.ammoType) {
				continue;
			}
			if(limitToTechType != TechType.None && limitToTechType != item.techType) {
				continue;
			}
			if(useLootLevel) {
				if(item.requireLevel > levelLimit) {
					continue;
				}
				if(item.IsUnderleveled()) {
					continue;
				}
			}
			
			filteredItems.Add(item);
		}
		items = filteredItems.ToArray();

		return items;
	}
}
