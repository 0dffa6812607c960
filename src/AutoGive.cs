/*
 * Gives this item from its owner's inventory to the inventory of the dock the owner is docked at.
 * This is triggered when the owner docks or when the item is added to an inventory. OnEvent
 * filters both events to this item or its owner and starts Give. Give shows an optional message,
 * waits delay seconds, and stores GiveItem's result.
 */
using UnityEngine;
using Boo.Lang.Runtime;
using UnityScript.Lang;
using System.Collections;

[System.Serializable]
public class AutoGive : MonoBehaviour
{
	private Item item;
	/// <summary>
	/// Blocks repeat attempts, and is cleared on enable. Set before the delay so events arriving
	/// during the wait do not start a second give, and afterwards it holds GiveItem's result, so a
	/// false result allows a retry.
	/// </summary>
	private bool tried;

	public float delay;
	public string message = string.Empty;

	public virtual void OnEnable()
	{
		tried = false;
	}

	public virtual void Awake()
	{
		Zigfrak.Sub(ZigEvent.AddedItemToInventory, this.gameObject);
		Zigfrak.Sub(ZigEvent.Docked, this.gameObject);

		item = GetComponent<Item>();
	}

	public virtual void OnEvent(RegistrarEvent rEvent)
	{
		if (!item || (rEvent.eventName != ZigEvent.Docked && rEvent.eventName != ZigEvent.AddedItemToInventory) || !item.owner)
			return;

		if (rEvent.eventName == ZigEvent.Docked)
			if (rEvent.obj1 != item.owner.gameObject)
				return;

		if (rEvent.eventName == ZigEvent.AddedItemToInventory)
			if (rEvent.obj1 != item.gameObject)
				return;

		if (tried)
			return;

		StartCoroutine(Give());
	}

	public virtual IEnumerator Give()
	{
		CombatUnit owner = (CombatUnit)item.owner.GetComponent(typeof(CombatUnit));
		if (!owner)
			yield break;

		Dock dock = owner.dock;
		// Nothing happens unless the owner has a dock with a target dock to receive the item.
		if (!dock || !dock.targetDock)
			yield break;

		if (message != string.Empty)
			SubtitleConsole.Write(message);

		tried = true;

		yield return new WaitForSeconds(delay);
		tried = Inventory.GiveItem(item, owner.inventory, dock.targetDock.inventory);
		yield break;
	}

	public virtual void Main()
	{
	}

}
