using System;
using UnityEngine;

/// <summary>
/// The salvage tables that discombobulating an item pays out from: the item's own loot tables,
/// else those on the child named after its type (e.g. "Weapon"), else those on this object.
/// </summary>
[Serializable]
public class Discomb : MonoBehaviour
{
	[NonSerialized]
	public static Discomb current;

	public virtual void Awake()
	{
		current = this;
	}

	public virtual LootTableSet[] LootTablesForItem(Item item)
	{
		LootTableSet[] tables = item.GetComponents<LootTableSet>();
		if (tables.Length > 0)
			return tables;
		string typeName = item.type.ToString();
		foreach (Transform child in transform)
			if (child.name == typeName)
				return child.GetComponents<LootTableSet>();
		return GetComponents<LootTableSet>();
	}
}
