using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's screens as plain lists, each drawn while its flag says so and closed by Cancel:
/// the command toolbar, inventory (items, templates, stats), equipped ports, the docked station
/// (missions, vendor, bank), mission dialogs, specs, commands, the production pipeline and pending
/// template, prompts and the save screen. Every button calls the game's own method for its action.
/// TakeControl adds it to the player's ship.
/// </summary>
[Serializable]
public class InventoryUI : MonoBehaviour
{
	[NonSerialized]
	public static InventoryUI current;
	[NonSerialized]
	public static InventoryContext inventoryContext;
	[NonSerialized]
	public static EquippedContext equippedContext;
	[NonSerialized]
	public static DockingContext dockingContext;
	/// <summary>The spec whose skill tree the specs screen shows.</summary>
	[NonSerialized]
	public static SkillType drawSpec;
	[NonSerialized]
	public static bool drawCommands, drawPipeline, drawSpecs, drawingAlternateToolbar;
	/// <summary>The capture and back-to-shipyard dialogs; while one is up, nothing else here draws.</summary>
	[NonSerialized]
	public static bool captureShip, escapeToShipyard;
	/// <summary>An equip prompt is up; acceptPrompt (the interact key) accepts it on the next update.</summary>
	[NonSerialized]
	public static bool havePrompt, acceptPrompt;
	/// <summary>Items are never dragged on this screen.</summary>
	[NonSerialized]
	public static bool isDragging;
	/// <summary>Set by Cancel: the pending template is dropped on the next update.</summary>
	[NonSerialized]
	public static bool unsetPendingTemplate;
	[NonSerialized]
	public static Template pendingTemplate;
	[NonSerialized]
	public static int pendingTemplateQuantity = 1;
	[NonSerialized]
	public static Vector2 pendingTemplateScrollPos, pipelineScrollPosition;
	[NonSerialized]
	public static string numberFormat = "{0:N0}";
	[NonSerialized]
	public static string templateLimitWarning;
	// The pending template's tables, filled by Template.SetPending.
	[NonSerialized]
	public static Dictionary<Template, int> pendingTemplatePrereqs = new Dictionary<Template, int>();
	[NonSerialized]
	public static Dictionary<Template, bool> pendingTemplateOverflow = new Dictionary<Template, bool>();
	[NonSerialized]
	public static Dictionary<Item, int> missingTemplateItems = new Dictionary<Item, int>();
	[NonSerialized]
	public static Dictionary<Item, int> havePendingTemplateItems = new Dictionary<Item, int>();
	[NonSerialized]
	public static Dictionary<Metric, int> pendingTemplateMetrics = new Dictionary<Metric, int>();
	[NonSerialized]
	public static Dictionary<Metric, int> missingMetrics = new Dictionary<Metric, int>();
	[NonSerialized]
	public static Dictionary<CurrencyType, int> pendingTemplateCurrency = new Dictionary<CurrencyType, int>();
	[NonSerialized]
	public static Dictionary<CurrencyType, int> missingCurrency = new Dictionary<CurrencyType, int>();
	[NonSerialized]
	static Mission pendingMission, inspectMission;
	[NonSerialized]
	static Item promptItem;
	[NonSerialized]
	static float promptTime;
	static readonly ItemType[] equipTypes = { ItemType.Weapon, ItemType.Engine, ItemType.Hyperdrive, ItemType.Armor, ItemType.Overshield, ItemType.Shield, ItemType.Cloak, ItemType.Tractor, ItemType.Disruptor, ItemType.Drill, ItemType.Pet };
	/// <summary>The command being placed on the toolbar.</summary>
	Item placing;
	/// <summary>The inventory of the unit the player is docked with, this frame.</summary>
	Inventory station;
	bool leaving;

	public virtual void Awake()
	{
		current = this;
		captureShip = escapeToShipyard = false;
	}

	public static void SetPendingMission(Mission mission) { pendingMission = mission; }
	public static Mission GetPendingMission() { return pendingMission; }
	public static void SetInspectMission(Mission mission) { inspectMission = mission; }
	public static Mission GetInspectMission() { return inspectMission; }

	/// <summary>The options key that remembers an accepted equip prompt; Inventory.Unequip deletes it.</summary>
	public static string PromptActionKeyForItem(Item item)
	{
		return "prompt." + item.name;
	}

	/// <summary>
	/// Asks to equip a tool whose port is taken; a tool the player accepted before is equipped at once.
	/// </summary>
	public static void ShouldPromptToEquipItem(Item item)
	{
		if (!item || item.inUseByPort) return;
		if (Options.prefs != null && Options.prefs.HasKey(PromptActionKeyForItem(item))) {
			Equip(item);
			return;
		}
		promptItem = item;
		promptTime = Time.time;
		havePrompt = true;
	}

	/// <summary>Seconds as "45s" or "2:05".</summary>
	public static string TimeRemainingLabel(float seconds)
	{
		int s = Mathf.CeilToInt(Mathf.Max(seconds, 0));
		return s < 60 ? s + "s" : s / 60 + ":" + (s % 60).ToString("00");
	}

	public static void WriteAddedCharges(int chargesToAdd, Item ammoItem)
	{
		StatusConsole.WriteBuffered("+{0:N0} charges of", chargesToAdd, ammoItem, StatusConsole.defaultColor);
	}

	/// <summary>
	/// What the interact key uses when nothing else is offered: the first unread document or
	/// unopened container the player carries.
	/// </summary>
	public static Item DefaultUseItem()
	{
		Inventory inv = Zigfrak.playerInventory;
		if (!inv || inv.slots == null) return null;
		foreach (Item item in inv.slots)
			if (item && item.unopened && !item.locked && !item.hidden && item.defaultUseAction != DefaultUseAction.Ignore && (item.type == ItemType.Document || item.type == ItemType.Container))
				return item;
		return null;
	}

	/// <summary>
	/// Uses an item: a document is read (shown for inspection), a container opened into the
	/// inventory through its loot tables, anything else used from its own inventory.
	/// </summary>
	public virtual void QuickUse(Item item)
	{
		if (!item) return;
		Inventory inv = item.ownerInventory ? item.ownerInventory : Zigfrak.playerInventory;
		if (item.type == ItemType.Document) {
			item.unopened = false;
			Inventory.inspectItem = item;
		} else if (item.type == ItemType.Container) {
			if (item.locked) return;
			item.unopened = false;
			foreach (LootTableSet set in item.GetComponents<LootTableSet>()) set.AddItemsToInventory(inv);
			inv.RemoveItem(item);
			item.Recycle();
		} else item.ConsumeFromInventory(inv);
	}

	/// <summary>Closes the vendor and bank windows (on undocking).</summary>
	public virtual void CloseVendorWindows()
	{
		if (Zigfrak.playerInventory) Zigfrak.playerInventory.dockedWithVendor = false;
	}

	/// <summary>
	/// Equips an item in its port; a weapon becomes the inventory's pending item, whose port the
	/// player picks.
	/// </summary>
	static void Equip(Item item)
	{
		Inventory inv = Zigfrak.playerInventory;
		Transform port = null;
		if (item.type == ItemType.Weapon) {
			inv.pendingItem = item;
			return;
		}
		if (item.type == ItemType.Hyperdrive) {
			if (!inv.jumpPort) return;
			port = inv.jumpPort.transform;
		}
		if (item.type == ItemType.Pet) {
			foreach (ItemPort p in inv.combatUnit.petSlots) if (!port && p && !p.item) port = p.transform;
			if (!port && inv.combatUnit.petSlots.Count != 0) port = inv.combatUnit.petSlots[0].transform;
			if (!port) return;
		}
		inv.EquipInPort(item, port);
	}

	void AnswerPrompt(bool accept)
	{
		havePrompt = false;
		if (accept && promptItem) {
			if (Options.prefs != null) {
				Options.prefs.SetBool(PromptActionKeyForItem(promptItem), true);
				Options.prefs.Save();
			}
			Equip(promptItem);
		}
		promptItem = null;
	}

	/// <summary>
	/// Takes an offered mission as MissionSelector does: a copy goes into the player's inventory and
	/// its briefing opens.
	/// </summary>
	static void AcceptMission(Mission offered)
	{
		pendingMission = null;
		Mission mission = Instantiate(offered);
		mission.name = offered.name;
		if (Zigfrak.playerInventory.AddItem(mission.ItemReference())) SetInspectMission(mission);
		else Destroy(mission.gameObject);
	}

	/// <summary>A mission can be handed in remotely, or while docked at an endpoint that offers it.</summary>
	bool CanHandIn(Mission mission)
	{
		if (mission.missionState != MissionState.Completed) return false;
		if (mission.remoteHandin) return true;
		MissionEndpoint endpoint = station ? station.GetComponent<MissionEndpoint>() : null;
		if (endpoint && endpoint.missions != null)
			foreach (Mission m in endpoint.missions) if (m && m.name == mission.name) return true;
		return false;
	}

	/// <summary>The disabled unit the player is docked with, when it may be captured (as its target label marks it).</summary>
	CombatUnit CaptureTarget()
	{
		CombatUnit unit = station ? station.combatUnit : null;
		KillCount kc = Zigfrak.playerKC;
		if (!unit || !unit.isCapturable || !unit.captureShip || !unit.td || !unit.td.IsUnitDisabled()) return null;
		if (unit.requireLevel > kc.GetMetric(Metric.Level) || unit.requireResearchPoints > kc.GetMetric(Metric.XenoidResearch)) return null;
		return CharacterMenu.shipyardMembers != null && CharacterMenu.shipyardMembers.ContainsKey(unit.captureShip.name) ? null : unit;
	}

	static string Price(int amount, CurrencyType currency)
	{
		return string.Format(numberFormat, amount) + " " + Item.LabelForCurrencyType(currency);
	}

	/// <summary>
	/// Drops the pending template when Cancel asked, answers the equip prompt (Cancel declines it),
	/// and uses a toolbar slot when its key is pressed.
	/// </summary>
	public virtual void Update()
	{
		if (unsetPendingTemplate) {
			pendingTemplate = null;
			unsetPendingTemplate = false;
		}
		if (havePrompt && Cancel.cancelTime > promptTime) AnswerPrompt(false);
		if (acceptPrompt) {
			acceptPrompt = false;
			if (havePrompt) AnswerPrompt(true);
		}
		CommandToolbar toolbar = CommandToolbar.current;
		if (current != this || !toolbar || !Zigfrak.playerInventory) return;
		for (int i = 0; i < toolbar.items.Length && i < InputManager.toolbarKeys.Count; i++)
			if (toolbar.items[i] && InputManager.toolbarKeys[i] != KeyCode.None && Input.GetKeyDown(InputManager.toolbarKeys[i]))
				QuickUse(toolbar.items[i]);
	}

	public virtual void OnGUI()
	{
		Inventory inv = Zigfrak.playerInventory;
		if (current != this || !inv || !inv.drawGUI) return;
		Dock dock = inv.dock;
		station = dock && dock.dockingState == DockingState.Docked && dock.targetDock ? dock.targetDock.inventory : null;
		if (!drawCommands) placing = null;
		GUILayout.BeginArea(new Rect(0, 0, Screen.width, Screen.height));
		if (captureShip || escapeToShipyard) DrawShipDialogs();
		else {
			DrawDialogs(inv);
			if (pendingTemplate) DrawTemplate(pendingTemplate);
			if (SaveGame.drawGUI) DrawSave();
			if (drawSpecs && Zigfrak.playerUnit) DrawSpecs(Zigfrak.playerUnit);
			if (drawCommands) DrawCommands();
			if (drawPipeline) DrawPipeline();
			if (station) DrawStation(inv);
			if (inv.drawInventory) DrawInventory(inv);
			if (inv.drawEquipped) DrawEquipped(inv);
			if (!Zigfrak.hideGUI) {
				if (inv.drawObjectives) DrawObjectives(inv);
				DrawToolbar();
			}
		}
		GUILayout.EndArea();
	}

	void DrawShipDialogs()
	{
		if (captureShip) {
			CombatUnit target = CaptureTarget();
			if (target) {
				GUILayout.Label("Capture " + target.name + "?");
				if (GUILayout.Button("Capture ship " + target.name)) {
					captureShip = false;
					Zigfrak.playerDock.SetUndocked();
					Zigfrak.playerUnit.Capture(target);
					return;
				}
			}
			if (GUILayout.Button("Leave it")) captureShip = false;
		}
		if (escapeToShipyard && !leaving) {
			GUILayout.Label("Return to the shipyard?");
			if (GUILayout.Button("Go to shipyard")) {
				// Position saved and time resumed as the Exit command does, but the ship-select scene is
				// added over the running game, so CharacterMenu switches ships without a reload.
				leaving = true;
				SaveGame.SavePrefs();
				Zigfrak.ResumeGame();
				Application.LoadLevelAdditiveAsync(2);
			} else if (GUILayout.Button("Stay here")) escapeToShipyard = false;
		}
	}

	/// <summary>The equip prompt, the pending item's port choice, a container to open, the inspected item and the mission dialogs.</summary>
	void DrawDialogs(Inventory inv)
	{
		if (havePrompt && promptItem) {
			GUILayout.Label("Equip " + promptItem.name + " in place of the tool in its port?");
			if (GUILayout.Button("Accept " + promptItem.name)) AnswerPrompt(true);
			else if (GUILayout.Button("Decline " + promptItem.name)) AnswerPrompt(false);
		}
		Item pending = inv.pendingItem;
		if (pending) {
			GUILayout.Label("Equip " + pending.name + ":");
			if (pending.type == ItemType.Weapon && inv.weaponPorts != null) {
				int n = 0;
				foreach (WeaponPort port in inv.weaponPorts)
					if (GUILayout.Button("Port " + ++n + ": " + (port.item ? port.item.name : "empty"))) inv.EquipInPort(pending, port.transform);
			} else if (GUILayout.Button("Equip " + pending.name)) {
				inv.pendingItem = null;
				Equip(pending);
			}
		}
		if (inv.useItem && GUILayout.Button("Open " + inv.useItem.name)) {
			Item use = inv.useItem;
			inv.useItem = null;
			QuickUse(use);
		}
		Item shown = Inventory.inspectItem;
		if (shown) {
			GUILayout.Label(shown.name + " (" + shown.DisplayQuality() + " " + shown.type + (shown.stackSize > 1 ? ", " + shown.stackIndex + " charges" : string.Empty) + ")");
			if (!string.IsNullOrEmpty(shown.description)) GUILayout.Label(shown.description);
			GUILayout.Label("Level " + shown.requireLevel + ", durability " + shown.Durability() + "%, cooldown " + shown.Cooldown() + "s" + (shown.type == ItemType.Weapon ? ", damage " + shown.Damage() : string.Empty) + ", sells for " + Price(shown.SellPrice(), shown.currencyType));
			if (shown.canDiscomb && shown.owner == Zigfrak.player && GUILayout.Button("Discombobulate " + shown.name)) {
				Inventory.inspectItem = null;
				ProductionPipeline.Add(shown);
			} else if (GUILayout.Button("Close " + shown.name)) Inventory.inspectItem = null;
		}
		Mission m = pendingMission;
		if (m) {
			GUILayout.Label("Mission offered: " + m.name);
			if (m.GetItem() && !string.IsNullOrEmpty(m.GetItem().description)) GUILayout.Label(Inventory.ReplaceTokens(m.GetItem().description));
			if (GUILayout.Button("Accept " + m.name)) AcceptMission(m);
			else if (GUILayout.Button("Decline " + m.name)) pendingMission = null;
		}
		m = inspectMission;
		if (m) {
			GUILayout.Label("Mission: " + m.name + " (" + m.missionState + ")");
			if (!string.IsNullOrEmpty(m.progressString)) GUILayout.Label(m.progressString);
			if (CanHandIn(m) && GUILayout.Button("Hand in " + m.name)) {
				inspectMission = null;
				MissionEndpoint.HandinMission(m);
			} else if (m.isAbortable && GUILayout.Button("Abandon " + m.name)) {
				inspectMission = null;
				m.AbortFromInventory(inv);
			} else if (GUILayout.Button("Close " + m.name)) inspectMission = null;
		}
	}

	/// <summary>The pending template: quantity (a text field), what else it needs made or lacks, and crafting.</summary>
	void DrawTemplate(Template template)
	{
		Item made = template.TemplateItem() ? template.TemplateItem().subItem : null;
		if (!made) return;
		GUILayout.Label("Craft " + made.name + " x" + pendingTemplateQuantity);
		int quantity;
		if (int.TryParse(GUILayout.TextField(pendingTemplateQuantity.ToString(), 4, "TextField"), out quantity) && quantity > 0 && quantity != pendingTemplateQuantity) {
			pendingTemplateQuantity = quantity;
			template.SetPending();
		}
		foreach (KeyValuePair<Template, int> pair in pendingTemplatePrereqs) GUILayout.Label("Also makes " + pair.Key.name + " x" + pair.Value);
		foreach (KeyValuePair<Item, int> pair in missingTemplateItems) GUILayout.Label("Missing " + pair.Key.name + " x" + pair.Value);
		foreach (KeyValuePair<Metric, int> pair in missingMetrics) GUILayout.Label("Missing " + pair.Key + " x" + pair.Value);
		foreach (KeyValuePair<CurrencyType, int> pair in missingCurrency) GUILayout.Label("Missing " + Price(pair.Value, pair.Key));
		if (templateLimitWarning != null && pendingTemplateOverflow.ContainsKey(template)) GUILayout.Label(templateLimitWarning);
		if (GUILayout.Button("Start crafting " + made.name)) {
			pendingTemplate = null;
			if (ProductionPipeline.queuePrereqs) {
				template.QueueRecursively(pendingTemplateQuantity);
				drawPipeline = true;
			} else for (int i = 0; i < pendingTemplateQuantity; i++) ProductionPipeline.Add(template.TemplateItem());
		}
	}

	/// <summary>The save screen (the Save command toggles it).</summary>
	void DrawSave()
	{
		GUILayout.Label("Save game");
		if (GUILayout.Button("Save now")) {
			SaveGame.drawGUI = false;
			SaveGame.SavePrefs();
			StartCoroutine(SaveGame.Save());
		} else if (GUILayout.Button("Close save")) SaveGame.drawGUI = false;
	}

	/// <summary>The specs, and the chosen spec's skills: learned, learnable, or locked (learning one says why not).</summary>
	void DrawSpecs(CombatUnit unit)
	{
		GUILayout.Label("Spec points: " + unit.kc.GetMetric(Metric.SpecPoint) + ", skill points: " + unit.kc.GetMetric(Metric.SkillPoint));
		foreach (SkillType spec in Enum.GetValues(typeof(SkillType)))
			if (spec != SkillType.None && GUILayout.Button("Spec " + spec + (unit.skillSlots.ContainsKey(spec) ? " (specced)" : string.Empty))) drawSpec = spec;
		if (drawSpec != SkillType.None)
			foreach (SkillSlot slot in Enum.GetValues(typeof(SkillSlot))) {
				Skill skill = Skills.GetSkill(drawSpec, slot);
				if (!skill) continue;
				string title = drawSpec + " " + slot + ": " + skill.Name();
				if (unit.HasSkillSlot(drawSpec, slot)) GUILayout.Label(title + " (learned)");
				else if (GUILayout.Button("Learn " + title + (unit.CanLearnSkill(drawSpec, slot, false) ? string.Empty : " (locked)"))) unit.LearnSkill(drawSpec, slot);
			}
		if (GUILayout.Button("Close specs")) {
			drawSpecs = false;
			Zigfrak.ResumeGame();
		}
	}

	/// <summary>The command items; one picked here goes on the toolbar slot clicked next.</summary>
	void DrawCommands()
	{
		if (!CommandConsole.current) return;
		foreach (Item item in CommandConsole.current.slots)
			if (item && !item.hidden && GUILayout.Button("Place " + item.name)) placing = item;
		if (placing) GUILayout.Label("Click a toolbar slot for " + placing.name);
	}

	void DrawPipeline()
	{
		Item making = ProductionPipeline.currentItem;
		if (making) GUILayout.Label("Making " + making.name + ", " + TimeRemainingLabel(ProductionPipeline.endTime - Time.realtimeSinceStartup) + " left");
		if (making && GUILayout.Button("Remove " + making.name)) ProductionPipeline.Remove(making);
		foreach (Item item in ProductionPipeline.items.ToArray())
			if (item && GUILayout.Button("Remove " + item.name)) ProductionPipeline.Remove(item);
		if (GUILayout.Button("Close pipeline")) drawPipeline = false;
	}

	/// <summary>The docked station: missions it offers, a capturable hulk, and vendor and bank trade.</summary>
	void DrawStation(Inventory inv)
	{
		foreach (Mission m in station.AvailableMissions())
			if (GUILayout.Button("Mission offer " + m.name)) SetPendingMission(m);
		if (CaptureTarget() && GUILayout.Button("Capture " + station.name)) captureShip = true;
		Inventory bank = Zigfrak.game.playerBank;
		if (station.isBank && bank)
			foreach (Item item in bank.Slots())
				if (item && GUILayout.Button("Withdraw " + item.name)) Inventory.GiveItem(item, bank, inv);
		if (!inv.dockedWithVendor) return;
		foreach (Item item in station.Slots())
			if (item && !item.hidden && item.type != ItemType.Mission && GUILayout.Button("Buy " + item.name + " (" + Price(item.BuyCost(), item.currencyType) + ")"))
				Inventory.BuyItem(item, station, inv);
		if (PatternBuffer.current)
			foreach (Item item in PatternBuffer.current.inventory.Slots())
				if (item && GUILayout.Button("Buy back " + item.name + " (" + Price(item.SellPrice(), item.currencyType) + ")"))
					Inventory.BuybackItem(item, PatternBuffer.current.inventory, inv);
		if (GUILayout.Button("Repair")) {
			inv.RepairItems(inv);
			inv.equippedInventory.RepairItems(inv);
		}
		if (GUILayout.Button("Replenish ammo")) inv.ReplenishAmmo();
	}

	void DrawInventory(Inventory inv)
	{
		KillCount kc = Zigfrak.playerKC;
		GUILayout.Label(inventoryContext + ", " + Price(kc.GetCurrency(CurrencyType.Trade), CurrencyType.Trade));
		if (inventoryContext == InventoryContext.Stats) {
			foreach (Metric metric in Enum.GetValues(typeof(Metric)))
				if (metric != Metric.None) GUILayout.Label(metric + ": " + string.Format(numberFormat, kc.GetMetric(metric)));
			foreach (CurrencyType currency in Enum.GetValues(typeof(CurrencyType)))
				if (currency != CurrencyType.None) GUILayout.Label(Price(kc.GetCurrency(currency), currency));
			// The shipyard has a choice only with two ships or more (CharacterMenu enters at once with one).
			if (CharacterMenu.shipyardMembers != null && CharacterMenu.shipyardMembers.Count > 1 && GUILayout.Button("Back to shipyard")) escapeToShipyard = true;
		} else if (inventoryContext == InventoryContext.Templates) {
			foreach (Item item in Zigfrak.game.playerTemplates.Slots())
				if (item && item.subItem && GUILayout.Button("Craft " + item.subItem.name)) QuickUse(item);
		} else {
			bool vendor = inv.dockedWithVendor && station;
			bool bank = station && station.isBank && Zigfrak.game.playerBank;
			foreach (Item item in inv.Slots()) {
				if (!item || item.hidden || item.type == ItemType.Mission) continue;
				string n = item.name;
				GUILayout.Label(n + ", level " + item.requireLevel + (item.stackSize > 1 ? ", " + item.stackIndex + " charges" : string.Empty));
				if (GUILayout.Button("Use " + n)) QuickUse(item);
				else if (Array.IndexOf(equipTypes, item.type) >= 0 && GUILayout.Button("Equip " + n)) Equip(item);
				else if (GUILayout.Button("Jettison " + n)) inv.JettisonItem(item);
				else if (GUILayout.Button("Inspect " + n)) Inventory.inspectItem = item;
				else if (vendor && GUILayout.Button("Sell " + n + " (" + Price(item.SellPrice(), item.currencyType) + ")")) Inventory.SellItem(item, inv, station);
				else if (bank && GUILayout.Button("Deposit " + n)) Inventory.GiveItem(item, inv, Zigfrak.game.playerBank);
				else continue;
				break;
			}
		}
	}

	void DrawEquipped(Inventory inv)
	{
		TakeDamage td = inv.combatUnit ? inv.combatUnit.td : null;
		if (td) GUILayout.Label("Hull " + (int)td.health + "/" + (int)td.maxHealth + ", shield " + (int)td.shield + "/" + (int)td.maxShield);
		for (int l = 1; l <= 2; l++) if (GUILayout.Button("Save loadout " + l)) Loadout.SaveLoadout(l);
		int n = 0;
		if (inv.weaponPorts != null)
			foreach (WeaponPort port in inv.weaponPorts) DrawPort(inv, "Weapon " + ++n, port.item);
		if (inv.engine) DrawPort(inv, "Engine", inv.engine.itemInstance);
		if (inv.jumpPort) DrawPort(inv, "Hyperdrive", inv.jumpPort.item);
		CombatUnit unit = inv.combatUnit;
		if (!unit) return;
		ItemPort[] ports = { unit.armorPort, unit.ShieldPort(), unit.cloakPort, unit.tractorPort, unit.disruptorPort, unit.drillPort };
		string[] names = { "Armor", "Shield", "Cloak", "Tractor", "Disruptor", "Drill" };
		for (int i = 0; i < ports.Length; i++) if (ports[i]) DrawPort(inv, names[i], ports[i].item);
		n = 0;
		foreach (ItemPort port in unit.petSlots) if (port) DrawPort(inv, "Pet " + ++n, port.item);
	}

	void DrawPort(Inventory inv, string port, Item item)
	{
		if (!item) GUILayout.Label(port + ": empty");
		else if (GUILayout.Button("Unequip " + item.name + " (" + port + ")")) inv.Unequip(item);
	}

	void DrawObjectives(Inventory inv)
	{
		foreach (Mission m in inv.missions.ToArray()) {
			if (!m) continue;
			MissionTimer timer = m.GetComponent<MissionTimer>();
			string state = m.missionState + (timer && timer.expires != 0 ? ", " + TimeRemainingLabel(timer.expires - Time.time) + " left" : string.Empty);
			if (GUILayout.Button("Objective " + m.name + " (" + state + ")" + (string.IsNullOrEmpty(m.progressString) ? string.Empty : ": " + m.progressString.Replace("\n", "; "))))
				SetInspectMission(m);
		}
	}

	/// <summary>
	/// The filled toolbar slots with their keys, the first row (the second too with the alternate
	/// toolbar); while a command is being placed, every slot.
	/// </summary>
	void DrawToolbar()
	{
		CommandToolbar toolbar = CommandToolbar.current;
		if (!toolbar) return;
		int count = placing ? toolbar.items.Length : Mathf.Min(toolbar.items.Length, drawingAlternateToolbar ? 24 : 12);
		for (int i = 0; i < count; i++) {
			Item item = toolbar.items[i];
			if (!placing && !item) continue;
			string key = i < InputManager.toolbarKeysAsStrings.Count ? InputManager.toolbarKeysAsStrings[i] : string.Empty;
			string state = !item ? " empty" : " " + item.name + (item.stackSize > 1 ? " x" + item.stackIndex : string.Empty) + (item.IsCooldownOver() ? string.Empty : " (" + TimeRemainingLabel(item.CooldownRemaining()) + ")");
			if (!GUILayout.Button((key != string.Empty ? key : "Slot " + (i + 1)) + state)) continue;
			if (placing) {
				toolbar.AddAtIndex(placing, i);
				placing = null;
			} else QuickUse(item);
			break;
		}
		foreach (Item effect in Zigfrak.playerInventory.effects)
			if (effect && effect.gameObject.activeInHierarchy && !effect.hidden)
				GUILayout.Label("Effect " + effect.name + (effect.stackIndex != 0 ? " x" + effect.stackIndex : string.Empty) + (effect.timeToLive != 0 ? " " + TimeRemainingLabel(effect.TimeToLive()) : string.Empty)
					+ (string.IsNullOrEmpty(effect.description) ? string.Empty : ": " + effect.description));
	}
}
