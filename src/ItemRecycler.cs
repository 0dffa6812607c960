/*
 * Pools inactive items by their original name so they can be reused. AddItem parents an item under
 * this object, disables it and keeps it only while that name's list has fewer than maxListSize
 * entries; any extra item is destroyed. Activate takes the first pooled item for a name and turns
 * it back on. Each Activate call also moves that name to the front of a most-recent list, and
 * names pushed past maxItemTypes have their whole pool destroyed. Awake must run first, since it
 * creates both collections.
 */
using UnityEngine;
using System.Collections.Generic;
using Boo.Lang.Runtime;

[System.Serializable]
public class ItemRecycler : MonoBehaviour {
	
	[System.NonSerialized]
	public static ItemRecycler	current;
	
	public Dictionary<string, List<Item>>	items;
	public int maxListSize = 20;
	
	List<string>	mostRecentNames;
	public int		maxItemTypes = 100;
	
	public void Awake() {	
		items				= new Dictionary<string, List<Item>>();
		mostRecentNames		= new List<string>();
		current				= this;
	}
	
	public Item Activate(string itemName) {
		Item item		= null;
		SetMostRecent(itemName);
		
		if(items.ContainsKey(itemName)) {
			if(items[itemName].Count != 0) {
				item = items[itemName][0];
				items[itemName].RemoveAt(0);
			}
			// A pooled item whose object was already destroyed is dropped from the list, and null
			// is returned.
			if( item == null || item.gameObject == null )
				return null;
			// Turn on the item
			item.gameObject.SetActive(true);
			
			// The name is removed once its pool empties, so a present key always has at least one
			// entry.
			if(items[itemName].Count == 0) {
				items[itemName] = null;
				items.Remove(itemName);
			}
		}
		return item;
	}
	
	private void SetMostRecent(string itemName) {
		int existingMRUIndex = mostRecentNames.IndexOf(itemName);
		if(existingMRUIndex != -1) mostRecentNames.RemoveAt(existingMRUIndex);
		mostRecentNames.Insert(0, itemName);
		// For example, with maxItemTypes 100 and 101 tracked names, the single name at index 100
		// is trimmed.
		if(mostRecentNames.Count > maxItemTypes) {
			int deleteCount = mostRecentNames.Count - maxItemTypes;
			foreach(string name in mostRecentNames.GetRange(maxItemTypes, deleteCount)) {
				if(!items.ContainsKey(name)) continue;
				foreach(Item item in items[name]) {
					if(!item) continue;
					Debug.LogWarning("Wasting item during MRU cleanup: " + item);
					Destroy(item.gameObject);
				}
				items[name].Clear();
				items.Remove(name);
			}
			mostRecentNames.RemoveRange(maxItemTypes, deleteCount);
		}
	}
		
	public List<Item> AddItem(Item item)
	{
		if(!items.ContainsKey(item.originalName))
			items[item.originalName] = new List<Item>();

		List<Item> itemsList = items[item.originalName];
		item.transform.parent = this.transform;
		item.gameObject.SetActive(false);

		// Re-adding an item that is already pooled leaves the list unchanged.
		if(!itemsList.Contains(item)) {
			if( itemsList.Count < maxListSize)
				itemsList.Add(item);
			else 
			{
				Debug.LogWarning("Wasting item during add: " + item);
				Destroy(item.gameObject);
			}
		}
		return itemsList;
	}
}
