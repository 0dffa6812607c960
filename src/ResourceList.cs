using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The content tables, built on first use from the resources: every item in "items", unit
/// profile in "UnitProfile" and mutator in "mutators" maps its name to its path. A resource's
/// root is named like its file, and each file sits directly in its folder, so the path is the
/// folder and the name. Upgrades are the items in "upgrades".
/// </summary>
[Serializable]
public class ResourceList
{
	public static Dictionary<string, string> itemPaths = new Dictionary<string, string>();
	public static Dictionary<string, string> profilePaths = Paths("UnitProfile", typeof(UnitProfile));
	public static Dictionary<string, string> mutatorPaths = Paths("mutators", typeof(ItemMutator));
	/// <summary>Unit name to the path of the item it drops by count (Item.useMinmax).</summary>
	public static Dictionary<string, string> minmaxDrops = new Dictionary<string, string>();
	/// <summary>Grab bag loot paths by shown quality: up to Standard, Superior, and above.</summary>
	public static string[] standardLoot;
	public static string[] superiorLoot;
	public static string[] epicLoot;
	public static string[] upgrades;

	static ResourceList()
	{
		List<string> standard = new List<string>(), superior = new List<string>(), epic = new List<string>(), upgradeList = new List<string>();
		foreach (string folder in new string[] { "items", "upgrades" })
			foreach (UnityEngine.Object o in Resources.LoadAll(folder, typeof(Item)))
			{
				Item item = o as Item;
				if (!item) continue;
				string path = folder + "/" + item.name;
				itemPaths[item.name] = path;
				if (folder == "upgrades") upgradeList.Add(path);
				if (item.useMinmax)
				{
					if (item.droppedBy != null)
						foreach (UnitProfile unit in item.droppedBy)
							if (unit) minmaxDrops[unit.name] = path;
					if (item.droppedByNames != null)
						foreach (string unitName in item.droppedByNames)
							minmaxDrops[unitName] = path;
				}
				if (!item.isGrabBagLoot) continue;
				if (item.quality >= ItemQuality.Epic) epic.Add(path);
				else if (item.quality == ItemQuality.Superior) superior.Add(path);
				else standard.Add(path);
			}
		standardLoot = standard.ToArray();
		superiorLoot = superior.ToArray();
		epicLoot = epic.ToArray();
		upgrades = upgradeList.ToArray();
	}

	/// <summary>
	/// Name to path for every resource of type in folder.
	/// </summary>
	private static Dictionary<string, string> Paths(string folder, Type type)
	{
		Dictionary<string, string> paths = new Dictionary<string, string>();
		foreach (UnityEngine.Object o in Resources.LoadAll(folder, type))
			if (o) paths[o.name] = folder + "/" + o.name;
		return paths;
	}
}
