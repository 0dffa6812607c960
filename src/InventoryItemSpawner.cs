/*
 * On its first Update, adds a fresh subItem copy to the inventory owning the host item unless that
 * inventory is at its limit, then destroys its own GameObject.
 */
using UnityEngine;
using System;
using UnityScript.Lang;

[System.Serializable]
public class InventoryItemSpawner : MonoBehaviour{
	private Item item;

	public virtual void Awake () {
		item = transform.GetComponent<Item>();
	}

	public virtual void Update () {
		Inventory i = item.ownerInventory;
		if (!i) Destroy(this.gameObject);
		else if (i.HaveLimitForItem(item.subItem)) Destroy(this.gameObject);
		else {
			Item n = Item.Spawn(item.subItem.name);
			if (!i.AddItem(n)) n.Recycle();
			Destroy(this.gameObject);
		}
	}

	public virtual void Main(){
	}
}
