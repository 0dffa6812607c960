/*
 * Grants items from an item set into an inventory. AddItemsToInventory either spawns every item in
 * the set or makes rewardCount rolls against rewardChance, each calling AddItemToInventory to pick
 * one random item. If nothing was granted, a copy of negativeItem is given instead; items the
 * inventory refuses are recycled.
 */
using UnityEngine;

[System.Serializable]
public  class LootTableSet : MonoBehaviour {
	public ItemSet itemSet;
	public int rewardCount = 1;
	public float rewardChance	= 1.0f;
	public bool rewardAll;
	
	public Item negativeItem;
	
	public void AddItemsToInventory (Inventory inventory) {
		
		bool hasItem = false;
		
		Item newItem;
		if (rewardAll) {
			for (int i = 0, n=itemSet.Items().Length; i < n; i++) { 						
				newItem = Item.Spawn(itemSet.Items()[i].name);
				if (!inventory.AddItem(newItem)) {
					Debug.LogWarning("Failed to add " + newItem.name + " to " + inventory.name);
					newItem.Recycle();
				}
				hasItem = true;
			}
		}
		else {
			for (int i = 0; i < rewardCount; i++) {
				if (rewardChance < 1.0f && Random.value > rewardChance) 
					continue; 
					
				AddItemToInventory(inventory);
				hasItem = true;
			}
		}
		
		// A roll counts as granted even if AddItemToInventory skipped or recycled its item, so
		// negativeItem comes only when every roll failed or rewardAll found an empty set.
		if (!hasItem && negativeItem) { 
			newItem = Item.Spawn(negativeItem.name);
			if (!inventory.AddItem(newItem))
				newItem.Recycle();
		}
	}

	public void AddItemToInventory (Inventory inventory) {
		if (!itemSet) return;
		
		Item[] resolved = itemSet.Items();
		if (resolved.Length == 0) return;
		
		Item item = resolved[Random.Range(0,resolved.Length)];
		if (Zigfrak.playerKC) {
		 	int lvNow = Zigfrak.playerKC.GetMetric(Metric.Level) + 2;
			if (item.requireLevel > lvNow)
				return;
		}
		
		Item newItem = null;
		
		try {
			newItem = Item.Spawn(item.name);
			newItem.name = item.name;
			newItem.Mutate();
		}
		catch (System.Exception e0){
			Debug.LogError("Unable to spawn item '" + item.name + "': " + e0);
		}

		if (newItem == null) return;

		if (!newItem.isLootable || newItem.hidden)
			newItem.Recycle();
		else if ( !inventory.AddItem(newItem) )
			newItem.Recycle();
	}

}
