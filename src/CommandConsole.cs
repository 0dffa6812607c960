using System;
using UnityEngine;

/// <summary>
/// Holds the command items (Cancel, Interact, Cruise, Show Inventory...): each one's key is bound
/// by name in InputManager, and a press uses the item, which sends it OnKeypress.
/// </summary>
[Serializable]
public class CommandConsole : MonoBehaviour
{
	[NonSerialized]
	public static CommandConsole current;
	public Item[] slots = new Item[0];

	public virtual void Awake()
	{
		current = this;
	}

	/// <summary>
	/// Replaces each command prefab with a live copy under this object, so its components wake.
	/// </summary>
	public virtual void InstantiateItems()
	{
		for (int i = 0; i < slots.Length; i++) {
			Item prefab = slots[i];
			if (!prefab || prefab.IsInstantiated()) continue;
			Item item = Instantiate(prefab);
			item.name = prefab.name;
			item.transform.parent = transform;
			slots[i] = item;
		}
	}

	/// <summary>
	/// Binds each command's name to its keys, replacing any earlier bindings.
	/// </summary>
	public virtual void PopulateCommandKeys()
	{
		InputManager.commandKeys.Clear();
		InputManager.altCommandKeys.Clear();
		InputManager.commandPadKeys.Clear();
		foreach (Item item in slots) {
			if (!item) continue;
			InputManager.commandKeys[item.name] = item.key;
			if (item.altKey != KeyCode.None) InputManager.altCommandKeys[item.name] = item.altKey;
			if (item.usePadKey) InputManager.commandPadKeys[item.name] = item.padKey;
		}
	}

	/// <summary>
	/// Uses a command on its key press (or each frame while held, for hold-key commands).
	/// </summary>
	public virtual void Update()
	{
		if (!Zigfrak.playerInventory) return;
		foreach (Item item in slots) {
			if (!item || !item.IsInstantiated()) continue;
			if (item.holdKey ? InputManager.GetCommandKey(item.name) : InputManager.GetCommandKeyDown(item.name))
				item.ConsumeFromInventory(Zigfrak.playerInventory);
		}
	}
}
