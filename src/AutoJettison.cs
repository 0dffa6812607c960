/*
 * Jettisons this item from its owner's inventory as soon as it is added there, optionally giving
 * it the owner's faction.
 */
using UnityEngine;
using Boo.Lang.Runtime;
using UnityScript.Lang;

[System.Serializable]
public class AutoJettison : MonoBehaviour
{
	private Item item;

	public bool inheritFaction;

	public virtual void Awake()
	{
		Zigfrak.Sub(ZigEvent.AddedItemToInventory, this.gameObject);

		item = GetComponent<Item>();
	}

	public virtual void OnEvent(RegistrarEvent rEvent)
	{
		if (!item || !item.owner)
			return;

		if (rEvent.eventName != ZigEvent.AddedItemToInventory)
			return;

		GameObject go = rEvent.obj1;
		if (!go)
			return;

		// The event's object must be this item itself, not some other added item.
		if (go.transform != this.transform)
			return;

		Inventory inventory = item.owner.GetComponent<Inventory>();

		if (inheritFaction)
			inventory.JettisonAndInheritFaction(item);
		else
			inventory.JettisonItem(item);

		return;
	}

	public virtual void Main()
	{
	}

}
