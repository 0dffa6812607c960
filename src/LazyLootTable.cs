using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public  class LazyLootTable : MonoBehaviour { //just an easier min-max version of LootTable
	
	//collect items from these sets
	public ItemSet[] itemSets;
	
	//false to show pickup pods when enemy dies. 
	public bool magicallyLoot = false;
	
	//max number of items to drop, from 0 ... max
	public int maxDrops = 2;
	
	//percentage to receive one drop
	public float chance = 1.0f;
	
	//don't add duplicates
	public bool skipDuplicates = true;
	
	//always reward maxDrops, no math
	public bool exactLootCount = false;
	
	//use quality percentages to filter receiving the item
	public bool respectRarity = false;
	
	public void HandleLoot (Vector3 origin) {
		if (!Zigfrak.playerInventory) return;
		// No drops while the pickup cap is reached.
		if (TargetAcquire.pickups.Count >= TakeDamage.maxPickups) return;
		
		int drops;
		// The int Random.Range excludes its max, hence maxDrops+1: a maxDrops of 2 gives 0, 1 or 2
		// rolls.
		if (exactLootCount) drops = maxDrops; 
		else 				drops = Random.Range(0, maxDrops+1);
		if (drops == 0) return;
		
		Dictionary<Item, bool> skipDictionary = new Dictionary<Item, bool>();
		int maxLevel = Loot.MaxLevel();
		for (int i = 0; i < drops; i++) { 
			
			float chance = Random.value;
			// Each roll passes with probability chance, so 1.0 lets every roll through.
			if (chance > this.chance) {
				continue;
			}
			
			int rndSetIndex = Random.Range(0, itemSets.Length);
			Item[] l 		= itemSets[rndSetIndex].Items();
			
			if (l.Length == 0) {
				continue;
			}
			
			int rngIndex 	= Random.Range(0, l.Length);
			Item item 		= l[rngIndex];
			
			if (item == null) {
				continue;
			}
			
			// A duplicate is recorded before filtering, so an item rejected by Filter also blocks
			// later picks of it.
			if (skipDuplicates) {
				if (skipDictionary.ContainsKey(item)) { 
					continue;
				}
				skipDictionary[item] = true;
			}
			
			// Type filtering is off here, and only rarity is optional.
			item = Loot.Filter(item, maxLevel, false, respectRarity);
			if (item == null) {
				continue;
			}

			if (this.magicallyLoot) {
				if (!Zigfrak.playerInventory.AddItem(item))
					item.Recycle();
			}
			else { 
				Transform t = Loot.Drop(item, origin);
				if (!t)
					Debug.LogError(
						item.name + " could not spawn its pickup container"
					);
			}
		}
		
		skipDictionary.Clear();
		skipDictionary = null;
	}
}
