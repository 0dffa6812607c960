/*
 * Holds settings for altering a unit: names, inventory, loot, flags and a skill type. The only
 * code here is the constructor, which sets the name fields to empty strings rather than null.
 */
using System;
using UnityEngine;

[Serializable]
public class UnitMutator : MonoBehaviour
{
	public TargetPref targetPref;

	public string replaceName;

	public string prefix;

	public string suffix;

	public Item[] inventoryItems;

	public ItemSet[] inventoryItemSets;

	public bool makeNonTargetable;

	public bool makeDummy;

	public bool makeImposter;

	public bool makeCrippled;

	public bool makeUnkillable;

	public bool makeBoss;

	public bool makeMerciless;

	public Transform wreckPrefab;

	public bool hasShieldPort;

	public bool missionLootOnly;

	public bool clearLazyLoot;

	public LazyLootTable[] lazyLootTables;

	public SkillType skillType;

	public UnitMutator()
	{
		this.replaceName = string.Empty;
		this.prefix = string.Empty;
		this.suffix = string.Empty;
	}

	public virtual void Main()
	{
	}
}
