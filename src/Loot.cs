/*
 * Static helpers that decide whether and in what form an item drops, then spawn it as pickups.
 * Filter rejects items that are not droppable, over the level cap or underleveled, optionally
 * rolls type and quality chances through ShouldDrop, swaps ammo for a replacement, then reuses an
 * instantiated item or spawns and mutates a fresh copy and randomizes large stacks. Drop spawns
 * pickups around a point, optionally pushing them outward.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public  class Loot : MonoBehaviour {
	
	public static void Drop (List<Item> list, Vector3 pos) { Drop(list, pos, false); }
	public static void Drop (List<Item> list, Vector3 pos, bool withForce) {
		foreach (Item item in list) {
			Transform t = Drop(item, pos);
			if (withForce) { 
				Rigidbody body = t.GetComponent<Rigidbody>();
				if (body != null) { 
					Vector3 vec = t.position - pos;
					body.AddForce(vec.normalized * 12500.0f);
				}
			}
		}
	}
	
	public static Transform Drop (Item item, Vector3 pos) { 
		// Each pickup lands at a random point within 1250 units of pos.
		return Pickup.Spawn(item, pos + (UnityEngine.Random.insideUnitSphere * 1250f));
	}
	
	public static List<Item> Filter (List<Item> list, bool filterType, bool filterQuality) {
		int maxLevel = MaxLevel();
		List<Item> newList = new List<Item>();
		foreach (Item listItem in list) { 
			Item item = Filter(listItem, maxLevel, filterType, filterQuality);
			if (item == null) continue;
			newList.Add(item);
		}
		return newList;
	}
	
	public static Item Filter (Item item, bool filterType, bool filterQuality) { return Filter(item,MaxLevel(),filterType,filterQuality); }
	public static Item Filter (Item item, int maxLevel, bool filterType, bool filterQuality) {
		if (item == null)					return null;
		if (!item.IsDroppable())			return null;
		// A maxLevel of 0 disables the level cap.
		if ( (maxLevel!=0) && 
			 (item.requireLevel>maxLevel) )	return null;
		if (item.IsUnderleveled())			return null;
		if (!ShouldDrop(item, filterType, filterQuality))	return null;

		if (item.type == ItemType.Ammo) item = TakeDamage.ReplacementAmmoDrop(item);
		if (item.IsInstantiated()) item.ClearLastUsedTime();
		else {
			item = Item.Spawn(item.name); item.Mutate();
		}
		// Stacks over 4 are cut to a quarter, raised by a random part of that quarter, then
		// clamped to 1..stackSize: 20 becomes 5, then 5 to 9.
		if (item.stackIndex > 4){
			item.stackIndex = (int)(item.stackIndex*.25f);
			item.stackIndex = (int)(item.stackIndex+(Random.value*item.stackIndex));
			item.stackIndex = Mathf.Clamp(item.stackIndex,1,item.stackSize);
		}
		return item;
	}
	
	public static bool ShouldDrop (Item item, bool filterType, bool filterQuality) {
		if (filterType && Random.value > DropChanceForItemType(item.type))		return false;
		if (filterQuality && Random.value > DropChanceForItemQuality(item.quality)) return false;
		return true;
	}

	/// <summary>
	/// Rolled against Random.value in ShouldDrop; types not listed keep the 5% default.
	/// </summary>
	public static float DropChanceForItemType (ItemType type) {
		float rate = .05f;
		switch (type) {
			case ItemType.Currency: rate = .0125f; break;
			case ItemType.Ammo: 	rate = .0125f; break;
			case ItemType.Weapon: 	rate = .2f; break;
			case ItemType.Engine: 	rate = .0005f; break;
			case ItemType.Payload: 	rate = .05f; break;
			case ItemType.Cargo: 	rate = .025f; break;
			case ItemType.Modifier: rate = .005f; break;
			case ItemType.Component:rate = .0005f; break;
			case ItemType.Shield: 	rate = .05f; break;
		}
		return rate;
	}
	
	public static float DropChanceForItemQuality (ItemQuality quality) {
		float rate = 1.0f;
		switch (quality) {
			case ItemQuality.Standard: 	rate = .375f; break;
			case ItemQuality.Superior:	rate = .125f; break;
			case ItemQuality.Epic:  	rate = .0625f; break;
			case ItemQuality.Legendary: rate = .025f; break;
			case ItemQuality.Opulent: 	rate = .0075f; break;
			case ItemQuality.Nightmare: rate = .00333f; break;
		}
		return rate;
	}
	
	public static int MaxLevel () {
		// Player level plus 2, or 40 when Zigfrak.playerKC is not set.
		return (Zigfrak.playerKC ? Zigfrak.playerKC.GetMetric(Metric.Level)+2 : 40);
	}
}
