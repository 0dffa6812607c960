/*
 * Loads every Item asset under the Resources folder "items" and every UnitProfile asset under
 * "UnitProfile", and writes them as JSON files inside a "json" folder in the user's
 * application-data directory. ItemExport filters the items, then grows the list in three passes of
 * cloned variants: mutator sets, quality mutator sets, and modifiers applied to compatible items.
 * It also fills lookup tables linking variants, creators and missions, and finally writes one file
 * per item, one per item type and a combined Item.json. UnitExport writes one file per unit plus
 * Unit.json, Ship.json and Station.json. Each variant pass walks the list as the previous pass
 * left it, so the order of passes decides which clones get expanded again.
 */
using UnityEngine;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using Boomlagoon.JSON;
using System.Text.RegularExpressions;

[System.Serializable]
public partial class ItemExporter : MonoBehaviour
{
	/// <summary>
	/// Filled by ItemExport: the filtered assets first, then the clones from each variant pass
	/// appended in pass order.
	/// </summary>
	public List<Item> items;
	/// <summary>
	/// Rebuilt on every UnitExport call from all UnitProfile assets, with no filtering.
	/// </summary>
	public List<UnitProfile> units;

	/// <summary>
	/// Runs both exports once, items first; "Done!" is logged only if neither export throws.
	/// </summary>
	public void Awake()
	{
		ItemExport();
		UnitExport();
		Debug.Log("Done!");
	}

	/// <summary>
	/// Uses the custom format "0.00" to always give two decimals, e.g. 1.5 becomes "1.50" and 3
	/// becomes "3.00"; string.Format uses the current culture, so the decimal separator follows it.
	/// </summary>
	public string FormatNumber(object number)
	{
		return string.Format("{0:0.00}", number);
	}

	public string output = string.Empty;

	/// <summary>
	/// Builds the full item set with its variants, links each item to related items by name, and
	/// writes the per-item, per-type and combined JSON files.
	/// </summary>
	public void ItemExport()
	{
		items = new List<Item>();
		Object[] objects = Resources.LoadAll("items", typeof(Item));
		
		for (int i = 0; i < objects.Length; i++)
		{
			// Deprecated items are skipped, and Regex.Match with these literal patterns is a
			// case-sensitive substring test, so names such as "NPCGun" or "Old Unused Laser" are
			// dropped.
			if ((objects[i] as Item).isDeprecated) continue;
			
			var a = Regex.Match(objects[i].name, "NPC");
			if (a.Success) continue;
			
			var b = Regex.Match(objects[i].name, "Unused");
			if (b.Success) continue;
			
			items.Add(objects[i] as Item);
		}
		
		// Records the name of every clone kept so far; the modifier pass destroys any new clone
		// whose name is already here.
		var existing = new Dictionary<string, bool>();
		
		var variants = new List<Item>();
		// Maps an item name to the names of its variants; each clone is listed under both the
		// parent's name and the parent's originalName, so either item exports it under "variants".
		var mutants = new Dictionary<string, JSONArray>();
		foreach (var item in items)
		{
			var item_ = item as Item;
			// Unity object truthiness: a missing or destroyed mutator set means the item has no
			// first-pass variants.
			if (!item_.mutatorSet)
			{
				continue;
			}
			
			if (!mutants.ContainsKey(item_.originalName))
			{
				mutants[item_.originalName] = new JSONArray();
			}
			
			if (!mutants.ContainsKey(item_.name))
			{
				mutants[item_.name] = new JSONArray();
			}			
						
			// One clone is made per mutator, so a set of three mutators yields three variants.
			foreach (var mutationV1 in item_.mutatorSet.mutators)
			{
				var clone = Instantiate(item_) as Item;
				
				// Instantiation adds (clone) to the name
				clone.name = item_.name;
				
				// Apply everything to our clone
				clone.mutator = mutationV1;
				clone.ApplyMutator(mutationV1);
				clone.SetDamageType();
				// clone.name is read only after ApplyMutator and SetDamageType have run, so any
				// name those calls leave is the one recorded everywhere.
				existing[clone.name] = true;
				
				variants.Add(clone);
				
				// Let's construct variant references to each item
				mutants[item_.name].Add(clone.name);
				mutants[item_.originalName].Add(clone.name);
			}
		}
		
		// Clones are appended after the loop because adding to items while it is being enumerated
		// would throw InvalidOperationException; the list is then cleared for reuse by the next
		// pass.
		foreach (var item in variants) items.Add(item);
		variants.Clear();
		
		foreach (var item in items)
		{
			var item_ = item as Item;
			if (!item_.qualityMutatorSet)
			{
				continue;
			}
			
			if (!mutants.ContainsKey(item_.originalName))
			{
				mutants[item_.originalName] = new JSONArray();
			}
			
			if (!mutants.ContainsKey(item_.name))
			{
				mutants[item_.name] = new JSONArray();
			}
			
			// Same steps as the first pass with quality mutators; items now holds the first-pass
			// clones too, so any of them carrying a qualityMutatorSet is expanded again here.
			foreach (var mutationV2 in item_.qualityMutatorSet.mutators)
			{
				var clone = Instantiate(item_);
				
				// Instantiation adds (clone) to the name
				clone.name = item_.name;
				
				// Apply everything to our clone
				clone.qualityMutator = mutationV2;
				clone.ApplyMutator(mutationV2);
				clone.SetDamageType();
				existing[clone.name] = true;
				
				variants.Add(clone);
				
				// Let's construct variant references to each item
				mutants[item_.name].Add(clone.name);
				mutants[item_.originalName].Add(clone.name);
			}
		}
		
		foreach (var item in variants) items.Add(item);
		variants.Clear();
		
		var TODO = new Dictionary<string, JSONArray>();
		var waresC = new Dictionary<string, string>();
		foreach (var item in items)
		{
			var item_ = item as Item;
			if (item_.type == ItemType.Modifier)
			{
				var mod = item_.GetComponent<Modifier>();
				
				// Iterate over every damn item and see
				// if the modifier can be applied
				TODO[mod.name] = new JSONArray();
				// Every modifier is tested against every item, so the cost grows with the square
				// of the item count.
				foreach (var i in items)
				{
					var i_ = i as Item;
					
					if (!i_.CanApplyModifier())
					{
						continue;
					}
					
					// The prefab requirement is matched by name, and only when the modifier sets
					// one.
					if (mod.requirePrefab && mod.requirePrefab.name != i_.prefab.name)
					{
						continue;
					}
					
					if (mod.requireAmmo &&mod.requireAmmo.name != i_.name)
					{
						continue;
					}
					
					// This compares unconditionally, so a modifier whose requireAmmoType is None
					// only matches items whose ammoType is also None.
					if (mod.requireAmmoType != i_.ammoType)
					{
						continue;
					}
					var clone = Instantiate(i_);
					clone.name = i_.name;
					
					clone.mutator = mod.mutator;
					clone.ApplyMutator(mod.mutator);
					
					// To store the reference, we need to get a key value array going
					// So we can reference and append the data. So let's do that.
					waresC[clone.name] = mod.name;
					TODO[mod.name].Add(clone.name);
					
					// Otherwise all items generated from the master list are overwritten
					if (existing.ContainsKey(clone.name)) Destroy(clone.gameObject);
					else
					{
						// Only kept clones are registered as variants of the item they were made
						// from, under both its name and its originalName.
						if (!mutants.ContainsKey(i_.originalName))
						{
							mutants[i_.originalName] = new JSONArray();
						}
						
						if (!mutants.ContainsKey(i_.name))
						{
							mutants[i_.name] = new JSONArray();
						}
						
						mutants[i_.originalName].Add(clone.name);
						mutants[i_.name].Add(clone.name);
						clone.SetDamageType();
						existing[clone.name] = true;
						variants.Add(clone);		
					}
				}
			}
		}
		
		foreach (var item in variants) items.Add(item);
		variants.Clear();
		
		// A Template's subItem name maps to the template in waresC, replacing any modifier entry
		// for the same name; subItem is read without a check, so every Template must have one set.
		foreach (var item in items)
		{
			var item_ = item as Item;
			if (item_.type != ItemType.Template)
			{
				continue;
			}
			waresC[item_.subItem.name] = item_.name;
		}
		
		// Create a list of pending missions
		var submissions = new Dictionary<string, JSONArray>();

		// For each Mission item with involvesMission set, lists its name under the referenced
		// mission's name; that list is exported as "submissions" on the referenced item.
		foreach (var item in items)
		{
			var item_ = item as Item;
			if (item_.type != ItemType.Mission)
			{
				continue;
			}
			if (!item_.involvesMission)
			{
				continue;
			}
			if (!submissions.ContainsKey(item_.involvesMission.name))
			{
				submissions[item_.involvesMission.name] = new JSONArray();
			}
			submissions[item_.involvesMission.name].Add(item_.name);
		}

		// Properly generate json types
		var texts = System.Enum.GetNames(typeof(ItemType));
		var jsons = new Hashtable();
		for (int i = 0; i < texts.Length; i++)
		{
			var html = new JSONArray();
			jsons[texts[i]] = html;
		}
		
		Debug.Log ("Item Count: " + items.Count);
		// Summary array written to Item.json; each entry carries only image, name, type, quality
		// and, when priced, the cost fields.
		var output = new JSONArray();
		foreach (var item in items)
		{
			var item_ = item as Item;
			var obj = new JSONObject();
			// Texture ToString ends in " (UnityEngine.Texture2D)", which is replaced by ".png",
			// e.g. "Laser (UnityEngine.Texture2D)" becomes "Laser.png"; Missions use a fixed
			// pending image instead.
			obj.Add("image", item_.type != ItemType.Mission ? Escape(item_.image.ToString().Replace(" (UnityEngine.Texture2D)", ".png")) : "mission-pending.png");
			obj.Add("name", Escape(item_.name));
			obj.Add("type", item_.type.ToString());

			// Quality is written as the enum's integer value, not its name.
			var qnum = (int)item_.quality;
			obj.Add("quality", qnum.ToString());
			if (item_.baseCost != 0)
			{
				obj.Add("currencyType", item_.currencyType.ToString());
				obj.Add("buyCost", item_.BuyCost().ToString());
				obj.Add("sellPrice", item_.SellPrice().ToString());
			}
			output.Add(obj);
			
			// objx is built from obj and collects the detail fields that go only into the per-type
			// and per-item files.
			var objx = new JSONObject(obj);
			if (item_.description != null && item_.description != string.Empty)
			{
				objx.Add("description", Escape(item_.description));
			}
			if (item_.techType != TechType.None)
			{
				objx.Add("techType", item_.techType.ToString());
			}
			if (item_.ammoType != AmmoType.None)
			{
				objx.Add("ammoType", item_.ammoType.ToString());
			}
			if (item_.fuelType != FuelType.None)
			{
				objx.Add("fuelType", item_.fuelType.ToString());
			}
			if (item_.resourceType != ResourceType.None)
			{
				objx.Add("resourceType", item_.resourceType.ToString());
			}
			// Each stat is written only when nonzero; cooldown, efficiency and crit chance keep
			// two decimals, while damage, precision, range and force are floored, e.g. a damage of
			// 12.7 becomes "12".
			if (item_.Cooldown() != 0)
			{
				objx.Add("cooldown", FormatNumber(item_.Cooldown()).ToString());
			}
			if (item_.Damage() != 0)
			{
				objx.Add("damage", Mathf.Floor((float)item_.Damage()).ToString());
			}
			if (item_.Precision() != 0)
			{
				objx.Add("precision", Mathf.Floor(item_.Precision()).ToString());
			}
			if (item_.Range() != 0)
			{
				objx.Add("range", Mathf.Floor(item_.Range()).ToString());
			}
			if (item_.Force() != 0)
			{
				objx.Add("force", Mathf.Floor((float)item_.Force()).ToString());
			}
			if (item_.Efficiency() != 0)
			{
				objx.Add("efficiency", FormatNumber(item_.Efficiency()).ToString());
			}
			if (item_.CritChance() != 0)
			{
				objx.Add("critChance", FormatNumber(item_.CritChance()).ToString());
			}
			// Durability is written only for these five types and only when nonzero; the inner if
			// is the sole body of the outer one.
			if (item_.type == ItemType.Weapon ||
				item_.type == ItemType.Engine ||
				item_.type == ItemType.Overshield ||
				item_.type == ItemType.Armor ||
				item_.type == ItemType.Shield)
				if (item_.durability != 0)
			{
				objx.Add("durability", item_.durability.ToString());
			}
			if (item_.itemLimit != 0)
			{
				objx.Add("itemLimit", item_.itemLimit.ToString());
			}
			// Level is written only above 1, so items with a level of 0 or 1 carry no level field.
			if (item_.requireLevel > 1)
			{
				objx.Add("level", item_.requireLevel.ToString());
			}
			if (item_.subItem)
			{
				objx.Add("subItem", item_.subItem.name.ToString());
			}
			if (item_.involvesMission)
			{
				objx.Add("involvesMission", Escape(item_.involvesMission.name));
			}
			var d = item_.GetDamageType();
			if (d != DamageType.None)
				objx.Add("damageType", d.ToString());
			// All four cross-references are looked up by this item's name in the tables built
			// above.
			if (submissions.ContainsKey(item_.name))
			{
				objx.Add("submissions", submissions[item_.name]);
			}
			if (mutants.ContainsKey(item_.name))
			{
				objx.Add("variants", mutants[item_.name]);
			}
			if (waresC.ContainsKey(item_.name))
			{
				objx.Add("createdBy", waresC[item_.name]);
			}
			if (TODO.ContainsKey(item_.name))
			{
				objx.Add("creates", TODO[item_.name]);
			}
			
			// Any item carrying a mutator or quality mutator points back to originalName; modifier
			// clones qualify because they get a mutator too.
			if (item_.mutator || item_.qualityMutator)
			{
				objx.Add("originalItem", item_.originalName);
			}

			// Adds the fields specific to the item's type; each item takes at most one branch.
			var tos = item_.type;
			if (tos == ItemType.Document)
			{
				if (item_.textAsset != null)
				{
					objx.Add("text", Escape(item_.textAsset.ToString()));
				}
			}
			else if (tos == ItemType.Weapon)
			{
				if (item_.requirePortClass != WeaponPortClass.None)
				{
					objx.Add("requiresPort", item_.requirePortClass.ToString());
				}
			}
			else if (tos == ItemType.Ammo)
			{
				// Debuff fields are written only when damage data exists and names a debuff.
				var data = item_.GetTakeDamage();
				if (data != null && data.debuff)
				{
					objx.Add("debuff", data.debuff.name.ToString());
					objx.Add("debuffChance", FormatNumber(item_.DebuffChance()).ToString());
				}
			}
			else if (tos == ItemType.Shield)
			{
				var comp = item_.GetComponent<Shield>();
				if (comp.mitigation != 0)
					objx.Add("mitigation", comp.mitigation.ToString());
				
				if (comp.regeneration != 0)
					objx.Add("regen", comp.regeneration.ToString());
				
				if (comp.healthRegeneration != 0)
					objx.Add("healthRegen", comp.healthRegeneration.ToString());
				
				if (comp.depletionEffect)
					objx.Add("depletionEffect", comp.depletionEffect.name);

			}
			else if (tos == ItemType.Template)
			{	
				var template = item_.GetComponent<Template>();			
				if (template.requireItems != null && template.requireItems.Length != 0)
				{
					var reqs = new JSONArray();
					foreach (var reqr in template.requireItems)
						reqs.Add(reqr.name);
					objx.Add("requireItems", reqs);
				}
				if (template.requireItemCounts != null && template.requireItemCounts.Length != 0)
				{
					var reqs = new JSONArray();
					foreach (var reqr in template.requireItemCounts)
						reqs.Add(reqr.ToString());
					objx.Add("requireItemCounts", reqs);
				}
				if (template.requireMetrics != null && template.requireMetrics.Length != 0)
				{
					var reqs = new JSONArray();
					foreach (var reqr in template.requireMetrics)
						reqs.Add(reqr.ToString());
					objx.Add("requireMetrics", reqs);
				}
				if (template.requireMetricCounts != null && template.requireMetricCounts.Length != 0)
				{
					var reqs = new JSONArray();
					foreach (var reqr in template.requireMetricCounts)
						reqs.Add(reqr.ToString());
					objx.Add("requireMetricCounts", reqs);
				}
				if (template.requireCurrency != null && template.requireCurrency.Length != 0)
				{
					var reqs = new JSONArray();
					foreach (var reqr in template.requireCurrency)
						reqs.Add(reqr.ToString());
					objx.Add("requireCurrency", reqs);
				}
				if (template.requireCurrencyCounts != null && template.requireCurrencyCounts.Length != 0)
				{
					var reqs = new JSONArray();
					foreach (var reqr in template.requireCurrencyCounts)
						reqs.Add(reqr.ToString());
					objx.Add("requireCurrencyCounts", reqs);
				}
				// Templates always write the raw cooldown field as an unformatted string.
				objx.Add("cooldown", item_.cooldown.ToString());
			}
			else if (tos == ItemType.Mission)
			{
				var mission = item_.GetComponent<Mission>();
				if (mission.flavorText != null && mission.flavorText != string.Empty) objx.Add("flavorText", Escape(mission.flavorText));
				if (mission.completionHint != null && mission.completionHint != string.Empty) objx.Add("completionHint", Escape(mission.completionHint));
				if (mission.followupMission) objx.Add("followupMission", Escape(mission.followupMission.name));
				
				// just to verify an actual scenario mission
				if (mission.completionBanner == "Scenario Complete") objx.Add("scenario", "True");
				
				// Null entries are skipped, so an array whose entries are all null is still
				// written, just empty.
				if (mission.rewardItems != null && mission.rewardItems.Length != 0)
				{
					var reqs = new JSONArray();
					foreach (var reqr in mission.rewardItems)
					{
						if (reqr)
							reqs.Add(Escape(reqr.name));
					}
					objx.Add("rewards", reqs);
				}
				if (mission.prereqs != null && mission.prereqs.Length != 0)
				{
					var reqs = new JSONArray();
					foreach (var reqr in mission.prereqs)
					{
						if (reqr)
							reqs.Add(Escape(reqr.name));
					}
					objx.Add("prereqs", reqs);
				}
				if (mission.requireItems != null && mission.requireItems.Length != 0)
				{
					var reqs = new JSONArray();
					foreach (var reqr in mission.requireItems)
					{
						if (reqr)
							reqs.Add(Escape(reqr.name));
					}
					objx.Add("requireItems", reqs);
					// The mission image depends on whether items are required; a repeatable
					// mission then sets the image once more.
					objx.Add("image", "mission-pending.png");
				}
				else
				{
					objx.Add("image", "mission-complete.png");
				}
				if (mission.requireItemLabels != null && mission.requireItemLabels.Length != 0)
				{
					var reqs = new JSONArray();
					foreach (var reqr in mission.requireItemLabels)
					{
						if (reqr != null && reqr != string.Empty)
							reqs.Add(Escape(reqr));
					}
					objx.Add("requireItemLabels", reqs);
				}
				if (mission.requireItemCounts != null && mission.requireItemCounts.Length != 0)
				{
					var reqs = new JSONArray();
					foreach (var reqr in mission.requireItemCounts)
						reqs.Add(reqr.ToString());
					objx.Add("requireItemCounts", reqs);
				}
				if (mission.isRepeatable)
				{
					objx.Add("repeatable", "True");
					objx.Add("image", "mission-repeatable.png");
				}
			}
			else if (tos == ItemType.Powerup)
			{
				// Powerups take their duration from an EffectPowerup component's ttl when one is
				// present, otherwise from the item's timeToLive.
				var comp = item_.GetComponent<EffectPowerup>();
				if (comp)
					objx.Add("duration", comp.ttl.ToString());
				else
					objx.Add("duration", item_.timeToLive.ToString());
			}
			else if (tos == ItemType.Effect)
			{
				objx.Add("duration", item_.timeToLive.ToString());
			}
			else if (item_.type.ToString() == "Overshield" ||
				item_.type.ToString() == "Armor")
				{
					var comp = item_.GetComponent<Armor>();
					if (comp.mitigation != 0)
						objx.Add("mitigation", comp.mitigation.ToString());

					if (comp.regeneration != 0)
						objx.Add("regen", comp.regeneration.ToString());

					if (comp.combatRegeneration != 0)
						objx.Add("combatRegen", comp.combatRegeneration.ToString());
					
					if (comp.depletionEffect)
						objx.Add("depletionEffect", Escape(comp.depletionEffect.name));
				  }
			// The lookup succeeds only if Escape leaves the type name exactly as the key stored in
			// jsons.
			var json = jsons[Escape(item_.type.ToString())] as JSONArray;
			json.Add(objx);
			
			// Makes the folder for this type on first use; the type name in the path is not passed
			// through Escape.
			if (!File.Exists(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData, System.Environment.SpecialFolderOption.Create) + "/json/" + item_.type))
			{
				Directory.CreateDirectory(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData, System.Environment.SpecialFolderOption.Create) + "/json/" + item_.type);
			}
			
			// Writes json/<Type>/<escaped name>.json; File.CreateText overwrites an existing file,
			// so when two items share a name and type, the later one in the list wins.
			var filePath =
			File.CreateText(
				System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData, System.Environment.SpecialFolderOption.Create) +
				"/json/" +
				item_.type.ToString() +
				"/" +
				Escape(item_.name) +
				".json");
			filePath.Write(objx);
			filePath.Close();
		}
		// Item.json sits in the root of the json folder and holds only the summary objects.
		var dataPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData, System.Environment.SpecialFolderOption.Create);
		var file = File.CreateText(dataPath + "/json/Item.json");
		var @object = new JSONObject();
		@object.Add("aaData", output);
		file.Write(@object);
		file.Close();

		// Generate a separate json type for item types
		
		foreach (var i in texts)
		{
			var json = jsons[i] as JSONArray;
			@object = new JSONObject();
			@object.Add("aaData", json);
			file = File.CreateText(dataPath + "/json/" + i + ".json");
			file.Write(@object);
			file.Close();
		}
	}
			
	/// <summary>
	/// Writes every unit profile as JSON, split into stations and all other units.
	/// </summary>
	public void UnitExport()
	{
		units = new List<UnitProfile>();
		Object[] objects = Resources.LoadAll("UnitProfile", typeof(UnitProfile));

		// Every loaded profile is kept; unlike items there is no deprecated or name filter.
		for (int i = 0; i < objects.Length; i++) units.Add(objects[i] as UnitProfile);
			
		var ship = new JSONArray();
		var type = new JSONArray();
		var station = new JSONArray();
		foreach (var unit in units)
		{
			var unit_ = unit as UnitProfile;
			var obj = new JSONObject();
			obj.Add("name", Escape(unit_.name));
			obj.Add("description", Escape(unit_.description));
			obj.Add("type", unit_.type.ToString());
			obj.Add("image", Escape(unit_.name) + ".png");
			obj.Add("mass", unit_.mass.ToString());
			obj.Add("health", unit_.baseHealth.ToString());
			obj.Add("shield", unit_.baseShield.ToString());
			obj.Add("vendor", unit_.isVendor.ToString());
			obj.Add("bank", unit_.isBank.ToString());
			obj.Add("missions", unit_.hasMissions.ToString());
			obj.Add("faction", unit_.defaultFaction.ToString());
			obj.Add("capturable", unit_.isCapturable.ToString());
			obj.Add("boss", unit_.isBoss.ToString());
			
			// A unit counts as a station only when its type's name is exactly "Station"; every
			// other unit goes into the array later written as Ship.json, and all units go into the
			// one written as Unit.json.
			if (unit_.type.ToString() == "Station") station.Add(obj);
			else type.Add(obj);
			ship.Add(obj);
			
			var data = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData, System.Environment.SpecialFolderOption.Create);
			// Per-unit files go to json/Station for stations and json/Ship for everything else.
			var path = "Ship";
			if (unit_.type.ToString() == "Station") path = "Station";
			if (!File.Exists(data + "/json/" + path)) Directory.CreateDirectory(data + "/json/" + path);
			
			var filePath =
			File.CreateText(
				data +
				"/json/" +
				path +
				"/" +
				Escape(unit_.name) +
				".json");
			filePath.Write(obj);
			filePath.Close();
		}
		
		var dataPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData, System.Environment.SpecialFolderOption.Create);
		
		// Unit.json holds every unit, while Ship.json and Station.json below split them by the
		// same Station test.
		var file = File.CreateText(dataPath + "/json/Unit.json");
		var @object = new JSONObject();
		@object.Add("aaData", ship);
		file.Write(@object);
		file.Close();
		
		file = File.CreateText(dataPath + "/json/Ship.json");
		@object = new JSONObject();
		@object.Add("aaData", type);
		file.Write(@object);
		file.Close();
		
		file = File.CreateText(dataPath + "/json/Station.json");
		@object = new JSONObject();
		@object.Add("aaData", station);
		file.Write(@object);
		file.Close();
	}
}
