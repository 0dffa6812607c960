/*
 * Holds one unit's items and missions as a Unity component, and converts some incoming items into
 * ammo, credits, resources or research instead of storing them. Populate gives every ordinary
 * inventory a child inventory for equipped gear, and items move between the two when OnEvent
 * receives equip and unequip events. Items enter through AddItem: it applies effects and powerups,
 * then hands off to _AddItem, which runs the conversions, merges partial stacks, enforces item
 * limits and indexes what remains by name and by mission, while RemoveItem undoes that indexing.
 * Static helpers trade items between inventories, manage the shared ammo pool and fill tokens in
 * mission text, and AutoEquip, EquipInPort and Unequip route items to the matching port on the
 * combat unit.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The slots list and the two name-keyed dictionaries describe the same held items and must change
/// together. _AddItem and RemoveItem are the only shown places that keep all three in step, so new
/// code should add and remove items through them and not touch the collections directly.
/// </summary>
[System.Serializable]
public class Inventory : MonoBehaviour {

    /// <summary>
    /// Read only by IsFull. Neither AddItem nor _AddItem checks it, so callers that must respect
    /// the capacity have to call IsFull before adding.
    /// </summary>
    public static int slotsCapacity = 2000;
    /// <summary>
    /// Ceiling for the mission log. _AddItem refuses any Mission-type item once missions.Count
    /// reaches this value, through IsMissionLogFull.
    /// </summary>
    public static int missionSlotsCapacity = 64;
    /// <summary>
    /// Name given to the child inventory that Populate creates. Many methods compare name against
    /// it to tell the equipped-gear inventory from its parent, so that one string controls
    /// subscriptions, ownership, limit checks, auto-equip and several status messages.
    /// </summary>
    private static string equippedInventoryName = "Equipped Inventory";
    private static string missionLogFullPhrase = "Mission log is full. Finish or abort some missions.";
    private static string receivedMissionLootPhrase = "Received mission loot:";
    private static string itemLimitPhrase = "You can't have more than ";
    private static string currencySuffix = " Credits";
    private static string missionLootExceedsCapacityPhrase = "Not enough room for mission cargo:";
    private static string acceptedMissionPhrase = "Accepted mission:";
    private static string autoAcceptedMissionPhrase = "Auto-Accepted mission:";
    private static string collectedResourcePhrase = "Collected resource:";
    private static string inventoryIsFullPhrase = "Inventory is full";
    /// <summary>
    /// Local rotation that TakeOwnershipOfItem gives every item it parents. The item faces
    /// backwards along the owner's forward axis.
    /// </summary>
    private static Quaternion defaultItemRotation = Quaternion.LookRotation (Vector3.forward * -1);

    public static bool DEBUG;
    /// <summary>
    /// Static, so every inventory reads and writes the same counts. A missing key counts as zero in
    /// AmmoCount, and AddAmmo creates the key on first use.
    /// </summary>
    public static Dictionary<AmmoType,int> ammo = new Dictionary<AmmoType,int>();
    public static Item inspectItem;
    /// <summary>
    /// For this item name all four counting methods return 1000 at once and never look at the
    /// slots.
    /// </summary>
    public static string ductTapeLegacyName = "Roll of Duct Tape";
    /// <summary>
    /// True only while Reprovision runs. AddItem skips the starter-item copy while it is set, and
    /// credit notices, limit warnings and "Added"/"Equipped" messages stay quiet.
    /// </summary>
    public static bool reprovisioning;

    /// <summary>
    /// Static, so the registration notice in AddMission appears at most once across all
    /// inventories. The shown code only ever sets it to true.
    /// </summary>
    private static bool alreadyNagged;

    /// <summary>
    /// Items held directly by this inventory. Equipped items live in equippedInventory.slots
    /// instead, which is why the counting methods add both.
    /// </summary>
    public List<Item> slots;
    public List<Mission> missions;
    /// <summary>
    /// Maps item name to every held item with that name. RemoveItem deletes a key once its list is
    /// empty, so ContainsKey also answers "is one held", which GetItem and ConsumeCharges depend
    /// on.
    /// </summary>
    private Dictionary<string,List<Item>> indexedSlots;
    /// <summary>
    /// Maps the name of a mission to the held items that involve it. _AddItem fills it and
    /// GetMissionItems and PurgeMissionItems read it.
    /// </summary>
    private Dictionary<string,List<Item>> missionItems;

    public List<Item> effects;

    public bool drawGUI;
    public bool drawInventory;
    /// <summary>
    /// Guards Populate, so the collections and the child inventory are created only once even when
    /// Populate runs before Awake.
    /// </summary>
    private bool populated = false;

    public Vector2 scrollPosition;
    public Item pendingItem;
    public Item modifyItem;
    public Item useItem;
    public InventoryPresentation useItemPresentation;
    public Inventory useSourceInventory;
    public Dock dock;
    public bool isVendor;
    public bool isBank;
    public bool dockedWithVendor;
    public Inventory equippedInventory;
    public bool drawEquipped;

    public bool hasMissions;
    public bool drawObjectives = true;

    public Engine engine;
    public Component[] enginePorts;
    public Component[] weaponPorts;
    public JumpDrivePort jumpPort;

    public KillCount kc;

    public string uiFilterText = string.Empty;
    public ItemType uiFilterType = ItemType.None;
    public ItemQuality uiFilterQuality = ItemQuality.None;
    public bool enteringFilterText;
    public bool showEmergencyItems = true;

    /// <summary>
    /// Point in time up to which _SlowUpdate may reapply the gunner mode. OnEvent sets it 1.25
    /// seconds ahead after an item is equipped.
    /// </summary>
    private float togglerTimer;
    public CombatUnit combatUnit;
    public MissionEndpoint missionEndpoint;
    public List<MissionLoot> missionLoot = new List<MissionLoot>();
    public Inventory parentInventory;
    public string id;

    /// <summary>
    /// Counts the additions that reach the end of _AddItem. Every 49th one prunes destroyed objects
    /// from the collections.
    /// </summary>
    private int cleanupCounter;

    public string[] dialogOptions;
    public Mission[] dialogMissions;
    public Mission[] dialogPrereqs;
    public Mission[] dialogExclusionPrereqs;
    public Item[] dialogSpawnItems;

    /// <summary>
    /// When false, AutoEquip proceeds only for items flagged forceAutoEquip. The cloak shortcut in
    /// AddItem also requires it.
    /// </summary>
    public bool autoEquip = true;

    public bool isLoading;

    public virtual void Awake ()
    {
        // Unity instance IDs are unique per object for the session, so the string serves as this
        // inventory's id.
        id = GetInstanceID() + string.Empty;
        // Populate runs first so that the collections exist before any subscribed event can reach
        // OnEvent.
        Populate();

        // The equipped child and an inventory named "Upgrades" do not subscribe. Only a parent
        // inventory therefore reacts to equip, unequip and add events, and OnEvent moves items
        // between it and its child.
        if (name != equippedInventoryName && name != "Upgrades") {
            Zigfrak.Sub(ZigEvent.EquippedItem, gameObject);
            Zigfrak.Sub(ZigEvent.UnequippedItem, gameObject);
            Zigfrak.Sub(ZigEvent.AddedItemToInventory, gameObject);
        }
    }

    public virtual void Populate ()
    {
        // Makes repeat calls harmless: the second and later calls keep the existing collections
        // and do not create a second child.
        if (populated) { return; }
        populated = true;

        slots = new List<Item>();
        missions = new List<Mission>();
        indexedSlots = new Dictionary<string,List<Item>>();
        missionItems = new Dictionary<string,List<Item>>();
        effects = new List<Item>();

        // Every inventory except the equipped child gets exactly one child inventory for equipped
        // gear, placed at the parent's origin.
        if (name != equippedInventoryName) {
            GameObject egid = new GameObject();
            egid.transform.parent = transform;
            // The name is set before AddComponent because Unity runs the new component's Awake
            // inside AddComponent. The child's Populate then sees the equipped name and skips
            // creating a grandchild; in the other order, each child would create another one
            // without end.
            egid.name = equippedInventoryName;
            egid.transform.localPosition = Vector3.zero;
            egid.transform.localRotation = Quaternion.identity;
            equippedInventory = egid.AddComponent<Inventory>();
            // TakeOwnershipOfItem uses this link to point equipped items back to the owning
            // inventory rather than to the child.
            equippedInventory.parentInventory = this;
        }
    }

    /// <summary>
    /// Looks in a fixed order and returns the first item whose id matches: this inventory's slots,
    /// then the equipped child, then the player's template store, then the command console's slots.
    /// Destroyed entries are skipped, and null means no match in any of the four.
    /// </summary>
    public virtual Item GetItemById (string id)
    {
        foreach (Item item in slots) {
            if (!item) { continue; }
            if (item.id == id) { return item; }
        }

        foreach (Item item in equippedInventory.slots) {
            if (!item) { continue; }
            if (item.id == id) { return item; }
        }

        foreach (Item item in Zigfrak.game.playerTemplates.slots) {
            if (!item) { continue; }
            if (item.id == id) { return item; }
        }

        foreach (Item item in CommandConsole.current.slots) {
            if (!item) { continue; }
            if (item.id == id) { return item; }
        }

        return null;
    }

    public virtual Item GetItem(string itemName)
    {
        // Returns the first indexed item with that name, or null when none is held. Because empty
        // lists are removed, a present key always has at least one entry, though that entry may be
        // a destroyed object until cleanup prunes it.
        if (!indexedSlots.ContainsKey(itemName)) { return null; }
        return indexedSlots[itemName][0]; // Found
    }

    public virtual List<Item> GetItems(string itemName)
    {
        if (indexedSlots.ContainsKey (itemName)) {
            List<Item> itemsList = indexedSlots [itemName];
            // GetRange returns a copy. Callers can therefore remove items while looping over the
            // result, as ConsumeCharges does, and _AddItem can append equipped items to it without
            // changing the index.
            return itemsList.GetRange(0, itemsList.Count);
        }
        return null; // Not found
    }

    public virtual List<Item> GetMissionItems(string missionName)
    {
        // Returns a copy of the items tied to that mission name, for the same reason as GetItems,
        // or null when none are indexed.
        if (missionItems.ContainsKey (missionName)) {
            List<Item> itemsList = missionItems [missionName];
            return itemsList.GetRange(0, itemsList.Count);
        }
        return null; // Not found
    }

    /// <summary>
    /// Recycles every item tied to the named mission. Equipped items come first and are unequipped
    /// before removal, then the items held here. Both loops walk copies, so removing items during
    /// the loop is allowed.
    /// </summary>
    public virtual void PurgeMissionItems(string missionName)
    {
        if (equippedInventory) {
            List<Item> equippedItems = equippedInventory.GetMissionItems(missionName);
            if (equippedItems != null) {
                foreach (Item item in equippedItems) {
                    if (!item) { continue; }
                    Unequip(item);
                    RemoveItem(item);
                    item.Recycle();
                }
            }
        }

        if (missionItems.ContainsKey (missionName)) {
            foreach (Item item in GetMissionItems(missionName)) {
                if (!item) { continue; }
                RemoveItem(item);
                item.Recycle();
            }
        }
    }

    public virtual int GetItemCountEverywhere(string itemName)
    {
        // Counts every copy the unit can reach. For the player's own transform this includes the
        // bank and the template store; for every inventory it includes the equipped child and the
        // held slots. Example: 1 in the bank, 1 equipped and 2 held gives 4.
        if (itemName == ductTapeLegacyName) { return 1000; }

        int count = 0;

        int bankCount = 0;
        if (transform == Zigfrak.player) {
            bankCount = Zigfrak.game.playerBank.GetItemCount(itemName);
            count += bankCount;
        }

        int templateCount = 0;
        if (transform == Zigfrak.player) {
            templateCount = Zigfrak.game.playerTemplates.GetItemCount(itemName);
            count += templateCount;
        }

        if (equippedInventory) { count += equippedInventory.GetItemCount(itemName); }
        count += GetItemCount(itemName);
        return count;
    }

    public virtual int GetItemCount(string itemName)
    {
        // Counts the indexed entries with this name that are still alive, one per item, whatever
        // their stack sizes.
        if (itemName == ductTapeLegacyName) { return 1000; }
        int count = 0;

        List<Item> itemList = GetItems(itemName);
        if (itemList != null) {
            foreach (Item item in itemList) {
                if (!item) { continue; }
                count += 1;
            }
        }

        return count;
    }

    public virtual int GetChargesCountEverywhere(string itemName)
    {
        // Same reach as GetItemCountEverywhere, but it sums charges through GetChargesCount
        // instead of counting items.
        if (itemName == ductTapeLegacyName) { return 1000; }

        int count = 0;

        int bankCount = 0;
        if (transform == Zigfrak.player) {
            bankCount = Zigfrak.game.playerBank.GetChargesCount(itemName);
            count += bankCount;
        }

        int templateCount = 0;
        if (transform == Zigfrak.player) {
            templateCount = Zigfrak.game.playerTemplates.GetChargesCount(itemName);
            count += templateCount;
        }

        if (equippedInventory) { count += equippedInventory.GetChargesCount(itemName); }
        count += GetChargesCount(itemName);
        return count;
    }

    public virtual int GetChargesCount(string itemName)
    {
        if (itemName == ductTapeLegacyName) { return 1000; }

        // A stackable item (stackSize not 0) contributes its current stackIndex; an unstackable
        // item contributes 1. Example: stacks holding 7 and 3 plus one unstackable item give 11.
        int count = 0;

        List<Item> itemList = GetItems(itemName);
        if (itemList != null) {
            foreach (Item item in itemList) {
                if (!item) { continue; }
                if (item.stackSize != 0) {
                    count += item.stackIndex;
                } else {
                    count += 1;
                }
            }
        }

        return count;
    }

    /// <summary>
    /// Spends charges across the held copies in index order, using a copy of the list so removal is
    /// allowed. An unstackable item counts as one charge. A stack that is fully used up is
    /// recycled, except currency, which is emptied to 0 and kept. A stack that covers the rest is
    /// reduced and ends the loop. Example: 12 charges against stacks of 7 and 10 removes the first
    /// stack and leaves the second at 5. If too few charges exist, every matching item is used up.
    /// </summary>
    public virtual void ConsumeCharges(int amount, string itemName)
    {
        if (!indexedSlots.ContainsKey(itemName)) { return; }
        int charges = amount;

        foreach (Item item in GetItems(itemName)) {
            if (item.stackSize == 0) {
                RemoveItem(item);
                item.Recycle();
                charges--;
            } else if (charges >= item.stackIndex) {
                charges -= item.stackIndex;
                if (item.type != ItemType.Currency) {
                    RemoveItem(item);
                    item.Recycle();
                } else {
                    item.stackIndex = 0;
                }
            } else {
                item.stackIndex -= charges;
                charges = 0;
            }

            if (charges == 0) { return; }
        }
    }

    /// <summary>
    /// Overload for callers holding a Transform; it forwards the Item component, and
    /// RemoveItem(Item) counts a null component as success.
    /// </summary>
    public virtual bool RemoveItem(Transform instance)
    {
        Item item = instance.GetComponent<Item>();
        return RemoveItem(item);
    }

    /// <summary>
    /// Returns whether the mission ends up in the log. It returns false for registration-locked,
    /// unfinished or ship-inappropriate missions, and when the mission cargo does not fit. A
    /// mission already in the log returns true without repeating any setup.
    /// </summary>
    public virtual bool AddMission(Mission mission)
    {
        // Missions flagged requiresRegistration are refused while MasterMenu.hash is empty. The
        // notice goes to both consoles only the first time, because alreadyNagged is static.
        if (mission.requiresRegistration && MasterMenu.hash == string.Empty) {
            if (!alreadyNagged) {
                SubtitleConsole.Write("To enjoy additional missions, please register Zigfrak!", Color.green);
                StatusConsole.Write("To enjoy additional missions, please register Zigfrak!", Color.green);
                StatusConsole.Annoy();
                alreadyNagged = true;
            }
            return false;
        }
        if (mission.isUnfinished) { return false; }
        if (!mission.IsShipAppropriate(Zigfrak.playerDelegate)) { return false; }

        // The text is rewritten in place on the mission and on its item, so later displays show
        // the player's name and current key bindings. Tokens replaced by an earlier call no longer
        // match, so calling this again leaves the text unchanged.
        mission.flavorText = ReplaceTokens(mission.flavorText);
        mission.completionHint = ReplaceTokens(mission.completionHint);
        Item item = mission.ItemReference();
        item.description = ReplaceTokens(item.description);

        // Missions with waypoints subscribe to waypoint updates and raise the flag that makes
        // PositionManager recompute them.
        if (mission.waypointNames != null && mission.waypointNames.Length!=0) {
            Zigfrak.Sub(ZigEvent.ShouldUpdateWaypoints, mission.gameObject);
            PositionManager.updateWaypoints = true;
        }

        bool missionWasAdded = false;

        // Special handling in case the mission is already in the player's mission log
        if (missions.Contains(mission)) {
            if (mission.isScenario) {
                Mission.scenario = mission;
                InventoryUI.SetInspectMission(mission);
            } else if (item.involvesMission != null) {
                InventoryUI.SetInspectMission(mission);
            }
            missionWasAdded = true;
        }

        // A mission already in the log returns here. It gets no new cargo, timer, subscriptions or
        // AcceptedMission event; the block above only refocuses the inspector on it.
        if (missionWasAdded) {
            return missionWasAdded;
        }

        // Spawn the mission cargo
        if (mission.spawnItems != null && mission.spawnItems.Length != 0) {
            List<Item> spawnedItems = new List<Item>();
            bool success = true;

            // Each cargo prefab is handled by type. A Mission-type prefab that already appears in
            // the player's history is skipped for a non-repeatable mission. Effect prefabs are
            // applied straight to this inventory. Every other prefab is spawned as a
            // non-persistent, non-starter copy that is tied to the mission and flagged for forced
            // auto-equip.
            foreach (Item prefab in mission.spawnItems) {
                if (prefab.type == ItemType.Mission) {
                    if (!mission.isRepeatable) {
                        if (Zigfrak.playerKC.missionHistory.ContainsKey(prefab.name)) { continue; }
                    }
                }

                if (prefab.type == ItemType.Effect) {
                    prefab.ApplyEffect(this, prefab.timeToLive);
                } else {
                    Item missionItem = Item.Spawn(prefab.name);
                    missionItem.persistent = false;
                    missionItem.isStarterItem = false;
                    missionItem.involvesMission = mission;
                    missionItem.forceAutoEquip = true;
                    spawnedItems.Add(missionItem);

                    // AutoEquip runs only when AddItem did not already place the item in a port,
                    // so an item is never equipped twice.
                    if (AddItem(missionItem)) {
                        if (!missionItem.inUseByPort) { AutoEquip(missionItem); }
                    } else {
                        success = false;
                        if (drawGUI && Zigfrak.started) {
                            StatusConsole.Write(missionLootExceedsCapacityPhrase, prefab);
                        }
                    }
                }
            }

            // All or nothing: if any cargo item failed to fit, every spawned copy is removed and
            // recycled and the mission is not accepted. Effects applied earlier in the loop are
            // not in spawnedItems and stay applied.
            if (!success) {
                foreach (Item spawnedItem in spawnedItems) {
                    RemoveItem(spawnedItem);
                    spawnedItem.Recycle();
                }
                return false;
            }
            spawnedItems.Clear();
            spawnedItems = null;
        }

        // Accept the mission
        if (!missions.Contains(mission)) {
            missions.Add(mission);
            missionWasAdded = true;
        }

        // Only missions that are neither Completed nor InProgress move to Accepted, so re-adding a
        // running or finished mission keeps its progress.
        if (mission.missionState != MissionState.Completed && mission.missionState != MissionState.InProgress) {
            mission.missionState = MissionState.Accepted;
        }

        // Set mission time limit, if any
        if (mission.timeLimit != 0) {
            MissionTimer missionTimer = mission.gameObject.GetComponent<MissionTimer>();
            if (!missionTimer) { missionTimer = mission.gameObject.AddComponent<MissionTimer>(); }
            missionTimer.expires = mission.timeLimit + Time.time;
        }

        // Each EventItemSpawner on the mission object subscribes to its own event name.
        foreach (EventItemSpawner spawner in mission.GetComponents<EventItemSpawner>()) {
            // Registration
            Zigfrak.Sub(spawner.eventName, spawner.gameObject);
        }

        bool skipThrowEvent = false;

        // Scenarios subscribe to ExitedSystem. If this mission is already the current
        // Mission.scenario, it counts as a continuation and the AcceptedMission event is not
        // thrown again; otherwise it becomes the current scenario.
        if (mission.isScenario) {
            Zigfrak.Sub(ZigEvent.ExitedSystem, mission.gameObject);

            if (Mission.scenario && Mission.scenario == mission) {
                Debug.Log("Info: Continuing Scenario \"" + mission.name + "\" at " + Time.realtimeSinceStartup);
                skipThrowEvent = true;
            } else {
                Debug.Log("Info: Beginning Scenario \"" + mission.name + "\" at " + Time.realtimeSinceStartup);
                Mission.scenario = mission;
            }
            InventoryUI.SetInspectMission(mission);
        } else if (item.involvesMission != null) {
            InventoryUI.SetInspectMission(mission);
        }

        if (mission.isMinigame) {
            Mission.minigame = mission;
        }

        // The event is thrown through ThrowDelayed, not at once, with no second object.
        if (!skipThrowEvent) { Zigfrak.ThrowDelayed(ZigEvent.AcceptedMission, mission.gameObject, null); }
        if (mission.missionState == MissionState.Completed) { InventoryUI.SetInspectMission(mission); }
        // The log is re-sorted with Item.Compare only when a mission was actually added, and
        // objectives are switched on so the new entry shows.
        if (missionWasAdded) { missions.Sort(Item.Compare); drawObjectives = true; }
        // The game pauses only when the option is on, the game is not already paused (timeScale
        // not 0) and the mission asks for it.
        if (Options.pauseOnMissionAdd && Time.timeScale != 0 && mission.pauseOnAdd) {
            Zigfrak.PauseGame();
            StatusConsole.Write("Mission Objectives Updated!");
            SubtitleConsole.Write("Mission Objectives Updated!");
        }
        return missionWasAdded;
    }

    public virtual bool RemoveMission(Mission mission)
    {
        return missions.Remove(mission);
    }

//
// Tokens:
// <% PLAYERNAME %>
// <% UPPERNAME %>
// <% COMMAND = "commandname" %>
// <% AXIS = "axisname" %>
//
    public static string ReplaceTokens(string text)
    {
        // Player-name tokens are replaced first. Key/value tokens are then found in the original
        // text and replaced in the result. Example: "Press <% COMMAND = "Boost" %>" with a primary
        // binding of LeftShift and no alternate becomes "Press «Boost» (LeftShift)". A key other
        // than COMMAND or AXIS is replaced by an empty string, so that token disappears from the
        // text.
        string res = text;
        res = System.Text.RegularExpressions.Regex.Replace(text, @"<%\s*PLAYERNAME\s*%>", Zigfrak.playerName);
        res = System.Text.RegularExpressions.Regex.Replace(res, @"<%\s*UPPERNAME\s*%>", Zigfrak.playerName.ToUpper());

        string replaceValue;
        foreach (System.Text.RegularExpressions.Match match in System.Text.RegularExpressions.Regex.Matches(text, @"<%\s*(.*?)\s*=\s*""(.*?)""\s*%>")) {
            string key = match.Groups[1].Value;
            string value = match.Groups[2].Value;
            replaceValue = string.Empty;
            List<string> keysToTest = new List<string>();

            switch (key) {
                case "COMMAND":
                    // COMMAND output always starts with the command name in guillemets. Bound keys
                    // are appended in parentheses only when at least one binding is not
                    // KeyCode.None.
                    replaceValue = "«"+value+"»";

                    if (InputManager.commandKeys.ContainsKey(value) && InputManager.commandKeys[value] != KeyCode.None) {
                        keysToTest.Add(InputManager.commandKeys[value].ToString());
                    }

                    if (InputManager.altCommandKeys.ContainsKey(value) && InputManager.altCommandKeys[value] != KeyCode.None) {
                        keysToTest.Add(InputManager.altCommandKeys[value].ToString());
                    }

                    if (keysToTest.Count != 0) {
                        replaceValue += " (" + string.Join(" or ", keysToTest.ToArray()) + ")";
                    }

                    break;
                case "AXIS":
                    // Enum.Parse throws an ArgumentException when the value is not an Axis member
                    // name, so AXIS tokens must spell the axis exactly as it is declared.
                    Axis axis = (Axis)System.Enum.Parse(typeof(Axis), value);

                    if (InputManager.keys.ContainsKey(axis) && InputManager.keys[axis] != KeyCode.None) {
                        keysToTest.Add("«"+InputManager.keys[axis]+"»");
                    }

                    if (InputManager.altKeys.ContainsKey(axis) && InputManager.altKeys[axis] != KeyCode.None) {
                        keysToTest.Add("«"+InputManager.altKeys[axis]+"»");
                    }

                    if (keysToTest.Count != 0) {
                        // AXIS output lists only the bound keys, each in guillemets, for example
                        // «W» or «UpArrow». With no binding the token is replaced by an empty
                        // string.
                        replaceValue = string.Join(" or ", keysToTest.ToArray());
                    }

                    break;
                default:
                    break;
            }

            keysToTest.Clear();
            keysToTest = null;
            res = System.Text.RegularExpressions.Regex.Replace(res, match.Value, replaceValue);
        }

        return res;
    }


    public static bool IsPlayerOnMission(Mission mission) {
        // Answers only for the player's inventory, and false whenever no game or player inventory
        // exists or the player holds no item named after the mission.
        if (!Zigfrak.game) { return false; }
        Inventory playerInventory = Zigfrak.playerInventory;
        if (!playerInventory) { return false; }
        // If it's not in there at all, don't go any further
        if (!playerInventory.GetItem(mission.name)) { return false; }

        // A scenario is actively playing, so we have the special cases...
        if (Mission.scenario) {
            // While a scenario is active, only the scenario itself or missions whose item involves
            // the scenario count, and nothing counts once the scenario has Completed or Failed.
            if (Mission.scenario.missionState == MissionState.Completed || Mission.scenario.missionState == MissionState.Failed) {
                return false;
            }

            // Easy case when we're looking at the Scenario itself
            if (Mission.scenario.name == mission.name) { return true; }

            // Is this mission related to the Scenario?
            Item item = mission.GetItem();
            if(item.involvesMission != null && item.involvesMission.name == Mission.scenario.name) { return true; }

            return false;
        }


        // With no scenario, the first log entry with the same name decides. It counts when it is
        // in its required area and neither Completed nor Failed. The break means later same-named
        // entries are never checked.
        for (int i = 0; i < playerInventory.missions.Count; i++) {
            if (!playerInventory.missions[i]) { continue; }
            Mission otherMission = playerInventory.missions[i];
            if (mission.name != otherMission.name) { continue; }

            if (!otherMission.InRequiredArea()) { break; }
            if (otherMission.missionState == MissionState.Completed || otherMission.missionState == MissionState.Failed) { break; }

            return true;
        }
        return false;
    }

    /// <summary>
    /// Full means the log holds missionSlotsCapacity entries or more, which makes _AddItem refuse
    /// further Mission-type items.
    /// </summary>
    public virtual bool IsMissionLogFull () { return missions.Count >= missionSlotsCapacity; }
    public virtual bool AddItem (GameObject gameObject) {
        Item item = gameObject.GetComponent<Item>();
        // Returns false when the object carries no Item component.
        return (item && AddItem(item));
    }
    public virtual bool RemoveItem (GameObject gameObject) {
        // A missing Item component reaches RemoveItem(Item) as null, which reports success.
        Item item = gameObject.GetComponent<Item>();
        return RemoveItem(item);
    }

    public virtual bool AddItem (Item item)
    {
        // Unity's overloaded equality also treats a destroyed component as null, so a destroyed
        // item or inventory is refused here.
        if (item == null || this == null) { return false; }

        // Don't reject a non-artifact mission, or ammo
        if (!item.involvesMission && item.type != ItemType.Ammo) {
            // The limit check prints its own warning. Items tied to a mission and all ammo skip
            // it, because _AddItem limits ammo through the ammo pool.
            if (HaveLimitForItem(item)) { return false; }
        }

        // Only units with a combat unit apply effects and powerups on arrival and recycle the
        // item. Inventories without one store these items like any other.
        if (combatUnit) {
            if (item.type == ItemType.Effect) {
                item.ApplyEffect(this, item.timeToLive);
                item.Recycle();
                return true;
            } else if (item.type == ItemType.Powerup) {
                item.SendMessage("Apply", this);
                item.Recycle();
                return true;
            }
        }

        // _AddItem returns true both for stored items and for items it converted and recycled,
        // such as resources, research, ammo, currency or deprecated items. The checks below tell
        // these cases apart.
        bool addedNewItem = this._AddItem(item);

        // NB: Don't try to autoequip ammo crates that replenished our ammo supply
        if (addedNewItem && item.type == ItemType.Ammo && this == Zigfrak.playerInventory) {
                return true;
        }

        // NB: Don't autoequip items which were just equipped
        if (addedNewItem && name != equippedInventoryName && item.inUseByPort) {
            return true;
        }

        // Any player-owned addition tells the pending template to refresh, presumably because the
        // held items may change what it needs.
        if (addedNewItem && InventoryUI.pendingTemplate && item && item.owner == Zigfrak.player) {
            InventoryUI.pendingTemplate.SetPending();
        }

        // An item whose GameObject is inactive is only reported: for the player or for items
        // flagged throwAddedEvent. It is not re-parented, put on the toolbar or auto-equipped.
        if (addedNewItem && !item.gameObject.activeSelf) {
            if (transform == Zigfrak.player || item.throwAddedEvent) { Zigfrak.Throw(ZigEvent.AddedItemToInventory, item.gameObject, gameObject); }
            return true;
        } else if (addedNewItem) {
            TakeOwnershipOfItem(item);

            if (transform == Zigfrak.player) {
                // Only the player's items flagged addToToolbar get a toolbar slot, and only when
                // CTime is not earlier than Zigfrak.startTime. There are three passes: keep an
                // active entry that already has the same name, else take the slot of the item
                // named by replaceToolbarItem, else take the first free slot.
                if (item.addToToolbar && !(item.CTime() < Zigfrak.startTime)) {
                    CommandToolbar toolbar = CommandToolbar.current;
                    if (toolbar) {
                        bool toolbarReplaced = false;

                        // If there's already a slot containing this item, don't mess with it
                        for (int i = 0; i < toolbar.items.Length; i++) {
                            Item toolbarItem = toolbar.items[i];
                            if (!toolbarItem || !toolbarItem.gameObject.activeInHierarchy) { continue; }
                            if (toolbarItem.name == item.name) {
                                toolbarReplaced = true;
                                break;
                            }
                        }

                        if (!toolbarReplaced && item.replaceToolbarItem) {
                            // Replace existing toolbar item, if any
                            for (int i = 0; i < toolbar.items.Length; i++) {
                                Item toolbarItem = toolbar.items[i];
                                if (toolbarItem && toolbarItem.name == item.replaceToolbarItem.name) {
                                    toolbar.AddAtIndex(item, i);
                                    toolbarReplaced = true;
                                    break;
                                }
                            }
                        }

                        if (!toolbarReplaced) {
                            // Find an empty slot...
                            for (int i = 0; i < toolbar.items.Length; i++) {
                                Item toolbarItem = toolbar.items[i];
                                if (!toolbarItem || (!toolbarItem.inUseByPort && !toolbarItem.gameObject.activeInHierarchy)) {
                                    toolbar.AddAtIndex(item, i);
                                    break;
                                }
                            }
                        }
                    }
                }

                // Templates that reach the player start learning in the production pipeline right
                // away.
                if (item.type == ItemType.Template) { ProductionPipeline.StartLearning(item); }

                // Grant starter item when a research category is up
                // NB: This only handles the starter item being added with a single point
                if (!reprovisioning && this != Zigfrak.game.playerStarterItems && item.isStarterItem && item.persistent && !SaveGame.isLoading && item.type != ItemType.Currency) {
                    if (item.requireResearchType == ResearchType.None || GetResearch(item.requireResearchType) >= item.requireResearchPoints) {
                        Item starterItem = Item.Spawn(item.name);
                        if (starterItem) {
                            if (Zigfrak.game.playerStarterItems.AddItem(starterItem)) {
                                SaveGame.SaveInventory(GhettoPrefs.current, Zigfrak.game.playerStarterItems, "starterItems", true);
                            } else {
                                starterItem.Recycle();
                            }
                        }
                    }
                }

                foreach (EventItemSpawner spawner in item.GetComponents<EventItemSpawner>()) {
                    // Registration
                    Zigfrak.Sub(spawner.eventName, spawner.gameObject);
                }

                // A mission-linked item moves the first same-named mission in the log from
                // Accepted to InProgress. Later same-named entries and other states are left
                // alone.
                if (item.involvesMission) {
                    foreach (Mission mission in missions) {
                        if (!mission) { continue; }
                        if (mission.name != item.involvesMission.name) { continue; }
                        if (mission.missionState == MissionState.Accepted) { mission.missionState = MissionState.InProgress; }
                        break;
                    }
                }
            }

            // Unlike the inactive-item branch above, this one runs after ownership and toolbar
            // handling, so listeners see a fully placed item.
            if (transform == Zigfrak.player || item.throwAddedEvent) { Zigfrak.Throw(ZigEvent.AddedItemToInventory, item.gameObject, gameObject); }

            // Auto-equip never runs inside the equipped child, and never for items that already
            // sit in a port.
            if (item != null && name != equippedInventoryName && !item.inUseByPort) {
                bool autoEquipped = false;

                if (item.type == ItemType.Cloak) {
                    // Slightly special case to make cloak more "sticky" and less fiddly
                    if (item.IsCooldownOver() && autoEquip) {
                        // A cloak goes straight to an empty cloak port when its cooldown is over
                        // and autoEquip is on. AutoEquip has no cloak case, so this is the only
                        // automatic route for cloaks.
                        if (combatUnit != null && combatUnit.cloakPort.item == null) {
                            EquipInPort(item, combatUnit.cloakPort.transform);
                            autoEquipped = true;
                        }
                    }
                }

                // Auto-equip waits out save loading and skips inactive items.
                if (!autoEquipped && item.gameObject.activeInHierarchy && !SaveGame.isLoading) {
                    AutoEquip(item);
                }
            }

            return true;
        }

        return false;
    }

    private bool _AddItem (Item item)
    {
        // The steps run in a fixed order, and each one can end the call: log capacity, deprecated
        // bonus, resource routing, research conversion, ammo, vendor ammo reset, deprecated
        // recycling, currency, stack merging, item limit, indexing, mission tracking, parenting,
        // messages, then sorting and periodic cleanup.
        if (!item) { return false; }
        if (item.type == ItemType.Mission && IsMissionLogFull()) { return false; }
        if (!this) { return false; }

        // Deprecated items in the player's inventory, bank or template store pay a voucher bonus
        // by quality plus their sell price through RewardCreditsInstead. Example: an Epic item
        // pays 6 vouchers. The item itself is recycled further down, at the second deprecated
        // check.
        if (item.isDeprecated) {
            if (this == Zigfrak.playerInventory || this == Zigfrak.game.playerBank || this == Zigfrak.game.playerTemplates) {
                int bonus = 0;
                switch (item.quality) {
                case ItemQuality.Budget:
                    bonus = 1;
                    break;
                case ItemQuality.Standard:
                    bonus = 2;
                    break;
                case ItemQuality.Superior:
                    bonus = 3;
                    break;
                case ItemQuality.Epic:
                    bonus = 6;
                    break;
                case ItemQuality.Legendary:
                    bonus = 12;
                    break;
                case ItemQuality.Opulent:
                    bonus = 25;
                    break;
                case ItemQuality.Nightmare:
                    bonus = 50;
                    break;
                default:
                    break;
                }
                if (bonus != 0) { Zigfrak.playerInventory.AddCredits(bonus, CurrencyType.Voucher); }
                RewardCreditsInstead(item);
            }
        }

        // Player always gets XP from killing the monsters, but if there's a tractor beam, etc, they don't get the resource
        if (transform == Zigfrak.player && item.type == ItemType.Resource) {
            // Resources reaching the player go to the unit whose damage produced them. If this
            // unit dealt it, the resources and XP are credited and the item is recycled. If
            // another unit dealt it, the item is forwarded to that unit's inventory. Without
            // damage or kill-count information the resource is refused.
            TakeDamage td = combatUnit.td;
            KillCount killCount = null;
            Inventory dealerInventory = null;

            if (td && td.dealerTD) {
                CombatUnit dealerCU = td.dealerTD.GetCombatUnit();
                if (dealerCU) {
                     killCount = dealerCU.kc;
                     dealerInventory = dealerCU.inventory;
                }
            }

            if (td && killCount) {
                if (td.dealer == transform) {
                    if (killCount) {
                        // XP scales with stack size but is capped at a thousandth of xpForLevel.
                        // Example: xpForLevel 10000 and 10 units give 10 × 10000 × 0.00005 = 5 XP
                        // under a cap of 10; 50 units would give 25, clamped to 10.
                        int xp = (int)Mathf.Clamp(item.stackIndex * killCount.xpForLevel * 0.00005f, 0, killCount.xpForLevel * 0.001f);
                        if (Camera.main) { CombatConsole.Write("+" + item.stackIndex + " " + item.resourceType, transform); }

                        dealerInventory.AddResource(item.resourceType, item.stackIndex, xp);

                        if (xp != 0) {
                            KillCount.squelchConsole = true;
                            killCount.AddMetric(Metric.Experience, xp);
                        }
                        item.Recycle();
                        return true;
                    }
                } else {
                    if (dealerInventory) { return dealerInventory.AddItem(item); }
                }
            }
            return false;
        }

        // Give the research points
        if (transform == Zigfrak.player && item.requireResearchType != ResearchType.None) {
            ResearchType rt = item.requireResearchType;
            
            // Only while the player's research in that category is below the item's requirement is
            // the item turned into points; otherwise it continues down and is stored. Example: a
            // requirement of 800 gives (int)(800 × 0.00375) = 3 points, and with xpForLevel 10000
            // the XP is (int)(10000 × 3 × 0.00005) = 1.
            if (GetResearch(rt) < item.requireResearchPoints) {
                int pts = (int)(item.requireResearchPoints * 0.00375f);
                if (Camera.main) { CombatConsole.Write("+" + pts + " " + rt, transform); }

                StatusConsole.Write("Converted to research points:", item);

                KillCount playerKC = Zigfrak.playerKC;
                int xp = (int)(playerKC.xpForLevel * pts * 0.00005f);
                Zigfrak.playerInventory.AddResearch(rt, pts, xp);

                if (xp > 0) {
                    KillCount.squelchConsole = true;
                    playerKC.AddMetric(Metric.Experience, xp);
                }
                item.Recycle();
            
                return true;
            }
        }

        // Ammo goes into a special slot
        if (item.type == ItemType.Ammo && transform == Zigfrak.player) {
            // Ammo for the player goes into the shared pool up to the type's limit, and any excess
            // is paid out as credits. Example with a limit of 500 and 450 held: a 30-charge crate
            // is added whole; a 100-charge crate adds 50, keeps 50 on the item and pays for those
            // through RewardCreditsInstead. At exactly 500 the whole crate is paid out.
            int currentAmmoCount = AmmoCount(item.ammoType);
            int ammoLimit = AmmoLimit(item.ammoType);
            Item ammoItem = Item.ItemForAmmoType(item.ammoType);

            if (ammoLimit == currentAmmoCount) {
                WriteItemLimitPhrase(ammoItem);
                RewardCreditsInstead(item);
            } else if (ammoLimit - currentAmmoCount >= item.stackIndex) {
                InventoryUI.WriteAddedCharges(item.stackIndex, ammoItem);
                AddAmmo(item.stackIndex, item.ammoType);
            } else {
                int chargesToAdd = ammoLimit - currentAmmoCount;
                InventoryUI.WriteAddedCharges(chargesToAdd, ammoItem);
                AddAmmo(chargesToAdd, item.ammoType);
                item.stackIndex -= chargesToAdd;

                WriteItemLimitPhrase(ammoItem);
                RewardCreditsInstead(item);
            }

            // The crate is recycled in every branch, so player ammo never occupies a slot.
            item.Recycle();
            return true;
        }

        // Stock vendor should always regenerate whatever is bought when it's resold
        if (isVendor && item.type == ItemType.Ammo) { item.stackIndex = item.originalStackIndex; }

        // Trade deprecated stuff for Salvage Operation vouchers...
        if (item.isDeprecated) {
            // Deprecated items reaching an inventory other than the player's, the bank or the
            // template store are recycled with no bonus.
            item.Recycle();
            return true;
        }

        // Currency goes into a special location...
        if (transform == Zigfrak.player && item.type == ItemType.Currency) {
            // Currency for the player goes to the kill-count balance through AddCredits and never
            // into a slot.
            AddCredits(item.stackIndex, item.currencyType);
            item.Recycle();
            return true;
        }

        // Records that part of the item merged into existing stacks, so that a later limit
        // rejection can still report success.
        bool addedCharges = false;

        // Let any discarded charges of this type get used up first
        if (!isVendor && item.IsCooldownOver() && !item.inUseByPort && item.stackIndex <= item.stackSize && name != equippedInventoryName) {
            List<Item> inventoryItems = GetItems(item.name);
            if (equippedInventory && item != Template.currentItem) {
                if (inventoryItems != null) {
                    List<Item> equippedItems = equippedInventory.GetItems(item.name);
                    if (equippedItems != null) {
                        foreach (Item i in equippedItems) {
                            inventoryItems.Add(i);
                        }
                    }
                } else {
                    inventoryItems = equippedInventory.GetItems(item.name);
                }
            }

            if (inventoryItems != null) {
                foreach (Item slot in inventoryItems) {
                    if (!slot) { continue; }
                    if (slot.stackSize == slot.stackIndex) { continue; }
                    int capacity = slot.stackSize - slot.stackIndex;

                    // A stack with room for the whole item absorbs it and the item is recycled. A
                    // stack with less room is topped up and the remainder moves on. Example: a
                    // stack of size 10 holding 7 has room for 3; an incoming 5 fills it to 10 and
                    // carries 2 to the next candidate.
                    if (capacity >= item.stackIndex) {
                        if (drawGUI && item.IsCooldownOver()) {
                            if (slot.type == ItemType.Cargo && slot.involvesMission) {
                                StatusConsole.Write(receivedMissionLootPhrase, slot);
                            } else if (slot.type == ItemType.Resource) {
                                StatusConsole.Write(collectedResourcePhrase, slot);
                            } else {
                                InventoryUI.WriteAddedCharges(item.stackIndex, slot);
                            }
                        }
                        slot.stackIndex += item.stackIndex;
                        item.Recycle();
                        return true;
                    } else if (capacity > 0) {
                        if (drawGUI && item.IsCooldownOver()) {
                            InventoryUI.WriteAddedCharges(capacity, slot);
                        }
                        item.stackIndex -= capacity;
                        slot.stackIndex = slot.stackSize;
                        addedCharges = true;
                    }

                    if (item.stackIndex == 0) {
                        item.Recycle();
                        return true;
                    }
                }
            }
        }

        // The limit is checked after merging, so charges already merged stay merged. The remainder
        // counts copies in the bank (player only), in the template store (player templates only),
        // equipped and held. When rejected after a partial merge, the leftover is recycled and the
        // call still returns true.
        if (name != equippedInventoryName) {
            int allDocksCount = 0;
            int bankCount = 0;
            if (transform == Zigfrak.player) {
                bankCount = Zigfrak.game.playerBank.GetItemCount(item.name);
                allDocksCount += bankCount;
            }

            int templateCount = 0;
            if (transform == Zigfrak.player && item.type == ItemType.Template) {
                templateCount = Zigfrak.game.playerTemplates.GetItemCount(item.name);
                allDocksCount += templateCount;
            }

            allDocksCount += equippedInventory.GetItemCount(item.name);
            allDocksCount += GetItemCount(item.name);

            if (RejectDueToItemLimit(item, allDocksCount, bankCount, templateCount)) {
                if (addedCharges) { item.Recycle(); }
                return addedCharges;
            }
        }

        // Track it in regular item slot...
        if (!slots.Contains(item)) {
            // The Contains check keeps an item that is added twice from appearing twice in the
            // slots list or the indexes.
            slots.Add(item);
            if (!indexedSlots.ContainsKey(item.name)) { indexedSlots[item.name] = new List<Item>(); }
            indexedSlots[item.name].Add(item);

            // Mission-linked items are also indexed under their mission's name, which
            // PurgeMissionItems relies on.
            if (item.involvesMission) {
                string missionName = item.involvesMission.name;
                if (!missionItems.ContainsKey(missionName)) { missionItems[missionName] = new List<Item>(); }
                missionItems[missionName].Add(item);
            }
        }

        // Track the mission itself...
        if (item.type == ItemType.Mission && transform == Zigfrak.player) {
            // A mission item reaching the player is checked against the player's history. A
            // non-repeatable mission the player already did is refused. A repeatable one needs its
            // repeatablePrereqs. Both then need the regular prereqs before AddMission accepts
            // them.
            Mission mission = item.MissionReference();
            KillCount playerKC = Zigfrak.playerKC;
            bool accept = true;

            if (playerKC.missionHistory.ContainsKey(mission.name)) {
                if (mission.isRepeatable) {
                    if (mission.repeatablePrereqs != null && mission.repeatablePrereqs.Length != 0) {
                        accept = MissionEndpoint.HavePrereqs(mission.repeatablePrereqs);
                    }
                } else {
                    StatusConsole.Write("You have already completed", Zigfrak.game.orange, item);
                    return false;
                }
            }

            if (accept && mission.prereqs != null && mission.prereqs.Length != 0) {
                accept = MissionEndpoint.HavePrereqs(mission.prereqs);
            }
            if (!accept) {
                StatusConsole.Write("You haven't completed prereqs for", Zigfrak.game.orange, item);
                return false;
            }

            // Ownership is taken before AddMission. IsComplete runs right after, so a mission
            // whose conditions already hold becomes Completed at once, and its hint is written
            // later by a coroutine.
            TakeOwnershipOfItem(item);
            AddMission(mission);

            mission.IsComplete(this);
            if (mission.missionState == MissionState.Completed && mission.completionHint != string.Empty) {
                mission.StartCoroutine(mission.WriteCompletionHintDelayed());
            }
        }

        // Items in the equipped child keep their parent, which is the port they are mounted in.
        if (name != equippedInventoryName) { item.transform.parent = transform; }
        // Messages appear only for inventories that draw a GUI once the game has started, and not
        // for hidden or locked items. Generic "Added" lines also wait out reprovisioning and
        // cooldown.
        if (drawGUI && Zigfrak.started && !item.hidden && !item.locked) {
            if (item.type == ItemType.Cargo && item.involvesMission) {
                StatusConsole.Write(receivedMissionLootPhrase, item);
            } else if (item.type == ItemType.Resource) {
                StatusConsole.Write(collectedResourcePhrase, item);
            } else if (item.type == ItemType.Powerup) {
                StatusConsole.Write("Powerup!", item);
            } else if (!reprovisioning && item.IsCooldownOver()) {
                StatusConsole.Write("Added " + item.type + ":", item);
            }
        }

        Sort();
        cleanupCounter++;
        // Runs on every 49th addition. The slots and missions lists are pruned in full, but the
        // two indexes only under this item's name, and empty index lists are deleted as in
        // RemoveItem.
        if (cleanupCounter > 48) {
            cleanupCounter = 0;
            slots.RemoveAll(Zigfrak.ObjectIsNull);
            if (indexedSlots.ContainsKey(item.name)) {
                indexedSlots[item.name].RemoveAll(Zigfrak.ObjectIsNull);
                if (indexedSlots[item.name].Count == 0) {
                    indexedSlots[item.name].Clear();
                    indexedSlots[item.name] = null;
                    indexedSlots.Remove(item.name);
                }
            }
            if (missionItems.ContainsKey(item.name)) {
                missionItems[item.name].RemoveAll(Zigfrak.ObjectIsNull);
                if (missionItems[item.name].Count == 0) {
                    missionItems[item.name].Clear();
                    missionItems[item.name] = null;
                    missionItems.Remove(item.name);
                }
            }
            missions.RemoveAll(Zigfrak.ObjectIsNull);
        }

        return true;
    }

    private bool RejectDueToItemLimit(Item item, int count, int bankCount, int templateCount)
    {
        // Rejects when the copies already counted reach the limit, because one more would exceed
        // it. Example: a limit of 3 with 3 counted rejects and 2 counted passes. A limit of 0
        // means unlimited, and the starter-item store caps any larger limit at 2.
        int limitBonus = item.itemLimit;

        // Starter items can only ever have a max of 2 if they get their dupes expanded
        if (Zigfrak.game != null && this == Zigfrak.game.playerStarterItems && limitBonus > 2) { limitBonus = 2; }

        if (limitBonus != 0 && count >= limitBonus) {
            if (drawGUI && Zigfrak.started && Zigfrak.player && !reprovisioning) {
                // ... print it out on top of the credits stuff ...
                WriteItemLimitPhrase(item);
                // The bank and template counts tell the player where the existing copies are. For
                // containers, an existing unlocked copy becomes useItem.
                if (bankCount == 1) {
                    StatusConsole.Write("There is 1 [" + item.name + "] in your bank.");
                } else if (bankCount != 0) {
                    StatusConsole.Write("There are " + bankCount + " [" + item.name + "] in your bank.");
                }
                if (templateCount != 0) {
                    StatusConsole.Write("Template is already known!", Zigfrak.game.orange, item);
                }
                if (item.type == ItemType.Container) {
                    Item existingItem = GetItem(item.name);
                    if (existingItem && !existingItem.locked) {
                        useItem = existingItem;
                    }
                }
            }
            return true;
        }
        return false;
    }

    private bool TakeOwnershipOfItem(Item item)
    {
        // Parents the item under this inventory at its origin with the default rotation.
        item.transform.parent = transform;
        item.transform.localPosition = Vector3.zero;
        item.transform.localRotation = defaultItemRotation;

        // Equipped items are owned by the parent unit and parent inventory. Items in an inventory
        // named "Player Bank" are owned by the player. Anything else is owned by this object.
        if (name == equippedInventoryName) {
            item.owner = transform.parent;
            item.ownerInventory = parentInventory;
        } else if (name == "Player Bank") {
            item.owner = Zigfrak.player;
            item.ownerInventory = Zigfrak.playerInventory;
        } else {
            item.owner = transform;
            item.ownerInventory = this;
        } 
        return true;
    }

    /// <summary>
    /// Runs _SlowUpdate every 2.5 seconds for as long as the coroutine lives. OnEnable starts it
    /// only on units with a combat unit.
    /// </summary>
    IEnumerator SlowUpdate () {
        while (true) {
            _SlowUpdate ();
            yield return new WaitForSeconds (2.5f);
        }
    }

    public virtual void OnEnable()
    {
        if (combatUnit) { StartCoroutine(SlowUpdate()); }
    }

    private void _SlowUpdate ()
    {
        if (!Zigfrak.game) { return; }

        if (drawGUI) {
            // The vendor flag holds only while docked to a target whose own inventory is a vendor
            // and whose faction does not hate this unit's faction. It is refreshed on each slow
            // tick for inventories that draw a GUI.
            dockedWithVendor = dock != null && dock.dockingState == DockingState.Docked && dock.targetDock != null && dock.targetDock.ta != null && dock.targetDock.ta.ReputationForFaction(dock.ta.faction) != Reputation.Hated && dock.targetDock.inventory.isVendor;
        }

        // Gunners need some delay to fully invoke shooting, etc...
        if (combatUnit && combatUnit.toggler && togglerTimer != 0 && togglerTimer > Time.time) {
            GunnerState gunnerState = combatUnit.toggler.gunnerState;
            if (gunnerState == GunnerState.Player) {
                combatUnit.toggler.SetGunsToPlayer (WeaponPortClass.None);
            } else if (gunnerState == GunnerState.Siege) {
                combatUnit.toggler.SetGunsToSiegeAI (WeaponPortClass.None);
            } else if (gunnerState == GunnerState.Single) {
                combatUnit.toggler.SetGunsToSingleAI (WeaponPortClass.None);
            }
        }
    }

    public virtual void OnEvent (RegistrarEvent @event)
    {
        // Both checks are needed: the first rejects a missing event object, the second a destroyed
        // one.
        if (!@event.obj1) { return; }
        GameObject receipt = @event.obj1;
        if (!receipt) { return; }

        Item item = receipt.GetComponent<Item>(); // performance critical
        // Only items owned by this unit are handled. The equipped child never subscribed, so this
        // always runs on the parent inventory.
        if (!item || item.owner != transform) { return; }
        if (@event.eventName == ZigEvent.EquippedItem) {
            // The item moves to the equipped child only when it was actually held here, so a
            // repeated equip event does nothing.
            if (RemoveItem(item)) {
                equippedInventory.AddItem(item);
                if (Zigfrak.started && !reprovisioning && transform == Zigfrak.player) {
                    StatusConsole.Write("Equipped " + item.type + ":", item);
                }

                // NB: Hacky, need to have them go through the test before firing
                togglerTimer = Time.time + 1.25f;
            }
        } else if (@event.eventName == ZigEvent.UnequippedItem) {
            // On unequip the item's last-used time is set and it is detached from its port. Armor
            // and overshields are recycled. Everything else goes back through AddItem, which may
            // merge it or auto-equip something.
            if (equippedInventory.RemoveItem(item)) {
                item.SetLastUsedTime(); // NB: Just a QoL improvement to avoid instant pop off of an item we just ejected
                item.inUseByPort = null;
                if (item.type == ItemType.Armor || item.type == ItemType.Overshield) {
                    item.Recycle();
                } else {
                    AddItem(item);
                }
            }
        }
    }

    public virtual bool RemoveItem (Item item)
    {
        // A null item reports success, so callers treat "nothing to remove" as removed.
        if (item == null) { return true; }
        string itemName = item.name;

        // Removing a mission item also drops its mission from the log, even if the item was not in
        // the slots.
        if (item.type == ItemType.Mission) {
            Mission mission = item.MissionReference();
            RemoveMission(mission);
        }

        // The return value reflects only membership in slots. Both indexes are cleaned either way,
        // and index lists that become empty are deleted so that ContainsKey stays meaningful.
        bool removed = slots.Remove(item);
        if (indexedSlots.ContainsKey(itemName)) {
            indexedSlots[itemName].Remove(item);
            if (indexedSlots[itemName].Count == 0) {
                indexedSlots[itemName].Clear();
                indexedSlots[itemName] = null;
                indexedSlots.Remove(itemName);
            }
        }
        if (missionItems.ContainsKey(itemName)) {
            missionItems[itemName].Remove(item);
            if (missionItems[itemName].Count == 0) {
                missionItems[itemName].Clear();
                missionItems[itemName] = null;
                missionItems.Remove(itemName);
            }
        }

        // The mission-name entry is cleaned as well, since _AddItem indexed the item under that
        // key.
        if (item.involvesMission) {
            string missionName = item.involvesMission.name;
            if (missionItems.ContainsKey(missionName) && missionItems[missionName].Contains(item)) {
                missionItems[missionName].Remove(item);
            }
        }

        // The item is unparented only while it is still a child of this inventory, so an item
        // already moved elsewhere keeps its new parent.
        if (removed) {
            if (item.transform.parent == transform) { item.transform.parent = null; }

            if (InventoryUI.pendingTemplate && item.owner == Zigfrak.player) {
                InventoryUI.pendingTemplate.SetPending();
            }

            // Leaving the equipped child stamps the last-used time. For the player's items it
            // reports "Depleted" when a stack ran out and "Unequipped" otherwise.
            if (name == equippedInventoryName) {
                item.SetLastUsedTime();
                if (item.owner == Zigfrak.player) {
                    if (item.stackSize != 0 && item.stackIndex == 0) {
                        StatusConsole.Write("Depleted " + item.type + ":", item);
                    } else {
                        StatusConsole.Write("Unequipped " + item.type + ":", item);
                    }
                }
            }
        }
        return removed;
    }

    public static bool BuyItem (Item item, Inventory sourceInventory, Inventory targetInventory)
    {
        // The checks run in order: limit, research, resources, credits. Resources are deducted as
        // each one is checked, and a later failure gives back resources already taken.
        if (targetInventory.HaveLimitForItem(item)) { return false; }

        // Calculate cost
        int credits = item.BuyCost();

        // The buyer's combat unit supplies the kill-count used for research and resources.
        // Research checks only compare; nothing is spent on them.
        KillCount kc = targetInventory.combatUnit.kc;
        Metric metric = default(Metric);
        if (item.requireResearchType != ResearchType.None) {
            if (!kc) {
                StatusConsole.Write("What the I didn't even");
                return false;
            }
            ResearchType researchType = item.requireResearchType;
            metric = MetricForResearchType(researchType);
            if (kc.GetMetric(metric) < item.requireResearchPoints) {
                StatusConsole.Write("You must conduct additional " + researchType + " research.");
                return false;
            }
        }

        // Check resource requirements...
        if (item.requireResourceTypes.Length != 0) { 
            if (!kc) {
                StatusConsole.Write("What the I didn't even");
                return false;
            }
            // Example of partial rollback: if the third required resource is short,
            // RestoreResources receives i = 2 and returns only the two amounts already deducted.
            for (int i = 0; i < item.requireResourceTypes.Length; i++) {
                ResourceType resourceType = item.requireResourceTypes[i];
                switch (resourceType) {
                    case ResourceType.Mineral:
                        metric = Metric.MineralResource;
                        break;
                    case ResourceType.Energy:
                        metric = Metric.EnergyResource;
                        break; 
                    case ResourceType.Exotic:
                        metric = Metric.ExoticResource;
                        break;
                    case ResourceType.Nuclear:
                        metric = Metric.NuclearResource;
                        break;
                    default:
                        break;
                }
                int currentQuantity = kc.GetMetric(metric);
                int itemQuantity = (int)item.ResourceCost(resourceType);
                if (currentQuantity < itemQuantity) {
                    StatusConsole.Write("You must gather additional " + resourceType + " resources.");
                    RestoreResources(item, kc, i);
                    return false;
                }
                kc.SetMetric(metric, currentQuantity - itemQuantity); // Deduct cost
            }
        }

        // A zero price skips DeductCredits, which would report failure for zero. A failed payment
        // returns every deducted resource.
        if (credits != 0 && !targetInventory.DeductCredits(credits, item.currencyType)) {
            StatusConsole.Write("You can't afford", item);
            RestoreResources(item, kc, item.requireResourceTypes.Length);
            return false;
        }

        Item buyingItem = null;

        // With limited vendor supply the vendor's own copy is sold. Otherwise a fresh copy is
        // spawned by originalName, ammo is set to its original stack, and mutators are copied and
        // applied so it matches the listed item.
        if (item.limitedVendorSupply) {
            buyingItem = item; // Traders can't afford to replenish their stock, so they're selling an existing one...
            sourceInventory.RemoveItem(buyingItem);
        } else {
            buyingItem = Item.Spawn(item.originalName);
            if (item.type == ItemType.Ammo) { buyingItem.stackIndex = buyingItem.originalStackIndex; }

            // If the source item was mutated in the client, mutate the item being bought the same way
            if (item.mutator || item.qualityMutator) {
                buyingItem.mutator = item.mutator;
                buyingItem.qualityMutator = item.qualityMutator;
                buyingItem.ApplyMutations();
            }
        }

        // If the buyer cannot take the item, credits and resources are refunded. A limited-supply
        // item goes back to the vendor; a spawned copy is recycled.
        if (!targetInventory.AddItem(buyingItem)) {
            targetInventory.RefundCredits(credits, item.currencyType);
            RestoreResources(item, kc, item.requireResourceTypes.Length);
            if (item.limitedVendorSupply) { sourceInventory.AddItem(buyingItem); } else { buyingItem.Recycle(); }
            return false;
        }

        return true;
    }

    private static void RestoreResources (Item item, KillCount kc, int count)
    {
        // Adds back the resource cost for the first count entries of requireResourceTypes. Unknown
        // resource types are skipped.
        for (int i = 0; i < count; i++) {
            ResourceType resourceType = item.requireResourceTypes[i];
            Metric metric;
            switch (resourceType) {
                case ResourceType.Mineral:
                    metric = Metric.MineralResource;
                    break;
                case ResourceType.Energy:
                    metric = Metric.EnergyResource;
                    break;
                case ResourceType.Exotic:
                    metric = Metric.ExoticResource;
                    break;
                case ResourceType.Nuclear:
                    metric = Metric.NuclearResource;
                    break;
                default:
                    continue;
            }
            kc.SetMetric(metric, kc.GetMetric(metric) + (int)item.ResourceCost(resourceType));
        }
    }

    public static bool BuybackItem (Item item, Inventory sourceInventory, Inventory targetInventory)
    {
        // Charges the item's sell price, not a buy price. The return value reports only whether
        // payment succeeded. If the buyer cannot take the item the price is refunded and the item
        // stays with the source.
        int price = item.SellPrice();
        if (!targetInventory.DeductCredits(price, item.currencyType)) {
            StatusConsole.Write("You can't afford to buy back", item);
            return false;
        }
        if (targetInventory.AddItem(item)) {
            sourceInventory.RemoveItem(item);
        } else {
            targetInventory.RefundCredits(price, item.currencyType);
        }
        return true;
    }

    public virtual void Reprovision ()
    {
        // The flag stays set while starter items are re-added. Each copy is spawned by name,
        // skipped if deprecated or gated by unmet research, and recycled if AddItem refuses it.
        reprovisioning = true;
        foreach (Item item in Zigfrak.game.playerStarterItems.slots) {
            if (!item) { continue; }
            if (!item.isStarterItem || item.isDeprecated) { continue; }
            if (item.requireResearchType != ResearchType.None && GetResearch(item.requireResearchType) < item.requireResearchPoints) { continue; }
            Item dupe = Item.Spawn(item.name);
            if (!AddItem(dupe)) { dupe.Recycle(); }
        }
        reprovisioning = false;
    }

    public virtual void ReplenishAmmo ()
    {
        // Each ammo type is handled once, however many ports use it.
        Dictionary<AmmoType, bool> dict = new Dictionary<AmmoType,bool>();
        foreach (WeaponPort weaponPort in weaponPorts) {
            if (weaponPort.item == null) { continue; }
            AmmoType requiredAmmoType = weaponPort.item.ammoType;
            if (dict.ContainsKey(requiredAmmoType)) { continue; }
            dict[requiredAmmoType] = true;

            int currentAmmo = AmmoCount(requiredAmmoType);
            int max = AmmoLimit(requiredAmmoType);
            int difference = max - currentAmmo;
            if (difference <= 0) { continue; }

            Item ammoItem = Item.ItemForAmmoType(requiredAmmoType);
            // The box price is scaled to the missing charges. Example: stackSize 1000, stackIndex
            // 100 and BuyCost 20 give a full-box price of 10 × 20 = 200; 250 missing charges then
            // cost (250 / 1000) × 200 = 50.
            int stackSize = (ammoItem.stackSize / ammoItem.stackIndex) * ammoItem.BuyCost(); // Figure out how much a full box is
            int cost = (int)((difference * 1f / ammoItem.stackSize) * 1f * stackSize); // Figure out how much it'll cost with a discount to fill up

            // A zero cost fills for free, since DeductCredits would reject a zero amount.
            if (cost == 0 || DeductCredits(cost, ammoItem.currencyType)) {
                StatusConsole.Write("Purchased " + string.Format(InventoryUI.numberFormat, difference) + " charges of", ammoItem);
                AddAmmo(difference, requiredAmmoType);
            } else {
                StatusConsole.Write("Need " + string.Format(InventoryUI.numberFormat, cost) + " " + ammoItem.currencyType + " Cr to replenish", Zigfrak.game.red, ammoItem);
            }
        }
    }

    public virtual void RepairItems(Inventory payer)
    {
        foreach (Item item in slots) {
            if (!item) { continue; }
            // Decay is the missing fraction of durability. Example: Durability() 70 gives 0.3, and
            // with a sell price of 300 the cost is (int)(0.3 × 300 × 0.333 + 1) = 30. Free items
            // repair at no cost.
            float decay = 1f - item.Durability() / 100f;
            if (decay > 0) {
                if (item.currencyType == CurrencyType.None || item.baseCost == 0) {
                    StatusConsole.Write("Repaired at no cost:", item);
                } else {
                    int cost = (int)((decay * item.SellPrice() * 0.333f) + 1);
                    // The payer must be the player's inventory, since DeductCredits refuses
                    // others. An item the payer cannot afford is skipped and the loop moves on.
                    if (!payer.DeductCredits(cost, item.currencyType)) {
                        StatusConsole.Write("Need " + string.Format(InventoryUI.numberFormat, cost) + " " + item.currencyType + " Cr to repair", Zigfrak.game.red, item);
                        continue;
                    }
                    StatusConsole.Write("Repaired for " + string.Format(InventoryUI.numberFormat, cost) + " " + item.currencyType + " Cr:", item);
                }
                item.durability = item.maxDurability;
            }
        }
    }

    public virtual void AutoSell(bool discomb)
    {
        List<Item> itemsToSell = new List<Item>();
        foreach (Item item in slots) {
            if (!item) { continue; }

            ItemQuality quality = item.DisplayQuality();
            // Keeps Cargo, Memento, Payload, Component, Pet and Toy items above Trash, non-Human
            // tech at Nightmare or better, and any non-persistent, hidden, Icosphere-priced or
            // worthless item. Others are kept when they are not underleveled and their quality is
            // above the autosell threshold.
            if (((item.type == ItemType.Cargo ||
                    item.type == ItemType.Memento ||
                    item.type == ItemType.Payload ||
                    item.type == ItemType.Component ||
                    item.type == ItemType.Pet ||
                    item.type == ItemType.Toy) && quality > ItemQuality.Trash) ||
                    (item.techType != TechType.Human && quality >= ItemQuality.Nightmare) ||
                    (!item.persistent || item.hidden || item.currencyType == CurrencyType.Icosphere || item.SellPrice() == 0 || (!item.IsUnderleveled() && quality > (ItemQuality)Options.autosellThreshold))) { continue; }

            itemsToSell.Add(item);
        }

        // Selling happens in a second loop because SellItem removes from slots, and changing a
        // List during foreach over it throws.
        foreach (Item item in itemsToSell) {
            if (discomb && item.canDiscomb) {
                item.Discombobulate();
            } else {
                SellItem(item, this, null);
                StatusConsole.Write("(Bulk) Sold", item);
            }
        }
    }

    public static void LootAll(Inventory source, Inventory target) { LootAll(source, target, true); }
    public static void LootAll (Inventory source, Inventory target, bool skipHidden)
    {
        if (target.drawGUI) { StatusConsole.Write("Looting everything from " + source.name + "..."); }
        Item sourceItem = null;
        foreach (Item item in source.Slots()) {
            sourceItem = item;
            if (!sourceItem) { continue; }
            if (!sourceItem.isLootable) { continue; }
            if (skipHidden && sourceItem.hidden) { continue; }
            if (source.RemoveItem(sourceItem)) {
                sourceItem.ClearLastUsedTime();
                if (!target.AddItem(sourceItem)) {
                    target.RewardCreditsInstead(sourceItem);
                    sourceItem.Recycle();
                }
            }
        }
    }

    public static bool SellItem (Item item, Inventory sourceInventory, Inventory targetInventory)
    {
        // The seller gets the sell price, the item leaves the seller, and it lands in the pattern
        // buffer. The target inventory is not touched.
        if (item.SellPrice() == 0) {
            StatusConsole.Write("The vendor does not want that item.");
            return false;
        }

        sourceInventory.AddCredits(item.SellPrice(), item.currencyType);
        sourceInventory.RemoveItem(item);
        PatternBuffer.current.AddItem(item);
            
        return true;
    }

    public static bool GiveItem (Item item, Inventory sourceInventory, Inventory targetInventory)
    {
        // Starter items can never be given. Free, Trash or mission-linked items are refused by the
        // bank.
        if (item.isStarterItem) {
            if (sourceInventory == Zigfrak.playerInventory) { StatusConsole.Write("You can't give that item away!"); }
            return false;
        }

        if (item.baseCost == 0 || item.quality == ItemQuality.Trash || item.involvesMission) {
            if (targetInventory == Zigfrak.game.playerBank) {
                if (sourceInventory == Zigfrak.playerInventory) { StatusConsole.Write("The bank doesn't want", item); }
                return false;
            }
        }

        // The item is removed first and put back on every refusal path, so it is never left in
        // both inventories.
        sourceInventory.RemoveItem(item);

        // Items with loot targets go only to a unit with one of the listed names. On acceptance
        // they can mutate the unit, rename its inventory and change its faction, and a Freerunner
        // handover from the player also adds the unit as a pet.
        if (item.requireLootTargets != null && item.requireLootTargets.Length != 0) {
            bool acceptLoot = false;

            CombatUnit targetCombatUnit = targetInventory.combatUnit;

            if (targetCombatUnit) {
                foreach (string requiredLootTarget in item.requireLootTargets) {
                    if (requiredLootTarget == targetCombatUnit.name) {
                        acceptLoot = true;
                        break;
                    }
                }
            }

            if (!acceptLoot) {
                if (sourceInventory == Zigfrak.playerInventory) { StatusConsole.Write(targetInventory.name + " doesn't want", item); }
                sourceInventory.AddItem(item);
                return false;
            }

            if (item.changeOwnerMutator) { targetCombatUnit.Mutate(item.changeOwnerMutator); }
            if (item.changeOwnerName != string.Empty) { targetInventory.name = item.changeOwnerName; }
            if (item.changeOwnerFaction != Faction.None) {
                targetCombatUnit.SetFaction((int)item.changeOwnerFaction);
                if (sourceInventory == Zigfrak.playerInventory && item.changeOwnerFaction == Faction.Freerunner) {
                    Zigfrak.playerUnit.petController.AddPet(targetCombatUnit);
                }
            }
        }

        if (targetInventory.AddItem(item)) {
            Zigfrak.Throw(ZigEvent.GaveAwayItem, item.gameObject, targetInventory.gameObject);
            if (sourceInventory == Zigfrak.playerInventory) { StatusConsole.Write("Gave to " + targetInventory.name + ":", item); }
            return true;
        } else {
            if (sourceInventory == Zigfrak.playerInventory) { StatusConsole.Write(targetInventory.name + " can't take", item); }
            sourceInventory.AddItem(item);
            return false;
        }
    }

    public virtual void RewardCreditsInstead(Item item)
    {
        // Pays the item's sell price only when it has a base cost and a currency.
        if (item.baseCost != 0 && item.currencyType != CurrencyType.None) { AddCredits(item.SellPrice(), item.currencyType); }
    }

    public virtual void AddCredits (int amount, CurrencyType currencyType)
    {
        // Zero amounts and inventories other than the player's are ignored, so only the player's
        // kill-count balance changes.
        if (amount == 0) { return; }
        if (this != Zigfrak.playerInventory) { return; }
        Zigfrak.playerKC.AddCurrency(currencyType, amount);

        if (!drawGUI || reprovisioning) { return; }
        string label = Item.LabelForCurrencyType(currencyType);

        // For one unit the label loses its last character to become singular. Larger amounts go
        // through the buffered writer.
        if (amount == 1 && currencyType != CurrencyType.DarkMatter) { // Hack to emit "Icosphere" and not "Icospheres"
            label = label.Substring(0, label.Length - 1);
            StatusConsole.Write("Received 1 " + label, Item.CurrencyColor(currencyType));
        } else {
            StatusConsole.WriteBuffered("Received {0:N0} " + label, amount, null, Item.CurrencyColor(currencyType));
        }
    }

    public virtual void RefundCredits (int amount, CurrencyType currencyType)
    {
        // Mirrors AddCredits with "Refunded" wording.
        if (amount == 0) { return; }
        if (this != Zigfrak.playerInventory) { return; }
        Zigfrak.playerKC.AddCurrency(currencyType, amount);

        if (!drawGUI || reprovisioning) { return; }
        string label = Item.LabelForCurrencyType(currencyType);

        if (amount == 1 && currencyType != CurrencyType.DarkMatter) { // Hack to emit "Icosphere" and not "Icospheres"
            label = label.Substring(0, label.Length - 1);
            StatusConsole.Write("Refunded 1 " + label, Item.CurrencyColor(currencyType));
        } else {
            StatusConsole.WriteBuffered("Refunded {0:N0} " + label, amount, null, Item.CurrencyColor(currencyType));
        }
    }

    public virtual bool DeductCredits(int amount, CurrencyType currencyType)
    {
        // Zero returns false, which is why callers check for zero before calling. Non-player
        // inventories are refused with a logged error. True means the kill-count deduction
        // succeeded; note that a successful deduction with drawGUI off also returns false here.
        if (amount == 0) { return false; }

        if (this != Zigfrak.playerInventory) {
            Debug.LogError("BUG: Tried to deduct " + amount + " " + currencyType + " credits from a non-player inventory.");
            return false;
        }

        if (Zigfrak.playerKC.DeductCurrency(currencyType, amount) && drawGUI) {
            string label = Item.LabelForCurrencyType(currencyType);

            if (amount == 1 && currencyType != CurrencyType.DarkMatter) { // Hack to emit "Icosphere" and not "Icospheres"
                label = label.Substring(0, label.Length - 1);
                StatusConsole.Write("Spent 1 " + label, Zigfrak.game.orange);
            } else {
                StatusConsole.WriteBuffered("Spent {0:N0} " + label, amount, null, Zigfrak.game.orange);
            }
            return true;
        }
        return false;
    }

    public static bool InfiniteAmmo(AmmoType ammoType)
    {
        // Ammo is unlimited when the active scenario says so, when stickyWeapons is on, or when
        // the type itself is infinite.
        return (Mission.scenario != null && Mission.scenario.infiniteAmmo) || Zigfrak.game.cameraController.stickyWeapons || Item.IsInfiniteAmmoType(ammoType);
    }

    public static int AmmoCount (AmmoType ammoType)
    {
        // Infinite types report a full pool, so limit and auto-equip checks pass.
        if (InfiniteAmmo(ammoType)) { return AmmoLimit(ammoType); }
        return Inventory.ammo.ContainsKey(ammoType) ? Inventory.ammo[ammoType] : 0;
    }

    public static void AddAmmo (int amount, AmmoType ammoType)
    {
        // Infinite types never change the pool, and zero amounts are ignored.
        if (InfiniteAmmo(ammoType)) { return; }
        if (amount == 0) { return; }
        if (!Inventory.ammo.ContainsKey(ammoType)) { Inventory.ammo[ammoType] = 0; }
        Inventory.ammo[ammoType] += amount;
    }
    public static int AmmoLimit (AmmoType ammoType)
    {
        Item ammoItem = Item.ItemForAmmoType(ammoType);
        // The limit is the stack size of the item for that ammo type, or 1 when no such item
        // exists.
        return ammoItem == null ? 1 : ammoItem.stackSize;
    }

    public virtual void UnequipAllItems ()
    {
        // Only a parent inventory unequips. Each Unequip throws UnequippedItem, which OnEvent
        // handles by returning the item to the slots.
        if (name == equippedInventoryName) { return; }

        if (weaponPorts!=null) {
            foreach (WeaponPort weaponPort in weaponPorts) {
                if (weaponPort.item) { Unequip (weaponPort.item); }
            }
        }
        if (engine && engine.itemInstance) { Unequip (engine.itemInstance); }
        if (jumpPort && jumpPort.item) { Unequip (jumpPort.item); }
        if (combatUnit && combatUnit.armorPort && combatUnit.armorPort.item) { Unequip (combatUnit.armorPort.item); }
        if (combatUnit && combatUnit.ShieldPort() && combatUnit.ShieldPort().item) { Unequip (combatUnit.ShieldPort().item); }
        if (combatUnit && combatUnit.cloakPort && combatUnit.cloakPort.item) { Unequip (combatUnit.cloakPort.item); }
        if (combatUnit && combatUnit.tractorPort && combatUnit.tractorPort.item) { Unequip (combatUnit.tractorPort.item); }
        if (combatUnit && combatUnit.disruptorPort && combatUnit.disruptorPort.item) { Unequip(combatUnit.disruptorPort.item); }
        if (combatUnit && combatUnit.drillPort && combatUnit.drillPort.item) { Unequip(combatUnit.drillPort.item); }
    }

    public virtual void UnequipUseItem()
    {
        // Clears useItem after unequipping it.
        Unequip(useItem);
        useItem = null;
    }

    public virtual Item FindReplacementForItem (Item item)
    {
        // Only the player's weapons, engines and shields have a search order; everything else
        // returns null.
        ItemSearchOrder searchOrder = ItemSearchOrder.None;

        // For player inventory unit, see what the player has in the way of replaceOrder settings
        if (this == Zigfrak.playerInventory) {
            if (item.type == ItemType.Weapon) { searchOrder = Options.replaceWeaponOrder; }
            if (item.type == ItemType.Engine) { searchOrder = Options.replaceEngineOrder; }
            if (item.type == ItemType.Shield) { searchOrder = Options.replaceShieldOrder; }
        }

        if (searchOrder == ItemSearchOrder.None) { return null; }

        Item replacingItemCandidate = null;
        int replacingItemCandidateDiff = 0;

        // Candidates share the type, are off cooldown, meet the level requirement, are not the
        // current template, and pass the option filters for damage type, ammo, drone or grenade
        // class and engine size. Diff is the old item's value minus the candidate's value: damage,
        // shield capacity or force.
        for (int i = 0; i < slots.Count; i++) {
            if (!slots[i]) { continue; }
            Item candidate = slots[i];
            if (candidate == item) { continue; }
            if (candidate.type != item.type) { continue; }

            if (!candidate.IsCooldownOver()) { continue; }
            if (!ItemMeetsLevelReq(candidate)) { continue; }

            // Don't replace the currently used template with something
            if (candidate == Template.currentItem) { continue; }

            // Quantify the amount of difference between the new item and the candidate
            int diff = 0;
            if (item.type == ItemType.Shield) {

                if (Options.sameShieldDamageType && item.GetDamageType() != DamageType.None && item.GetDamageType() != candidate.GetDamageType()) { continue; }

                Shield shield = item.GetComponent<Shield>();
                Shield candidateShield = candidate.GetComponent<Shield>();
                diff = shield.ShieldCapacity() - candidateShield.ShieldCapacity();

            } else if (item.type == ItemType.Weapon) {

                if (Options.sameWeaponAmmoType && item.ammoType != candidate.ammoType) {continue;}
                if (Options.sameWeaponDamageType && item.GetDamageType() != DamageType.None && item.GetDamageType() != candidate.GetDamageType()) {continue;}

                if (candidate.requirePortClass == WeaponPortClass.Drone && item.requirePortClass != WeaponPortClass.Drone) {continue;}
                if (candidate.requirePortClass != WeaponPortClass.Drone && item.requirePortClass == WeaponPortClass.Drone) {continue;}

                if (candidate.requirePortClass == WeaponPortClass.Grenade && item.requirePortClass != WeaponPortClass.Grenade) {continue;}
                if (candidate.requirePortClass != WeaponPortClass.Grenade && item.requirePortClass == WeaponPortClass.Grenade) {continue;}

                diff = item.Damage() - candidate.Damage();

            } else if (item.type == ItemType.Engine) {

                if(!ItemIsCorrectSize(candidate)) { continue; }

                diff = item.Force() - candidate.Force();

            }

            // Worked with an old damage of 50 and candidates at 30, 40, 60 and 70, giving diffs
            // 20, 10, -10 and -20. Worst picks 70 (most negative diff), NextWorst picks 60,
            // NextBest picks 40 and Best picks 30 (largest positive diff). Worst and Best start
            // from 0, so a diff of 0 is never chosen by them.
            switch (searchOrder) {
                case ItemSearchOrder.Worst:
                    if (diff < replacingItemCandidateDiff) {
                        replacingItemCandidateDiff = diff;
                        replacingItemCandidate = candidate;
                    }
                    break;
                case ItemSearchOrder.NextWorst:
                    if ((!replacingItemCandidate && diff <= 0) || (diff <= 0 && diff > replacingItemCandidateDiff)) {
                        replacingItemCandidateDiff = diff;
                        replacingItemCandidate = candidate;
                    }
                    break;
                case ItemSearchOrder.NextBest:
                    if ((!replacingItemCandidate && diff >= 0) || (diff >= 0 && diff < replacingItemCandidateDiff)) {
                        replacingItemCandidateDiff = diff;
                        replacingItemCandidate = candidate;
                    }
                    break;
                case ItemSearchOrder.Best:
                    if (diff > replacingItemCandidateDiff) {
                        replacingItemCandidateDiff = diff;
                        replacingItemCandidate = candidate;
                    }
                    break;
                default:
                    break;
            }
        }

        return replacingItemCandidate;
    }
    public virtual void AutoEquip (Item item)
    {
        // Requires a combat unit and autoEquip, unless the item forces it. The player's option
        // toggles can veto weapons, engines and shields.
        if (!combatUnit) {return;}
        if (!item) {return;}
        if (!autoEquip && !item.forceAutoEquip) {return;}

        // Player customizes eligible item types for auto-equipping
        if (this == Zigfrak.playerInventory) {
            if (item.type == ItemType.Weapon && !Options.autoEquipWeapon) {return;}
            if (item.type == ItemType.Engine && !Options.autoEquipEngine) {return;}
            if (item.type == ItemType.Shield && !Options.autoEquipShield) {return;}
        }

        // Useless when these conditions are present...
        if (!item.IsCooldownOver()) {return;}
        if (!ItemMeetsLevelReq(item)) {return;}
        // Only the player's inventory auto-equips hyperdrives.
        if (item.type == ItemType.Hyperdrive && this != Zigfrak.playerInventory) { return; }

        // Don't replace the currently used template with something
        if (item == Template.currentItem) { return; }
        if (item == Gunner.regeneratingItem) { return; }

        ItemType itemType = item.type;
        switch (itemType) {
        case ItemType.Armor:
            if (!combatUnit.armorPort) { return; }
            combatUnit.armorPort.Equip(item, this);
            break;
        case ItemType.Overshield:
            if (!combatUnit.armorPort) { return; }
            combatUnit.armorPort.Equip(item, this);
            break;
        case ItemType.Shield:
            if (!combatUnit.ShieldPort()) { return; }
            if (!combatUnit.ShieldPort().item) {
                combatUnit.ShieldPort().Equip(item, this);
            } else {
                Shield currentShield = combatUnit.ShieldPort().item.GetComponent<Shield>();
                Shield newShield = item.GetComponent<Shield>();
                // A shield replaces the current one only when its capacity is higher and, with
                // sameShieldDamageType on, the current shield has no damage type or the same one.
                if (currentShield.ShieldCapacity() < newShield.ShieldCapacity()) {
                    if (!Options.sameShieldDamageType || combatUnit.ShieldPort().item.GetDamageType() == DamageType.None || combatUnit.ShieldPort().item.GetDamageType() == item.GetDamageType()) { combatUnit.ShieldPort().Equip(item, this); }
                }
            }
            break;
        case ItemType.Weapon:
            if (weaponPorts == null || weaponPorts.Length == 0) { return; }
            // Weapons with no ammo left are never auto-equipped.
            if (AmmoCount(item.ammoType) == 0) { return; }

            TechType tc;
            WeaponPort devPort = (WeaponPort)weaponPorts[0];
            tc = devPort.techType;

            WeaponPort least = null;

            // First pass over the ports. It stops if the weapon is already mounted. Forced or
            // active-mission weapons take the first compatible port not already holding a
            // same-named weapon. Otherwise least ends up as the last empty compatible port.
            foreach (WeaponPort testPort in weaponPorts) {
                if (item == testPort.item) { return; }
                tc = testPort.techType;
                if (item.requirePortClass == WeaponPortClass.None || testPort.portClass == item.requirePortClass) {
                    if (Item.IsTechCompat(tc, item.techType)) {
                        if (item.forceAutoEquip || (item.involvesMission && IsPlayerOnMission(item.involvesMission))) {
                            if (testPort.item && testPort.item.name == item.name) { continue; }
                            EquipInPort(item, testPort.transform);
                            return;
                        }
                        if (testPort.item == null) {
                            least = testPort;
                        }
                    }
                }
            }

            // Damage is multiplied by miniCooldownLimit when it is above 1. Example: damage 10
            // with a limit of 3 compares as 30.
            int matchDamage = item.Damage();
            if (item.miniCooldownLimit > 1) { matchDamage *= item.miniCooldownLimit; }

            // With no empty port, any compatible port with a weaker weapon qualifies. least is
            // overwritten on each match, so the last qualifying port wins, not the weakest.
            if (least == null) {
                foreach (WeaponPort testPort in weaponPorts) {
                    if (testPort.item == null) { continue; }

                    int testDamage = testPort.item.Damage();
                    if (testPort.item.miniCooldownLimit > 1) { testDamage *= testPort.item.miniCooldownLimit; }

                    if (testDamage < matchDamage) {
                        if (!Options.sameWeaponDamageType || testPort.item.GetDamageType() == item.GetDamageType()) {
                            if (!Options.sameWeaponAmmoType || testPort.item.ammoType == item.ammoType) {
                                if (item.requirePortClass == WeaponPortClass.None || testPort.portClass == item.requirePortClass) {
                                    if (Item.IsTechCompat(testPort.techType, item.techType)) {
                                        least = testPort;
                                    }    
                                }    
                            }    
                        }    
                    }
                }
            }

            if (least != null) { EquipInPort(item, least.transform); }
            break;
        case ItemType.Engine:
            if (enginePorts == null || enginePorts.Length == 0) { return; }
            // Engines need the right size once owned. They replace the current engine only when it
            // is missing, or when the new one has more force and matches the engine's tech.
            if (item.owner && !ItemIsCorrectSize(item)) { return; }
            if (engine.itemInstance == null || (engine.itemInstance.Force() < item.Force() && Item.IsTechCompat(engine.techType, item.techType))) {
                EquipInPort(item, null);
            }
            break;
        case ItemType.Hyperdrive:
            if (jumpPort != null && Item.IsTechCompat(jumpPort.techType, item.techType)) {
                // A hyperdrive replaces the current one only when its quality is higher and its
                // tech is compatible.
                if (jumpPort.item == null || jumpPort.item.quality < item.quality) {
                    EquipInPort(item, jumpPort.transform);
                }
            }   
            break;
        case ItemType.Disruptor:
            // Disruptors, drills and tractors auto-equip only for the player. An occupied port
            // leads to a prompt instead.
            if (item.owner != Zigfrak.player) { return; }
            if (combatUnit.disruptorPort.item == null) { EquipInPort(item, combatUnit.disruptorPort.transform); }
            else InventoryUI.ShouldPromptToEquipItem(item);
            break;
        case ItemType.Drill:
            if (item.owner != Zigfrak.player) { return; }
            if (combatUnit.drillPort.item == null) { EquipInPort(item, combatUnit.drillPort.transform); }
            else InventoryUI.ShouldPromptToEquipItem(item);
            break;
        case ItemType.Tractor:
            if (item.owner != Zigfrak.player) { return; }
            if (combatUnit.tractorPort.item == null) { EquipInPort(item, combatUnit.tractorPort.transform); }
            else InventoryUI.ShouldPromptToEquipItem(item);
            break;
        case ItemType.Pet:
            // Pets take the first empty pet slot; when every slot is full nothing happens.
            foreach (ItemPort port in combatUnit.petSlots) {
                if (port.item == null) {
                    EquipInPort(item, port.transform);
                    break;
                }
            }
            break;
        default:
            break;
        }
    }

    public static bool ItemMeetsPlayerLevelReq (Item item)
    {
        // Without a player kill-count every item passes. Requirements of 1 or less always pass;
        // higher ones are compared with the player's Level metric.
        if (!Zigfrak.playerKC) { return true; }
        bool ok = false;
        if (item.requireLevel <= 1) {
            ok = true;
        } else if (item.requireLevel <= Zigfrak.playerKC.GetMetric (Metric.Level)) {
            ok = true;
        }
        return ok;
    }

    public virtual bool ItemMeetsLevelReq (Item item)
    {
        // Same rule as ItemMeetsPlayerLevelReq, but checked against this inventory's own
        // kill-count.
        if (!kc) { return true; }
        bool ok = false;
        if (item.requireLevel <= 1) {
            ok = true;
        } else if (item.requireLevel <= kc.GetMetric (Metric.Level)) {
            ok = true;
        }
        return ok;
    }

    public static bool ItemIsCorrectSize (Item item)
    {
        // Large items fit only non-small units and other items only small ones. The owner must
        // carry a CombatUnit; an item with no owner fails.
        if (item == null || item.owner == null) { return false; }
        CombatUnit cu = item.owner.GetComponent<CombatUnit>();
        if (item.isLarge && cu.type == UnitType.Small   ) { return false; }
        if(!item.isLarge && cu.type != UnitType.Small   ) { return false; }
        return true;
    }
    public virtual void EquipInPort (Item item, Transform port)
    {
        if (item == null) { return; }
        // Checked in order: area, then any existing port is released, then level, then engine
        // size. A failure writes a message when the GUI is drawn.
        if (!item.InRequiredArea()) {
            if (drawGUI) { 
                StatusConsole.Write("Wrong area for item:", Zigfrak.game.red, item);
                StatusConsole.Write("Requires area(s): " + string.Join(", ", item.requireAreas), Zigfrak.game.red);
            }
            return;
        }
        if (item.inUseByPort != null) {Unequip (item);}
        if (!ItemMeetsLevelReq (item)) {
            if (drawGUI) { item.IssueLevelWarning (); }
            return;
        }
        if (item.owner && item.type == ItemType.Engine && !ItemIsCorrectSize (item)) {
            if (drawGUI) { if (item.isLarge) { StatusConsole.Write(item.name + " requires large ship"); } else { StatusConsole.Write(item.name + " requires small ship"); } }
            return;
        }

        ItemType itemType = item.type;
        switch (itemType) {
        case ItemType.Weapon:
            // Weapons and pets go to the port whose transform matches the argument. Engines ignore
            // it. A hyperdrive requires it to be the jump port.
            foreach (WeaponPort candidatePort in weaponPorts) {
                if (candidatePort.transform != port.transform) {continue;}
                candidatePort.Equip (item, this);
                return;
            }
            break;
        case ItemType.Engine:
            engine.Equip (item);
            break;
        case ItemType.Hyperdrive:
            if (jumpPort.transform != port.transform) {return;}
            EquipJumpDrive.EquipInPortFromInventory(item, jumpPort, this);
            break;
        case ItemType.Armor:
            if (!combatUnit.armorPort) { return; }
            combatUnit.armorPort.Equip (item, this);
            break;
        case ItemType.Overshield:
            if (!combatUnit.armorPort) { return; }
            combatUnit.armorPort.Equip (item, this);
            break;
        case ItemType.Shield:
            if (!combatUnit.ShieldPort ()) { return; }
            combatUnit.ShieldPort ().Equip (item, this);
            break;
        case ItemType.Cloak:
            if (!combatUnit.cloakPort) { return; }
            combatUnit.cloakPort.Equip (item, this);
            break;
        case ItemType.Tractor:
            if (!combatUnit.tractorPort) { return; }
            combatUnit.tractorPort.Equip (item, this);
            break;
        case ItemType.Disruptor:
            if (!combatUnit.disruptorPort) { return; }
            combatUnit.disruptorPort.Equip(item, this);
            break;
        case ItemType.Drill:
            if (!combatUnit.drillPort) { return; }
            combatUnit.drillPort.Equip(item, this);
            break;
        case ItemType.Pet:
            foreach (ItemPort candidatePort in combatUnit.petSlots) {
                if (candidatePort.transform != port.transform) {continue;}
                candidatePort.Equip (item, this);
                break;
            }
            break;
        default:
            break;
        }
    }


    public virtual void Unequip (Item item)
    {
        WeaponPort wp = null;
        
        // The last-used time is stamped first, so cooldown-based checks see the unequip.
        item.SetLastUsedTime ();

        if (item.type == ItemType.Weapon) {
            foreach (WeaponPort testPort in weaponPorts) {if (testPort.item != item) {continue;} wp = testPort;break;} // we know which port to stop ourselves from using
            // A weapon found in no port only loses its inUseByPort link, and no UnequippedItem
            // event is thrown, so OnEvent does not move it.
            if (wp == null) {item.inUseByPort = null;return;} // We cannot unequip because it is no longer in a port
            wp.item = null;
            // The port's mounted weapon instance is destroyed; the item itself survives.
            Destroy (wp.instance.gameObject);
        } else if (item.type == ItemType.Engine) {
            if (engine.itemInstance == item) {
                engine.Unequip ();
                // Removing the active engine also resets the thrust states.
                VectorThrust vt = combatUnit.thrust;
                if (vt) { vt.ResetStates (); }
            }
        } else if (item.type == ItemType.Hyperdrive) { jumpPort.item = null;
        } else if (item.type == ItemType.Armor) { combatUnit.ClearArmorPortItem();
        } else if (item.type == ItemType.Overshield) { combatUnit.ClearArmorPortItem();
        } else if (item.type == ItemType.Shield) { combatUnit.ShieldPort ().item = null;
        } else if (item.type == ItemType.Cloak) { combatUnit.cloakPort.item = null;
        } else if (item.type == ItemType.Tractor) { combatUnit.tractorPort.item = null;
        } else if (item.type == ItemType.Disruptor) { combatUnit.disruptorPort.item = null;
        } else if (item.type == ItemType.Drill) { combatUnit.drillPort.item = null;
        } else if (item.type == ItemType.Pet) {
            foreach (ItemPort candidatePort in combatUnit.petSlots) {
                if (candidatePort.item != item) {continue;}
                candidatePort.item = null;
                combatUnit.petController.DespawnPetForItem(item);
                break;
            }
        }
        item.inUseByPort = null;

        // Unequipping a tractor, disruptor or drill deletes its saved prompt preference, so the
        // prompt can appear again.
        if (item.type == ItemType.Tractor || item.type == ItemType.Disruptor || item.type == ItemType.Drill) {
            string promptKey = InventoryUI.PromptActionKeyForItem(item);
            if (Options.prefs.HasKey(promptKey)) {
                Options.prefs.DeleteKey(promptKey);
                Options.prefs.Save();
            }
        }

        // This event lets the parent inventory's OnEvent move the item from the equipped child
        // back to the slots.
        Zigfrak.Throw (ZigEvent.UnequippedItem, item.gameObject, gameObject);
    }

    public virtual void AddResource (ResourceType resourceType, int amount, int xp)
    {
        if (!kc) {return;}
        // Mineral, Energy and Nuclear map to their metrics, and any other type counts as Exotic.
        Metric rsm = Metric.ExoticResource;
        if (resourceType == ResourceType.Mineral) {
            rsm = Metric.MineralResource;
        } else if (resourceType == ResourceType.Energy) {
            rsm = Metric.EnergyResource;
        } else if (resourceType == ResourceType.Nuclear) {
            rsm = Metric.NuclearResource;
        }
        if (xp == 0) {
            kc.AddMetric (rsm, amount);
        } else {
            KillCount.squelchConsole = true;
            kc.AddMetric (rsm, amount);
            // The regex splits the metric name at inner capitals, so MineralResource reads
            // "Mineral Resource".
            string resourceDescription = System.Text.RegularExpressions.Regex.Replace(rsm + string.Empty, @"(\B[A-Z])", " $1");
            // At the level cap the message shows the credits from TradeCreditsForXP for the amount
            // instead of XP.
            if (kc.GetMetric (Metric.Level) >= KillCount.levelCap) {
                int convertedCredits = KillCount.TradeCreditsForXP(amount);
                if (amount == 1) {
                    StatusConsole.Write("+" + amount + " " + resourceDescription + " (+" + string.Format(InventoryUI.numberFormat, convertedCredits) + " Credits)", Zigfrak.game.green);
                } else {
                    StatusConsole.WriteBuffered("+{0:N0} " + resourceDescription + "s (+{1:N0} Credits)", amount, convertedCredits, null, Zigfrak.game.green);
                }
            } else {
                if (amount == 1) {
                    StatusConsole.Write("+" + amount + " " + resourceDescription + " (+" + string.Format(InventoryUI.numberFormat, xp) + " XP)", Zigfrak.game.green);
                } else {
                    StatusConsole.WriteBuffered("+{0:N0} " + resourceDescription + "s (+{1:N0} XP)", amount, xp, null, StatusConsole.defaultColor);
                }
            }
        }
    }

    public static Metric MetricForResearchType(ResearchType researchType) {
        // Any research type other than Human, Xenoid or Guardian maps to the default Metric.
        Metric metric = default(Metric);
        switch (researchType) {
            case ResearchType.Human:
                metric = Metric.HumanResearch;
                break;
            case ResearchType.Xenoid:
                metric = Metric.XenoidResearch;
                break;
            case ResearchType.Guardian:
                metric = Metric.GuardianResearch;
                break;
            default:
                break;
        }
        return metric;
    }

    public static ResearchType ResearchTypeForTechType (TechType techType)
    {
        // Syndicate has no research category still, but maybe later?
        ResearchType researchType = default(ResearchType);
        // Hybrid tech maps to Xenoid research. Any unlisted tech gets the default research type.
        switch (techType) {
            case TechType.Human:
                researchType = ResearchType.Human;
                break;
            case TechType.Xenoid:
                researchType = ResearchType.Xenoid;
                break;
            case TechType.Hybrid:
                researchType = ResearchType.Xenoid;
                break;
            case TechType.Artifact:
                researchType = ResearchType.Guardian;
                break;
            default:
                break;
        }
        return researchType;
    }

    public virtual int GetResearch (ResearchType researchType) {
        // Returns 0 when there is no kill-count.
        if (!kc) {return 0;}
        Metric rst = MetricForResearchType (researchType);
        return kc.GetMetric (rst);
    }

    public virtual void AddResearch (ResearchType researchType, int amount, int xp) {
        // Adds points silently when xp is 0; otherwise writes a buffered line that shows XP, or
        // credits at the level cap.
        if (!kc) {return;}
        Metric rst = MetricForResearchType (researchType);
        if (xp == 0) {
            kc.AddMetric (rst, amount);
        } else {
            KillCount.squelchConsole = true;
            kc.AddMetric (rst, amount);
            string resourceDescription = System.Text.RegularExpressions.Regex.Replace(rst + string.Empty, @"(\B[A-Z])", " $1");
            if (kc.GetMetric (Metric.Level) >= KillCount.levelCap) {
                int convertedCredits = KillCount.TradeCreditsForXP(amount);
                StatusConsole.WriteBuffered("+{0:N0} " + resourceDescription + " (+{1:N0} Credits)", amount, convertedCredits, null, Zigfrak.game.green);
            } else {
                StatusConsole.WriteBuffered("+{0:N0} " + resourceDescription + " (+{1:N0} XP)", amount, xp, null, Zigfrak.game.green);
            }
        }
    }

    public virtual bool IsFull ()
    {
        // True at or above slotsCapacity; equipped items are not counted.
        return slots.Count >= slotsCapacity;
    }

    public virtual Pickup JettisonItem (Item item)
    {
        // Refused outside the required area or while docked. The player gets a message in each
        // case.
        if (!item.InRequiredArea()) {
            if (transform == Zigfrak.player) {
                string pfx = item.requireAreas.Length != 1 ? "Requires areas: " : "Requires area: ";
                StatusConsole.Write(pfx + string.Join(", ", item.requireAreas));
            }
            return null;
        }
        if (dock && dock.dockingState == DockingState.Docked) {
            if (transform == Zigfrak.player) {
                Zigfrak.PlayClip (Zigfrak.game.errorSound);
                StatusConsole.Write("You can't jettison items while docked.");
            }
            return null;
        }
        // The container appears 1250 units ahead, tinted halfway between the item's tint and gray,
        // and the item becomes its child.
        Transform jettison = Recycler.Activate(item.pickupContainer, transform.position + transform.forward * 1250, transform.rotation);
        if (jettison.GetComponent<Renderer>()) {
            jettison.GetComponent<Renderer>().material.color = (item.TintColor() + Color.gray) / 2;
        }
        jettison.name = item.name;
        jettison.parent = Gunner.projectiles;
        RemoveItem(item);
        item.owner = null;
        item.transform.parent = jettison;
        item.transform.localPosition = Vector3.zero;
        Pickup pickup = jettison.GetComponent<Pickup>();
        if (pickup) { pickup.item = item; }
        DeactivationTimer dtimer = pickup.GetComponent<DeactivationTimer>();
        // The lifetime comes from the timer's defaultTTL when one is set; otherwise it is between
        // 120 and 180 seconds.
        float ldur=0;
        if (dtimer != null && dtimer.defaultTTL != 0) {
            ldur = dtimer.defaultTTL;
        } else {
            ldur = (2 * 60) + Random.value * 60;
        }
        pickup.destroyTime = Time.time + ldur;
        Recycler.Deactivate(pickup.gameObject, ldur);
        jettison.GetComponent<Rigidbody>().velocity = GetComponent<Rigidbody>().velocity; // We carry the velocity of the source
        // The container inherits this unit's velocity and then gets a forward impulse.
        jettison.GetComponent<Rigidbody>().AddForce(transform.forward * 7500, ForceMode.Impulse);
        Zigfrak.PlayClip(Zigfrak.game.undockSound);
        Zigfrak.Throw(ZigEvent.JettisonedItem, item.gameObject, null);
        TargetAcquire ta = combatUnit.ta;
        // A combat timestamp and target registration keep the pickup targetable. Using a jump
        // drive recycles it.
        if (ta) {ta.combatTimer = Time.time;} // We want to be in a combat state so that the pickup can be seen
        TargetAcquire pickupTA = jettison.GetComponent<TargetAcquire>();
        if (pickupTA) { TargetAcquire.AddTarget(pickupTA); }
        if (transform == Zigfrak.player) {StatusConsole.Write ("Jettisoned item:", item);}
        DestroyOnEvent.Register(jettison.gameObject, ZigEvent.UsedJumpDrive, DestroyMethod.RecycleObject);
        return pickup;
    }

    public virtual Pickup JettisonAndInheritFaction (Item item)
    {
        Pickup pickup = JettisonItem(item);
        // Returns null when the jettison fails, the unit has no target-acquire, or the pickup has
        // none; otherwise the pickup takes this unit's faction.
        if (pickup == null) { return null; }
        if (combatUnit.ta == null) { return null; }
        TargetAcquire pickupTA = pickup.GetComponent<TargetAcquire>();
        if (pickupTA == null) { return null; }
        pickupTA.faction = combatUnit.ta.faction;
        return pickup;
    }

    public virtual void Clear ()
    {
        // Everything is unequipped first so ports release their items. Items are recycled, mission
        // objects destroyed, all collections emptied, and the child cleared the same way.
        UnequipAllItems ();

        for (int i = 0; i < slots.Count; ++i) {
            Item slot = slots[i];
            if (!slot) { continue; }
            slot.Recycle ();
            slots[i] = null;
        }

        for (int i = 0; i < missions.Count; ++i) {
            Mission slot = missions[i];
            if (!slot) { continue; }
            Destroy (slot.gameObject);
            missions[i] = null;
        }

        slots.Clear ();
        indexedSlots.Clear ();
        missionItems.Clear ();
        missions.Clear ();
        if (equippedInventory) { equippedInventory.Clear(); }
    }

    public virtual List<Mission> AvailableMissions()
    {
        List<Mission> availableMissions = new List<Mission>();

        // Only mission-giving inventories list anything. The player's current log is collected
        // first so missions already taken can be skipped.
        if (hasMissions) {
            Dictionary<string,bool> playerMissionDict = new Dictionary<string,bool>();

            foreach (Mission mission in Zigfrak.playerInventory.missions) {
                if (!mission) { continue; }
                playerMissionDict[mission.name] = true;
            }

            for (int i = 0; i < slots.Count; i++) {
                Item item = slots[i];
                if (!item) { continue; }
                // Filters are applied in order: level, registration, unfinished, ship fit, an
                // active scenario, history and repeatable prereqs, hidden when repeatable, already
                // in the log, then regular prereqs.
                if (item.type != ItemType.Mission) { continue; }
                if (!ItemMeetsPlayerLevelReq(item)) { continue; }
                Mission mission = item.MissionReference();

                if (mission.requiresRegistration && MasterMenu.hash == string.Empty) { continue; }

                // Hide unfinished missions
                if (mission.isUnfinished) { continue; }

                if (!mission.IsShipAppropriate(Zigfrak.playerDelegate)) { continue; }

                if (mission.isScenario && Mission.scenario) { continue; }

                Dictionary<string,bool> playerKCMissionHistory = Zigfrak.playerKC.missionHistory;
                bool reject = false;
                
                if (playerKCMissionHistory.ContainsKey(mission.name)) {
                    if (mission.isRepeatable) {
                        if (mission.repeatablePrereqs != null && mission.repeatablePrereqs.Length != 0) {
                            foreach (Mission repeatablePrereq in mission.repeatablePrereqs) {
                                if (!repeatablePrereq) { continue; }
                                if (!playerKCMissionHistory.ContainsKey(repeatablePrereq.name)) {
                                    reject = true;
                                    break;
                                }
                            }
                        }
                    } else {
                        reject = true;
                    }
                }

                if (reject) { continue; }

                if (mission.hiddenWhenRepeatable && playerKCMissionHistory.ContainsKey(item.name)) { continue; }

                if (playerMissionDict.ContainsKey(item.name)) { reject = true; }
                if (reject) { continue; }

                foreach (Mission prereqMission in mission.prereqs) {
                    if (!prereqMission) { continue; }
                    if (!playerKCMissionHistory.ContainsKey(prereqMission.name)) {
                        reject = true;
                        break;
                    }
                }

                if (reject) { continue; }
                availableMissions.Add(mission);
            }
            playerMissionDict.Clear();
        }
        return availableMissions;
    }

    public virtual List<Item> Slots ()
    {
        // Returns a copy, so callers such as LootAll can remove items while looping.
        return slots.GetRange(0, slots.Count);
    }

    public virtual bool HaveLimitForItem(Item item)
    {
        // Checks a single unit and prints the warning.
        return HaveLimitForItem(item, 1, true);
    }

    public virtual bool HaveLimitForItem(Item item, int quantity, bool printMessage)
    {
        bool rejected = false;
        // A limit of 0 means unlimited.
        if (item.itemLimit == 0) { return rejected; }

        int count = 0;// ...get a count of already-owned fungible items...
        // Stackable items are limited by charges. Example: stackSize 10 and itemLimit 3 give a cap
        // of 30; with 25 counted, a 10-charge item is rejected since 35 > 30. Each queued template
        // of the same name adds the incoming item's stackIndex to the count.
        if (item.stackSize > 1) {
            int stackLimit = 0;
            if (item.type == ItemType.Ammo && this == Zigfrak.playerInventory) {
                stackLimit = AmmoLimit(item.ammoType);
                count = AmmoCount(item.ammoType);
            } else {
                stackLimit = item.itemLimit * item.stackSize;
                count = GetChargesCountEverywhere(item.name);
            }
            foreach (Item projectItem in ProductionPipeline.items) {
                if (projectItem == null || projectItem.type != ItemType.Template) {continue;}
                if (projectItem.subItem.name == item.name) { count += item.stackIndex; }
            }

            // If it can't fit...
            if (count + item.stackIndex * quantity > stackLimit) { rejected = true; }
        } else {
            // Unstackable items are limited by count. Example: itemLimit 2 with 2 owned and
            // quantity 1 is rejected, since 3 > 2. Each queued template of the same name counts as
            // one copy.
            count = GetItemCountEverywhere(item.name);
            foreach (Item projectItem in ProductionPipeline.items) {
                if (projectItem == null || projectItem.type != ItemType.Template) {continue;}
                if (projectItem.subItem.name == item.name) { count += 1; }
            }

            // If it can't fit...
            if (count + quantity > item.itemLimit) { rejected = true; }
        }
        if (printMessage) {
            if (rejected && drawGUI && !reprovisioning) {
                // ... print it out on top of the credits stuff ...
                WriteItemLimitPhrase(item);
            }
        }
        return rejected;
    }

    public static void WriteItemLimitPhrase(Item item) {
        // Stackable items report the charge cap, which is the ammo limit for ammo. Other items
        // report their item limit.
        if (item.stackSize > 1) {
            int itemLimit = 0;
            if (item.type == ItemType.Ammo) {
                itemLimit = AmmoLimit(item.ammoType);
            } else {
                itemLimit = item.itemLimit * item.stackSize;
            }
            StatusConsole.Write("Can't exceed " + string.Format(InventoryUI.numberFormat, itemLimit) + " charges of", Zigfrak.game.yellow, item);
        } else {
            StatusConsole.Write(itemLimitPhrase + item.itemLimit, Zigfrak.game.yellow, item);
        }
    }

    public virtual void Sort ()
    {
        // Orders the slots with Item.Compare; _AddItem calls this after every addition that
        // reaches its end.
        slots.Sort(Item.Compare);
    }

    public virtual void Main ()
    {
    }
}
