/*
 * Stores the player's ship, equipment, stats, currencies, discovered areas, inventories, ammo and
 * skill choices as flat keys in GhettoPrefs stores, and rebuilds a player ship from those keys.
 * SavePrefs writes the keys into the stores in memory. Save then writes the stores to disk and, if
 * enabled, to Steam Cloud. LoadWithShipIndex is a coroutine that spreads the rebuild over several
 * frames. Each item sits under a key prefix with suffixes such as .name, .id, .index and
 * .durability; SaveItemWithKey and LoadItemFromKey read and write that layout, and SaveInventory
 * and PopulateInventory apply it to numbered slots.
 */
using UnityEngine;
using System;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections;
using System.Collections.Generic;

[Serializable]
public class SaveGame : MonoBehaviour
{
	public static bool drawGUI;
	/// <summary>
	/// Set to true when LoadWithShipIndex starts and back to false near its end, so other code can
	/// tell that a load is in progress.
	/// </summary>
	public static bool isLoading;
	/// <summary>
	/// Upper bound on the weaponport.N keys written and read; the actual loops also stop at the
	/// length of the ship's port array.
	/// </summary>
	public static int maxWeaponPorts = 15;
	public static int maxEnginePorts = 15;
	/// <summary>
	/// Besides naming a slot limit, this is also the number of missions.N.name keys that
	/// LoadWithShipIndex probes when it restores mission history.
	/// </summary>
	public static int maxInventorySlots = 2000;
	/// <summary>
	/// IDs of items already loaded during the current LoadWithShipIndex run. LoadItemFromKey drops
	/// any later item with the same ID, so one ID can exist only once across inventory, ports,
	/// starter items, bank and templates.
	/// </summary>
	public static HashSet<String> seen = new HashSet<string>();

	/// <summary>
	/// Copies the live player state into the GhettoPrefs stores without writing them to disk; Save
	/// does the disk write. Flax currency and the bank go to Zigfrak.sharedPrefs, and everything
	/// else goes to the current save.
	/// </summary>
	public static void SavePrefs ()
	{
		var positionManager = Zigfrak.game.positionManager;
		// Nothing is written unless there is a last jump target to record as the location and a
		// player ship exists.
		if (!positionManager || !positionManager.lastTarget) return;
		Transform playerDelegate = Zigfrak.player;
		if (!playerDelegate) return;
		GhettoPrefs.SetString("location", positionManager.lastTarget.name);

		TargetAcquire playerTA = Zigfrak.playerTA;
		GhettoPrefs.SetInt("faction", (int)playerTA.faction);

		Inventory inventory = Zigfrak.playerInventory;
		var weaponPorts = inventory.weaponPorts;
		// The loop is bounded both by maxWeaponPorts and by the ship's real port count. A
		// null-reference failure on one port is swallowed so that the other ports are still saved.
		for (var i=0; i < maxWeaponPorts; i++) {
			try {
				if (i >= weaponPorts.Length)
					break;

				var weaponPort = ((WeaponPort)weaponPorts[i]);
				var key = "weaponport." + i;
				if (weaponPort == null)
					continue;
				SaveItemWithKey(GhettoPrefs.current, weaponPort.item, key);
			} catch (NullReferenceException) {
			}
		}
		Engine engine = inventory.engine;
		var keyEngine = "engine";
		// The engine slot has no null check before it is saved; SaveItemWithKey treats a null item
		// as empty and clears the engine keys.
		SaveItemWithKey(GhettoPrefs.current, engine.itemInstance, keyEngine);

		var jumpDrivePort = playerDelegate.GetComponent<JumpDrivePort>();
		var keyJumpPort = "jumpport";
		SaveItemWithKey(GhettoPrefs.current, jumpDrivePort.item, keyJumpPort);

		var armorPort = inventory.combatUnit.armorPort;
		if (armorPort) {
			var keyArmorPort = "armorport";
			SaveItemWithKey(GhettoPrefs.current, armorPort.item, keyArmorPort);
		}

		var shieldPort = inventory.combatUnit.ShieldPort();
		if (shieldPort) {
			var keyShieldPort = "shieldPort";
			SaveItemWithKey(GhettoPrefs.current, shieldPort.item, keyShieldPort);
		}

		var cloakPort = inventory.combatUnit.cloakPort;
		if (cloakPort) {
			var keyCloakPort = "cloakPort";
			SaveItemWithKey(GhettoPrefs.current, cloakPort.item, keyCloakPort);
		}

		var tractorPort = inventory.combatUnit.tractorPort;
		if (tractorPort) {
			var keyTractorPort = "tractorPort";
			SaveItemWithKey(GhettoPrefs.current, tractorPort.item, keyTractorPort);
		}

		var disruptorPort = inventory.combatUnit.disruptorPort;
		if (disruptorPort) {
			var keyDisruptorPort = "disruptorPort";
			SaveItemWithKey(GhettoPrefs.current, disruptorPort.item, keyDisruptorPort);
		}

		var drillPort = inventory.combatUnit.drillPort;
		if (drillPort) {
			var keyDrillPort = "drillPort";
			SaveItemWithKey(GhettoPrefs.current, drillPort.item, keyDrillPort);
		}

		// Saves at most 10 pet slots, under the keys pet.0 to pet.9.
		for (var i=0; i < 10; i++) {
			if (i >= inventory.combatUnit.petSlots.Count)
				break;

			var petSlot = inventory.combatUnit.petSlots[i];
			var key = "pet." + i;
			SaveItemWithKey(GhettoPrefs.current, petSlot.item, key);
		}

		var kc = Zigfrak.playerKC;
		{
			var key = "metric.";
			foreach (Metric metric in kc.stats.Keys) {
				// Writes one key per tracked metric, e.g. metric.Level; LoadWithShipIndex reads
				// metric.Level back to choose the spawn level.
				GhettoPrefs.SetInt((key+metric), kc.stats[metric]);
			}
		}

		{
			var key = "currency.";
			foreach (CurrencyType currency in kc.currency.Keys) {
				// Flax is written to the shared store, so its balance is kept across saves;
				// LoadWithShipIndex reads it from the same place.
				if (currency == CurrencyType.Flax)
					Zigfrak.sharedPrefs.SetInt((key+currency), kc.currency[currency]);
				else
					GhettoPrefs.SetInt((key+currency), kc.currency[currency]);
			}
		}

        // Mission history and totals -- no need to sort, but it looks nicer
        if (kc.missionHistory != null) {
            List<string> sortedMissions = new List<string>();
            string mission = null;
            foreach (var key in kc.missionHistory.Keys) {
                mission = (string)key;
                sortedMissions.Add(mission);
            }

            // Missions are stored only by name as missions.0.name, missions.1.name and so on, in
            // sorted order; on load each one is marked as done.
            sortedMissions.Sort();

            for (var i = 0; i < sortedMissions.Count; i++) {
                var key = "missions." + i;
                mission = sortedMissions[i];
                GhettoPrefs.SetString(key+".name", mission);
            }

            sortedMissions.Clear();
            sortedMissions = null;
        }

		// Area Discovery
		if (kc.discoveredAreas != null) {
			string area = null;
			List<string> sortedAreas = new List<string>();

			foreach (var key in kc.discoveredAreas.Keys) {
				area = (string)key;
				sortedAreas.Add(area);
			}

			for (var i = 0; i < sortedAreas.Count; i++) {
				var key = "areas." + i;
				area = sortedAreas[i];

				// Each area is written as areas.N holding the name, plus areas.N.count holding the
				// visit count.
				GhettoPrefs.SetString(key, area);
				key = "areas." + i + ".count";
				GhettoPrefs.SetInt(key, kc.discoveredAreas[area]);
			}

			sortedAreas.Clear();
			sortedAreas = null;
		}

		// The player inventory leaves out starter items (except currency), and the starterItems
		// store keeps only starter items. Starter items are cloned back into the inventory on
		// load, so they are not added twice.
		SaveInventory(GhettoPrefs.current, Zigfrak.playerInventory, "inventory", false);
		SaveInventory(Zigfrak.sharedPrefs, Zigfrak.game.playerBank, "bank", false);
		SaveInventory(GhettoPrefs.current, Zigfrak.game.playerStarterItems, "starterItems", true);
		SaveInventory(GhettoPrefs.current, Zigfrak.game.playerTemplates, "templates", false);

		foreach (AmmoType ammoType in Enum.GetValues(typeof(AmmoType))) {
			// Only ammo types that already have an entry in the static ammo table are written.
			if (!Inventory.ammo.ContainsKey(ammoType))
				continue;

			var key = "ammo." + ammoType;
			GhettoPrefs.SetInt(key, Inventory.AmmoCount(ammoType));
		}

        CommandToolbar.current.Save();

		foreach (SkillType spec in Enum.GetValues(typeof(SkillType))) {
			// A skill type that has no slot on the unit has its stored key deleted, so an earlier
			// choice does not come back on load.
			var specKey = KeyForSpec(spec);
			if (Zigfrak.playerUnit.skillSlots.ContainsKey(spec)) {
				GhettoPrefs.SetInt(specKey, (int)Zigfrak.playerUnit.skillSlots[spec]);
			} else {
				if (GhettoPrefs.HasKey(specKey))
					GhettoPrefs.DeleteKey(specKey);
			}
		}
	}

	/// <summary>
	/// Rebuilds the player from the current save: it removes any existing ship, spawns the ship
	/// stored under shipyard.&lt;shipIndex&gt;, restores stats, ports, inventories and skills, then
	/// jumps to the saved location. It must run as a coroutine, since the yields spread the work
	/// over frames and the nested PopulateInventory calls also yield.
	/// </summary>
	public static IEnumerator LoadWithShipIndex(int shipIndex) {
		isLoading = true;
		yield return null;

		var playerNameKey = "name";
		// A save with no name key is treated as empty, and the load stops here.
		if (!GhettoPrefs.HasKey(playerNameKey)) {
			yield break;
		}

		Zigfrak.playerName = GhettoPrefs.GetString(playerNameKey);

		if (Zigfrak.player) {
			var dock = Zigfrak.playerDock;
			// The old ship is undocked before it is destroyed, and every global player reference
			// is cleared so that no code reaches the destroyed object.
			if (dock.dockingState == DockingState.Docked)
				dock.SetUndocked();
			Destroy(Zigfrak.player.gameObject);
			Zigfrak.game.cameraController.cameraMode = CameraMode.Cinema;
			Zigfrak.player = null;
			Zigfrak.playerUnit = null;
			Zigfrak.playerTA = null;
			Zigfrak.playerTD = null;
			Zigfrak.playerKC = null;
			Zigfrak.playerInventory = null;
			Zigfrak.playerAutopilot = null;
			Zigfrak.playerDock = null;
			Zigfrak.playerDelegate = null;
		}

		var pm = Zigfrak.game.positionManager;
		var shipName = GhettoPrefs.GetString("shipyard." + shipIndex);
		// The ship is spawned at the saved level, and the stored faction is set by number.
		var unit = CombatUnit.Spawn(shipName, GhettoPrefs.GetInt("metric.Level"), false);
		unit.SetFaction(GhettoPrefs.GetInt("faction"));

		string key = null;
		KillCount kc = unit.kc;
		foreach (Metric metric in Enum.GetValues(typeof(Metric))) {
			key = "metric." + metric;
			if (GhettoPrefs.HasKey(key))
				kc.SetMetric(metric, GhettoPrefs.GetInt(key));
		}

		// Health is recalculated only after all metrics are restored, because the stored level may
		// differ from the level the ship was spawned with.
		kc.UpdateHealth();

		foreach (CurrencyType currencyType in Enum.GetValues(typeof(CurrencyType))) {
			// The None currency is never restored.
			if (currencyType == CurrencyType.None) continue;

			key = "currency." + currencyType;
			if (currencyType == CurrencyType.Flax) {
				if (Zigfrak.sharedPrefs.HasKey(key))
					kc.AddCurrency(currencyType, Zigfrak.sharedPrefs.GetInt(key));
			} else if (GhettoPrefs.HasKey(key))
				kc.AddCurrency(currencyType, GhettoPrefs.GetInt(key));
		}

		for (var i = 0; i < maxInventorySlots; i++) {
			key = "missions." + i + ".name";
			if (GhettoPrefs.HasKey(key))
				kc.missionHistory[GhettoPrefs.GetString(key)] = true;
		}

		// this doesn't handle unknown galaxies w/ the same area names yet
		for (var i = 0; i < 2500; i++) {
			key = "areas." + i;
			var countKey = "areas." + i + ".count";
			if (GhettoPrefs.HasKey(key)) {
				string areaName = GhettoPrefs.GetString(key);
				int visitCount = 1;
				if (GhettoPrefs.HasKey(countKey))
					visitCount = GhettoPrefs.GetInt(countKey);
				kc.discoveredAreas[areaName] = visitCount;
				string[] tuple = Regex.Split(areaName, "/");
				if (tuple[0] == Zigfrak.currentGalaxy + string.Empty) { // XXX: evil string hack
					Transform area = PositionManager.current.LookupJumpTarget(tuple[1]);
					if (area)
						pm.UnmaskArea(area);
				}
			}
		}

		yield return null; // it's painful, but these loading waits greatly affect startup lag

		Item item = null;
		var inv = unit.inventory;

		// start taking control here. we want to be in control now, dammit!
		Zigfrak.player = unit.transform;
		// From here on, the global player references point at the new unit, so the later equip and
		// inventory calls act on it.
		Zigfrak.playerUnit = unit;
		Zigfrak.playerTA = unit.ta;
		Zigfrak.playerTD = unit.td;
		Zigfrak.playerKC = unit.kc;
		Zigfrak.playerInventory = unit.inventory;
		Zigfrak.playerAutopilot = unit.autopilot;
		Zigfrak.playerDock = unit.dock;
		Zigfrak.playerDelegate = unit;

		// Automatic equipping is off while loading, so items go only into the ports they are
		// explicitly equipped in. It is switched back on near the end.
		inv.autoEquip = false;
		foreach (AmmoType ammoType in Enum.GetValues(typeof(AmmoType))) {
			key = "ammo." + ammoType;
			if (GhettoPrefs.HasKey(key))
				Inventory.ammo[ammoType] = GhettoPrefs.GetInt(key);
		}

		// The duplicate set is cleared once per load, before any item is read. The player
		// inventory is filled first, so if a port item shares an ID with an inventory item, the
		// port copy is the one dropped.
		seen.Clear();

		yield return Zigfrak.game.StartCoroutine(PopulateInventory(GhettoPrefs.current, inv, "inventory"));

        var weaponPorts = inv.weaponPorts;
		for (var i=0; i < maxWeaponPorts; i++) {
			key = "weaponport." + i;
			if (!GhettoPrefs.HasKey(key+".id"))
				continue;

			item = LoadItemFromKey(GhettoPrefs.current, key);
			if (item) {
				// A port item is always added to the inventory first. If the ship has fewer ports
				// than the saved index, it stays in the inventory unequipped; if adding fails, the
				// item is recycled.
				if (inv.AddItem(item)) {
					if (i >= weaponPorts.Length)
						continue;

					var weaponPort = ((WeaponPort)weaponPorts[i]);
					inv.EquipInPort(item, weaponPort.transform);
				} else {
					item.Recycle();
					continue;
				}
			}

			// weaponport.N.ammo keys are not written by SavePrefs. Any that exist are moved into
			// the inventory once and then purged.
			var ammoKey = key + ".ammo";
			if (GhettoPrefs.HasKey(ammoKey+".id")) {
				item = LoadItemFromKey(GhettoPrefs.current, ammoKey);
				if (item && !inv.AddItem(item))
					item.Recycle();
				PurgeKey(GhettoPrefs.current, ammoKey);
			}
		}
        yield return null;

		Engine engine = inv.engine;
		key = "engine";
		if (GhettoPrefs.HasKey(key+".id")) {
			item = LoadItemFromKey(GhettoPrefs.current, key);
			if (item)
				if (inv.AddItem(item)) inv.EquipInPort(item, null);
				else item.Recycle();
		}

		// The engineport.N and fuel keys are also not written by SavePrefs. They are loaded into
		// the inventory and then purged, so they are moved only once.
		for (var i=0; i < maxEnginePorts; i++) {
			key = "engineport." + i;
			if (GhettoPrefs.HasKey(key+".id")) {
				item = LoadItemFromKey(GhettoPrefs.current, key);
				if (item && !inv.AddItem(item))
					item.Recycle();
				PurgeKey(GhettoPrefs.current, key);
			}

			var fuelKey = key + ".fuel";
			if (GhettoPrefs.HasKey(fuelKey+".id")) {
				item = LoadItemFromKey(GhettoPrefs.current, fuelKey);
				if (item && !inv.AddItem(item))
					item.Recycle();
				PurgeKey(GhettoPrefs.current, fuelKey);
			}
		}
        yield return null;

		var jumpPort = unit.GetComponent<JumpDrivePort>();
		key = "jumpport";
		// There is no HasKey check here because LoadItemFromKey returns null when the .name key is
		// missing. The same holds for the single-port slots below.
		item = LoadItemFromKey(GhettoPrefs.current, key);
		if (item)
			if (inv.AddItem(item)) inv.EquipInPort(item, jumpPort.transform);
			else item.Recycle();

		var armorPort = inv.combatUnit.armorPort;
		key = "armorport";
		item = LoadItemFromKey(GhettoPrefs.current, key);
		if (item)
			if (inv.AddItem(item)) {
				// If the new ship lacks this port, the item stays in the inventory instead of
				// being equipped.
				if (armorPort)
					inv.EquipInPort(item, armorPort.transform);
			} else item.Recycle();

		var shieldPort = inv.combatUnit.ShieldPort();
		key = "shieldPort";
		item = LoadItemFromKey(GhettoPrefs.current, key);
		if (item)
			if (inv.AddItem(item)) {
				if (shieldPort)
					inv.EquipInPort(item, shieldPort.transform);
			} else item.Recycle();

		var cloakPort = inv.combatUnit.cloakPort;
		key = "cloakPort";
		item = LoadItemFromKey(GhettoPrefs.current, key);
		if (item)
			if (inv.AddItem(item)) {
				if (cloakPort)
					inv.EquipInPort(item, cloakPort.transform);
			} else item.Recycle();

		var tractorPort = inv.combatUnit.tractorPort;
		key = "tractorPort";
		item = LoadItemFromKey(GhettoPrefs.current, key);
		if (item)
			if (inv.AddItem(item)) {
				if (tractorPort)
					inv.EquipInPort(item, tractorPort.transform);
			} else item.Recycle();

		var disruptorPort = inv.combatUnit.disruptorPort;
		key = "disruptorPort";
		item = LoadItemFromKey(GhettoPrefs.current, key);
		if (item)
			if (inv.AddItem(item)) {
				if (disruptorPort)
					inv.EquipInPort(item, disruptorPort.transform);
			} else item.Recycle();

		var drillPort = inv.combatUnit.drillPort;
		key = "drillPort";
		item = LoadItemFromKey(GhettoPrefs.current, key);
		if (item)
			if (inv.AddItem(item)) {
				if (drillPort)
					inv.EquipInPort(item, drillPort.transform);
			} else item.Recycle();

		for (var i=0; i < 10; i++) {
			key = "pet." + i;
			if (!GhettoPrefs.HasKey(key+".id"))
				continue;

			item = LoadItemFromKey(GhettoPrefs.current, key);
			if (item)
				if (inv.AddItem(item)) {
					// A saved pet beyond the ship's pet slot count stays in the inventory
					// unequipped.
					if (i >= inv.combatUnit.petSlots.Count)
						continue;

					var petSlot = inv.combatUnit.petSlots[i];
					inv.EquipInPort(item, petSlot.transform);
				} else item.Recycle();
		}
        yield return null;

	// Loaded after the ship and player inventory, so any item whose ID was already seen in those
	// is dropped from these collections.
	yield return Zigfrak.game.StartCoroutine(PopulateInventory(GhettoPrefs.current, Zigfrak.game.playerStarterItems, "starterItems"));
	yield return Zigfrak.game.StartCoroutine(PopulateInventory(Zigfrak.sharedPrefs, Zigfrak.game.playerBank, "bank"));
	yield return Zigfrak.game.StartCoroutine(PopulateInventory(GhettoPrefs.current, Zigfrak.game.playerTemplates, "templates"));

	foreach (Item s in Zigfrak.game.playerStarterItems.slots) {
		item = s;
		if (!item)
			continue;

		if (!item.isStarterItem)
			continue;

		// Each starter item is cloned into the player inventory with the same ID. The clone is not
		// added through LoadItemFromKey, so the duplicate set does not check it.
		var clone = Item.Spawn(item.name);
		clone.id = item.id;
		if (!inv.AddItem(clone))
			clone.Recycle();
	}
    yield return null;

	CommandConsole.current.InstantiateItems();
	CommandToolbar.current.Load();

	PlaceboLoadingBar.statusText = "Blasting Off...";
	yield return null;

	foreach (SkillType spec in Enum.GetValues(typeof(SkillType))) {
		key = KeyForSpec(spec);
		// A key is stored only for skill types that have a slot. drawSpec ends up as the last
		// restored type in enum order.
		if (GhettoPrefs.HasKey(key)) {
			unit.skillSlots[spec] = (SkillSlot)GhettoPrefs.GetInt(key);
			InventoryUI.drawSpec = spec;
		}
	}

	// and just in case, do this once at the end
	unit.TakeControl();

	inv.autoEquip = true;

	yield return null;

	// 8.3.10 -- force-enable completed missions in case of an error
	foreach (Mission mission in inv.missions) {
		if (!mission)
			continue;

		if (Mission.scenario && mission != Mission.scenario)
			continue;

		if (mission.IsComplete(inv)) {
			InventoryUI.SetInspectMission(mission);
		}
	}

	// 12.10.10 -- if a player had no specs chosen, they never got SP/SkP applied
	if (unit.skillSlots.Count == 0) {
		unit.kc.SetMetric(Metric.SpecPoint, KillCount.SpecPointsForLevel(unit.kc.GetMetric(Metric.Level)));
		unit.kc.SetMetric(Metric.SkillPoint, KillCount.SkillPointsForLevel(unit.kc.GetMetric(Metric.Level)));
	}

	unit.RecomputeLockedSkills();

	GalaxyName galaxy = (GalaxyName)GhettoPrefs.GetInt("galaxy");
	string location = GhettoPrefs.GetString("location");
	
	// scenario overrides all location data
	Mission origScenario = Mission.scenario;
	// The scenario is cleared during the jump and restored afterwards. The target is the
	// scenario's first required area if it has any, otherwise its first permitted jump target; the
	// saved location is used only when the scenario sets no jump target.
	Mission.scenario = null;
	if (origScenario != null && origScenario.setJumpTarget && origScenario.permitJumpTargets != null && origScenario.permitJumpTargets.Length > 0) {
		string wantLoc = null;
		if (origScenario.requireAreas != null && origScenario.requireAreas.Length > 0) {
			wantLoc = origScenario.requireAreas[0];
		} else {
			wantLoc = origScenario.permitJumpTargets[0];
		}

		PositionManager.JumpToTarget(galaxy, wantLoc);
	} else {
		PositionManager.JumpToTarget(galaxy, location);
	}

	Mission.scenario = origScenario;


	isLoading = false;
	Zigfrak.hideGUI = false;
	PlaceboLoadingBar.statusText = string.Empty;

	yield return null;
	PlaceboLoadingBar.Hide();
}

/// <summary>
/// Clears the inventory, then loads keys inventoryName.0 up to inventoryName.(slotsCapacity-1) and
/// adds each item found. Items are added with AddItem rather than placed at their saved index, and
/// an item that cannot be added is recycled.
/// </summary>
public static IEnumerator PopulateInventory(GhettoPrefsInstance prefs, Inventory inventory, String inventoryName) {
    inventory.Clear();
		int count = 0;
		for (var i = 0; i < Inventory.slotsCapacity; i++) {
			PlaceboLoadingBar.statusText = "Populating Inventory: "+inventory.name+"...";
			var key = inventoryName + "." + i;
			Item item = LoadItemFromKey(prefs, key);
			if (item) {
				// Yields one frame before every 25th further item: with 60 items, it yields before
				// the 26th and the 51st.
				if (count != 0 && count % 25 == 0)
					yield return null;
				if (!inventory.AddItem(item))
					item.Recycle();
				count++;
			}
		}
}

/// <summary>
/// Writes one item under a key prefix, or clears that prefix when the item is null or not
/// persistent. Keys that do not apply, such as .index for an item with stack size 0, are deleted so
/// that stale values are not read on load.
/// </summary>
public static void SaveItemWithKey(GhettoPrefsInstance prefs, Item item, String key) {
	if (item && item.persistent) {
		prefs.SetString(key + ".name", item.originalName);
		if (item.stackSize != 0) // only save things that would need a stack
			prefs.SetInt(key + ".index", item.stackIndex);
		else if (prefs.HasKey(key + ".index"))
			prefs.DeleteKey(key + ".index");
		// The else belongs to the inner type check, so a stale .durability key is removed only for
		// an item with nonzero max durability whose type is outside the listed five.
		if (item.maxDurability != 0) // same as stack, would only save something that has durability
			if (item.type == ItemType.Engine ||
				item.type == ItemType.Weapon ||
				item.type == ItemType.Shield ||
				item.type == ItemType.Overshield ||
				item.type == ItemType.Armor)
				prefs.SetFloat(key + ".durability", item.durability);
			else if (prefs.HasKey(key + ".durability"))
				prefs.DeleteKey(key + ".durability");
		prefs.SetString(key + ".id", item.id);
		prefs.SetDouble(key + ".ctime", item.CTime());
		if (item.type == ItemType.Document || item.type == ItemType.Container)
			prefs.SetBool(key+".unopened", item.unopened);
		if (item.mutator)
			prefs.SetString(key + ".mutator", item.mutator.name);
		else if (prefs.HasKey(key + ".mutator"))
			prefs.DeleteKey(key + ".mutator");
		if (item.qualityMutator)
			prefs.SetString(key + ".qualityMutator", item.qualityMutator.name);
		else if (prefs.HasKey(key + ".qualityMutator"))
			prefs.DeleteKey(key + ".qualityMutator");
	} else if (prefs.HasKey(key+".name")) {
		prefs.DeleteKey(key+".name");
		if (prefs.HasKey(key+".index"))
			prefs.DeleteKey(key+".index");
		if (prefs.HasKey(key+".durability"))
			prefs.DeleteKey(key+".durability");
		if (prefs.HasKey(key + ".mutator"))
			prefs.DeleteKey(key + ".mutator");
		if (prefs.HasKey(key + ".qualityMutator"))
			prefs.DeleteKey(key + ".qualityMutator");
		if (prefs.HasKey(key+".id"))
			prefs.DeleteKey(key+".id");
		if (prefs.HasKey(key+".ctime"))
			prefs.DeleteKey(key+".ctime");
		if (prefs.HasKey(key+".unopened"))
			prefs.DeleteKey(key+".unopened");
	}
}

/// <summary>
/// Returns null when there is no .name key, when spawning by that name fails, when the item is not
/// persistent, or when its ID is already in the duplicate set. Otherwise it restores the saved
/// fields onto a newly spawned item.
/// </summary>
public static Item LoadItemFromKey(GhettoPrefsInstance prefs, String key) {
	Item item = null;
	if (prefs.HasKey(key + ".name") && (item = Item.Spawn(prefs.GetString(key + ".name")))) {
		if (!item.persistent)
			return null;

		string id = prefs.GetString(key + ".id");
		// An empty stored ID keeps the ID the spawned item already has, and the duplicate check
		// then uses that ID.
		if (id != string.Empty)
			item.id = id;

		if (seen.Contains(item.ID())) {
			Debug.LogWarning("Discarding dupe item: " + item.name + " (" + item.ID() + ")");
			return null;
		}
		seen.Add(item.ID());

		if (item.stackSize != 0) {
			if (prefs.HasKey(key + ".index"))
				item.stackIndex = prefs.GetInt(key + ".index");
			// A stored stack index larger than the stack size is clamped: a stored 120 with stack
			// size 100 becomes 100.
			if (item.stackIndex > item.stackSize)
				item.stackIndex = item.stackSize;
		}
		if (item.maxDurability != 0) {
			if (item.type == ItemType.Engine ||
				item.type == ItemType.Weapon ||
				item.type == ItemType.Shield ||
				item.type == ItemType.Overshield ||
				item.type == ItemType.Armor) {
				// A missing durability key is logged and gives full durability, and a stored value
				// above the maximum is clamped to the maximum.
				try {
					item.durability = prefs.GetFloat(key + ".durability");
					if (item.durability > item.maxDurability)
						item.durability = item.maxDurability;
				} catch (KeyNotFoundException ex) {
					Debug.LogException(ex);
					Debug.LogWarning("Could not load item durability for \"" + item.name + "\" (" + key + ".durability)");
					item.durability = item.maxDurability;
				}
			}
		}
		double ctime = prefs.GetDouble(key + ".ctime");
		// A creation time is applied only if it is nonzero and earlier than the current Unix time;
		// otherwise the spawned item keeps its own time.
		if (ctime != 0) {
			if (ctime < Zigfrak.UnixTime()) {
				item.SetCTime(ctime);
			}
		}
		if (item.type == ItemType.Document || item.type == ItemType.Container) {
			var unopenedKey = key + ".unopened";
			if (prefs.HasKey(unopenedKey))
				item.unopened = prefs.GetBool(unopenedKey);
		}
		if (prefs.HasKey(key + ".mutator")) {
			item.mutator = ItemMutator.Reference(prefs.GetString(key + ".mutator"));
		}
		if (prefs.HasKey(key + ".qualityMutator")) {
			item.qualityMutator = ItemMutator.Reference(prefs.GetString(key + ".qualityMutator"));
		}

		// Mutations are applied only after both mutator references are set, so that both affect
		// the item.
		if (item.mutator || item.qualityMutator)
			item.ApplyMutations();
	}

	return item;
}

/// <summary>
/// Writes every slot index up to slotsCapacity. Indexes past the inventory's real slot count are
/// written as empty, so items left from a larger earlier save are cleared.
/// </summary>
public static void SaveInventory(GhettoPrefsInstance prefs, Inventory inventory, String inventoryName, Boolean saveStarterItems) {
	for (var i = 0; i < Inventory.slotsCapacity; i++) {
		var key = inventoryName + "." + i;
		if (i >= inventory.slots.Count) {
			SaveItemWithKey(prefs, null, key);
			continue;
		}
		Item item = inventory.slots[i];
		// With saveStarterItems off, starter items are skipped unless they are currency; with it
		// on, only starter items are kept. Non-persistent items are always skipped.
		if (item && saveStarterItems == false && item.type != ItemType.Currency && item.isStarterItem) {
			item = null;
		} else if (item && saveStarterItems == true && !item.isStarterItem) {
			item = null;
		} else if (item && !item.persistent) {
			item = null;
		}

		SaveItemWithKey(prefs, item, key);
	}
}

/// <summary>
/// Writes the save time and both stores to disk, then, if Steam and cloud options allow, uploads
/// player, shared, options and keybind data. Each upload has its own try, so one failure does not
/// stop the others.
/// </summary>
public static IEnumerator Save () {
	if (GhettoPrefs.current == null)
		yield break;

	PlaceboLoadingBar.Show();
	PlaceboLoadingBar.statusText = "Saving game...";

	// Yields a frame outside the Windows editor so that the loading bar can draw before the
	// blocking writes.
	if (Application.platform != RuntimePlatform.WindowsEditor)
		yield return null;

	GhettoPrefs.SetDouble("_savetime", Zigfrak.UnixTime());
	GhettoPrefs.Save();
	Debug.Log("Game saved to "+GhettoPrefs.current.Filename());

	Zigfrak.sharedPrefs.Save();

	// When a loading error is set, the method stops before the cloud sync.
	if (MasterMenu.loadingError != string.Empty)
		yield break;

	if (Application.platform != RuntimePlatform.WindowsEditor)
		yield return null;

	if (SteamManager.Instance != null && Options.cloudEnabledForAccount && Options.cloudEnabledForApplication) {
		if (Options.savePlayerInCloud) {
			PlaceboLoadingBar.statusText = "Syncing player data with cloud...";

			if (Application.platform != RuntimePlatform.WindowsEditor)
				yield return null;

			try {
				if (SteamCloud.SavePrefs(GhettoPrefs.current)) {
					Debug.Log("Saved player data to cloud.");
				} else {
					Debug.LogError("Could not save player data to cloud.");
				}
			} catch (Exception ex) {
				Debug.LogError("There was a problem syncing player data to cloud: "+ex);
			}

			try {
				if (SteamCloud.SavePrefs(Zigfrak.sharedPrefs)) {
					Debug.Log("Saved shared data to cloud.");
				} else {
					Debug.LogError("Could not save shared data to cloud.");
				}
			} catch (Exception ex) {
				Debug.LogError("There was a problem syncing shared data to cloud: "+ex);
			}
		}

		if (Options.saveOptionsInCloud) {
			PlaceboLoadingBar.statusText = "Syncing options with cloud...";

			if (Application.platform != RuntimePlatform.WindowsEditor)
				yield return null;

			try {
				if (SteamCloud.SavePrefs(Options.prefs)) {
					Debug.Log("Saved options to cloud.");
				} else {
					Debug.LogError("Could not save options to cloud.");
				}
			} catch (Exception ex) {
				Debug.LogError("There was a problem syncing options to cloud: "+ex);
			}
		}

		if (Options.saveKeybindsInCloud) {
			PlaceboLoadingBar.statusText = "Syncing keybinds with cloud...";

			if (Application.platform != RuntimePlatform.WindowsEditor)
				yield return null;

			try {
				if (SteamCloud.SavePrefs(InputManager.prefs)) {
					Debug.Log("Saved keybinds to cloud.");
				} else {
					Debug.LogError("Could not save keybinds to cloud.");
				}
			} catch (Exception ex) {
				Debug.LogError("There was a problem syncing keybinds to cloud: "+ex);
			}
		}
	}

	PlaceboLoadingBar.statusText = string.Empty;
	PlaceboLoadingBar.Hide();
}

/// <summary>
/// Deletes the .name key directly and each other suffix only when it exists. This is used to remove
/// keys after their items have been moved into the inventory.
/// </summary>
public static void PurgeKey(GhettoPrefsInstance prefs, String key) {
	prefs.DeleteKey(key+".name");
	if (prefs.HasKey(key+".index"))
		prefs.DeleteKey(key+".index");
	if (prefs.HasKey(key+".durability"))
		prefs.DeleteKey(key+".durability");
	if (prefs.HasKey(key + ".mutator"))
		prefs.DeleteKey(key + ".mutator");
	if (prefs.HasKey(key + ".qualityMutator"))
		prefs.DeleteKey(key + ".qualityMutator");
	if (prefs.HasKey(key+".id"))
		prefs.DeleteKey(key+".id");
	if (prefs.HasKey(key+".ctime"))
		prefs.DeleteKey(key+".ctime");
	if (prefs.HasKey(key+".unopened"))
		prefs.DeleteKey(key+".unopened");
}

/// <summary>
/// Uses the numeric enum value, so a skill type with value 2 maps to spec.2.
/// </summary>
public static string KeyForSpec(SkillType spec) {
	return "spec." + ((int)spec);
}
}
