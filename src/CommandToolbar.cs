/*
 * Holds the player's toolbar slots as parallel arrays of items, names and ids. It saves and loads
 * them through GhettoPrefs under the key toolbar. plus the slot index. Awake replaces any earlier
 * instance as the static current and sizes the arrays. LateUpdate clears non-command items that
 * lost their owner or belong to someone other than the player. Load resolves each slot by saved id
 * first, then by saved name.
 */
using UnityEngine;
using Boo.Lang.Runtime;
using System.Collections.Generic;
using System;

[System.Serializable]
public class CommandToolbar : MonoBehaviour
{
	public Item[] items;
	[NonSerialized]
	public static int slotCount = 36;
	public string[] names;
	public string[] ids;

	public List<string> slotIds;

	[NonSerialized]
	public static CommandToolbar current;

	public CommandToolbar()
	{
		slotIds = new List<string>();
	}

	public virtual void Awake()
	{
		// Only one toolbar stays alive, because the previous one's whole GameObject is destroyed.
		if (current)
			Destroy(current.gameObject);

		items = new Item[slotCount];
		names = new string[slotCount];
		ids = new string[slotCount];

		current = this;

		slotIds.Clear();
		// Builds the keys toolbar.0 through toolbar.35.
		for (int i = 0; i < slotCount; i++)
			slotIds.Add(RuntimeServices.op_Addition("toolbar." , i));
	}

	public virtual void LateUpdate()
	{
		//watch for any weirdness
		for (int i = 0; i < items.Length; i++)
		{
			Item item = items[i];
			if (!item)
			{
				continue;
			}
			//commands are skipped
			if (item.type != ItemType.Command)
				//no owner, or owner changed? no more.
				//owner works differently with commands, because they're usually owned by the journal which
				//is usually hidden by inventory, so just check for banishment
				if (!item.owner || ((Zigfrak.player) && (item.owner != Zigfrak.player)))
					RemoveAtIndex(i);
		}
	}

	/// <summary>
	/// A null item clears the slot, and pos must lie within the arrays.
	/// </summary>
	public virtual void AddAtIndex(Item item, int pos)
	{
		if (item)
		{
			items[pos] = item;
			names[pos] = item.name;
			ids[pos] = item.id;
		}
		else
			RemoveAtIndex(pos);
	}

	public virtual void RemoveAtIndex(int pos)
	{
		items[pos] = null;
		names[pos] = null;
		ids[pos] = null;
	}

	public virtual void Save()
	{
		// Saving is skipped while the inventory is being reprovisioned.
		if (Inventory.reprovisioning)
			return;

		string prefix = Prefix();

		for (int i = 0; i < items.Length; i++)
		{
			// Slot 3 stores its id under toolbar.3 and its name under toolbar.3.name, and empty
			// slots delete both keys.
			string key = RuntimeServices.op_Addition(prefix , i);
			string keyName = RuntimeServices.op_Addition(key , ".name");

			Item item = items[i];
			if (item)
			{
				GhettoPrefs.SetString(key, item.id);
				GhettoPrefs.SetString(keyName, item.name);
			}
			else
			{
				GhettoPrefs.DeleteKey(key);
				GhettoPrefs.DeleteKey(keyName);
			}
		}
	}

	public virtual void Load()
	{
		Inventory inventory = Zigfrak.playerInventory;
		string prefix = Prefix();

		for (int i = 0; i < items.Length; i++)
		{
			string key = RuntimeServices.op_Addition(prefix , i);
			string keyName = RuntimeServices.op_Addition(key , ".name");

			Item item = null;

			if (GhettoPrefs.HasKey(key))
			{
				string itemId = GhettoPrefs.GetString(key);
				item = inventory.GetItemById(itemId);
			}

			// Falls back to the saved name when no id was stored or no item matches it.
			if (!item)
				if (GhettoPrefs.HasKey(keyName))
				{
					string itemName = GhettoPrefs.GetString(keyName);
					item = inventory.GetItem(itemName);
				}

			AddAtIndex(item, i);
		}
	}

	public static string Prefix()
	{
		return "toolbar.";
	}

	private static void ClearSavedSlots()
	{
		// Only the id keys are deleted; the .name keys are left in place.
		for (int i = 0; i < 36; i++)
		{
			string key = RuntimeServices.op_Addition("toolbar." , i);
			if (GhettoPrefs.HasKey(key))
				GhettoPrefs.DeleteKey(key);
		}

		return;
	}

	public static void ResetSavedSlots()
	{
		ClearSavedSlots();
		// Defaults are written under the id keys, so Load first passes these strings to
		// GetItemById.
		GhettoPrefs.SetString("toolbar.0", "Loadout 1");
		GhettoPrefs.SetString("toolbar.1", "Loadout 2");
		GhettoPrefs.SetString("toolbar.10", "Show Inventory");
		GhettoPrefs.SetString("toolbar.11", "Mission List");
		GhettoPrefs.SetString("toolbar.12", "Action Skills");
		GhettoPrefs.SetString("toolbar.13", "Duct Tape");
		GhettoPrefs.SetString("toolbar.14", "Cloak");
		GhettoPrefs.SetString("toolbar.20", "Jump");
		GhettoPrefs.SetString("toolbar.21", "Map");
		GhettoPrefs.SetString("toolbar.22", "Zoom Out");
		GhettoPrefs.SetString("toolbar.23", "Zoom In");
	}

	public virtual void Main()
	{
	}
}
