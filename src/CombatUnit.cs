/*
 * Builds, pools and hands over control of combat units. Spawn either reactivates a pooled unit
 * from UnitPrespawner or creates a new GameObject. A new unit gets mesh and physics copied from a
 * UnitProfile loaded through profilePaths, then damage, kill-count, targeting, inventory, dock,
 * port and movement components added in a set order. Mutate lays a UnitMutator's flags, name
 * changes, items, loot and random skills over that base, and vendor stations put off mutator items
 * until DelayedItemLoad. Recycle resets a unit to its profile state and returns it to the pool;
 * TakeControl, Capture and TransferControlTo point the static player references at a unit and move
 * transferrable items between inventories.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Boo.Lang.Runtime;

[Serializable]
public class CombatUnit : MonoBehaviour {
	/// <summary>
	/// Maps a unit name to a Resources path; LookupProfile loads the UnitProfile from that path,
	/// and a name missing here makes the non-pooled Spawn log a warning and return null.
	/// </summary>
	[NonSerialized] static public Dictionary<string, string> profilePaths = new Dictionary<string, string>();
	/// <summary>
	/// Sum of the player's gear qualities, clamped to 1..maxThreatLevel by
	/// RecalculatePlayerThreatLevel and read by ScaleUnitToThreatLevel.
	/// </summary>
	[NonSerialized] static public int playerThreatLevel = 1;
	[NonSerialized] static public int maxThreatLevel = 105;
	/// <summary>
	/// Port suffixes picked by index: index 0 gives "A" and index 25 gives "Z". Weapon ports count
	/// per port class and pet slots count from the first slot.
	/// </summary>
	[NonSerialized] static public string[] portLabels = new string[] { "A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N", "O", "P", "Q", "R", "S", "T", "U", "V", "W", "X", "Y", "Z" };
	public string profileName = string.Empty;
	public UnitProfile profile;
	public Guidance guidance;
	public Autopilot autopilot;
	public VectorThrust thrust;
	public TargetAcquire ta;
	public TakeDamage td;
	public KillCount kc;
	public Dock dock;
	public Inventory inventory;
	public MissionEndpoint endpoint;
	public AudioSource audioSource;
	public TargetToggler toggler;
	public UnitDisabler disabler;
	public ObeyGravity gravity;
	public PetController petController;
	public string originalName;
	public bool isCapturable;
	public UnitProfile captureShip;
	public Item captureItem;
	public ResearchType requireResearchType;
	public int requireResearchPoints;
	public int requireLevel;
	public TechType techType;
	public Texture2D thumbnail;
	public AudioClip ambientSound;
	public LazyLootTable[] lazyLootTables;
	/// <summary>
	/// Set by _Recycle; Spawn uses it to tell a pooled unit that was used before, whose inventory
	/// is emptied and refilled.
	/// </summary>
	public bool wasRecycled;
	public ItemPort armorPort;
	public ItemPort shieldPort;
	public ItemPort cloakPort;
	public ItemPort tractorPort;
	public ItemPort disruptorPort;
	public ItemPort drillPort;
	public List<ItemPort> petSlots = new List<ItemPort>();
	public bool isBoss = false;
	public UnitType type;
	/// <summary>
	/// True only while the AddItems coroutine runs; addedItems becomes true when it finishes, and
	/// _Recycle clears all three flags.
	/// </summary>
	public bool addingItems;
	public bool addedItems;
	/// <summary>
	/// Guards _AddMutatorItems so it adds a mutator's items at most once per spawn; DelayedItemLoad
	/// also sets it when there is no mutator.
	/// </summary>
	public bool addedMutatorItems;
	/// <summary>
	/// Last mutator passed to Mutate. DelayedItemLoad uses it to add the vendor items it put off;
	/// null means nothing is pending.
	/// </summary>
	private UnitMutator lastMutator;
	private float damageMultiplier = 1.0F;
	/// <summary>
	/// Time.time values after which the buff ends; 0 means no buff. GetDamageMultiplier and
	/// GetBerserk compare them with the current time.
	/// </summary>
	private float damageMultiplierExpires;
	private float berserkExpires;
	/// <summary>
	/// When true, GetBerserk returns true with no time limit; _Recycle resets it from the profile.
	/// </summary>
	public bool merciless;
	/// <summary>
	/// Bitmask of learned SkillSlot flags per spec, combined with |. A key being present means the
	/// unit is specced into that spec, even with an empty mask.
	/// </summary>
	public Dictionary<SkillType, SkillSlot> skillSlots = new Dictionary<SkillType, SkillSlot>();
	public HighlightingSystem.Highlighter hl;
	public UnityEngine.Transform armorPrefab;
	private MeshFilter filter;
	/// <summary>
	/// With no prespawner the unit is simply destroyed. Otherwise the reset runs as a coroutine on
	/// the game object, because _Recycle deactivates this unit, and Unity stops coroutines owned by
	/// behaviours on an inactive GameObject.
	/// </summary>
	public virtual void Recycle() {
		if (!UnitPrespawner.current) {
			Destroy(gameObject);
		}
		else {
			Zigfrak.game.StartCoroutine( _Recycle() );
		}
	}
	
	/// <summary>
	/// Puts the unit back into its just-spawned state from the profile, strips what Mutate and
	/// buffs added, deactivates it, and after one frame hands it to UnitPrespawner.AddUnit.
	/// </summary>
	private IEnumerator _Recycle() {
		Zigfrak.Throw(ZigEvent.RecycledUnit, gameObject, null);
		// Broadcasts ResetStates to every component on this GameObject; DontRequireReceiver keeps
		// it from logging an error when no component has that method.
		SendMessage("ResetStates", SendMessageOptions.DontRequireReceiver);
		wasRecycled = true;
		skillSlots.Clear();
		// The name may have been changed by a mutator prefix, suffix or replacement, or by
		// TakeControl.
		name = originalName;
		merciless = profile.merciless;
		// Repeats the targeting setup from _AddComponents. targetPref keeps its current value when
		// the profile's is None, unless autoAcquire is off, which forces None.
		ta.isDummy = profile.isDummy;
		ta.isImposter = profile.isImposter;
		ta.isStation = type == UnitType.Station;
		if (profile.targetPref != TargetPref.None) ta.targetPref = profile.targetPref;
		ta.targetType = profile.targetType;
		if (!profile.autoAcquire) {
			ta.autoAcquire = false;
			ta.targetPref = TargetPref.None;
		}
		ta.shortAttentionSpan = profile.shortAttentionSpan;
		ta.useDealerTarget = true;
		td.hasShieldPort = profile.hasShieldPort;
		td.hasShield = null;
		// Missions go back to the profile endpoint's array, or are emptied, which drops any
		// missions merged in by Mutate.
		var ep = profile.GetComponent<MissionEndpoint>();
		if (ep) endpoint.missions = ep.missions;
		else if (endpoint && endpoint.missions != null && endpoint.missions.Length > 0) endpoint.missions = new Mission[0]; // wipe it out
		ResetRigidbody();
		// Spawn adds the unit back with TargetAcquire.AddTarget when it comes out of the pool.
		TargetAcquire.RemoveTarget(ta);
		// Only MissionLoot flagged wasMutation, which Mutate adds, is removed and destroyed; loot
		// copied from the profile in _AddComponents stays. The matches are gathered first because
		// removing from a List inside its own foreach throws.
		if (inventory.missionLoot.Count > 0) {
			var purgeList = new List<MissionLoot>();
			foreach (var loot in inventory.missionLoot) {
				var l = loot as MissionLoot;
				if (!l || !l.wasMutation) continue;
				purgeList.Add(l);
			}
			foreach (var l in purgeList) {
				inventory.missionLoot.Remove(l);
				Destroy(l);
			}
			purgeList.Clear();
			purgeList = null;
		}
		addingItems = false;
		addedItems = false;
		addedMutatorItems = false;
		lastMutator = null;
		damageMultiplier = 1.0F;
		damageMultiplierExpires = 0;
		berserkExpires = 0;
		// Clear effects
		var effectsList = new List<Item>(inventory.effects);
		foreach (var item in effectsList) {
			if (item == null) continue;
			item.Recycle();
		}
		inventory.effects.Clear();
		hl.ConstantOff();
		// Deactivates first, waits one frame, and only then returns the unit to the pool.
		gameObject.SetActive(false);
		yield return null;
		UnitPrespawner.current.AddUnit(this);
	}
	
	/// <summary>
	/// The player unit is always destroyed; any other unit is passed to Zigfrak.DestroyWithMethod
	/// with RecycleUnit and the given delay.
	/// </summary>
	public virtual void Recycle(float time) {
		// do not recycle the player
		if (this == Zigfrak.playerUnit ) {
			Destroy(gameObject);
		}
		else {
			Zigfrak.DestroyWithMethod(gameObject, DestroyMethod.RecycleUnit, time);
		}
	}
	
	/// <summary>
	/// Tries the pool first. A pooled unit gets its level set; if it was recycled before, its
	/// inventory is emptied and refilled: AddItems runs as a coroutine on the prespawner, while
	/// engine items (not for stations) and weapon items are added at once and equipped. A unit that
	/// comes back falsy from the pool, or no prespawner at all, falls through to building a new
	/// unit.
	/// </summary>
	static public CombatUnit Spawn(string unitName, int level, bool withItems) {
		CombatUnit ret = null;
		if (UnitPrespawner.current) {
			ret = UnitPrespawner.current.Activate(unitName, withItems);
			if (ret) {
				ret.SetLevel(level);
				if (ret.wasRecycled) {
					ret.inventory.UnequipAllItems();
					ret.inventory.Clear();
					if (withItems) {
						UnitPrespawner.current.StartCoroutine(ret.AddItems());
						if (ret.type != UnitType.Station) ret._AddEngineItems();
						ret._AddWeaponItems();
						ret.EquipWeapons();
					}
				}
				TargetAcquire.AddTarget(ret.ta);
			}
		}
		if (!ret) ret = Spawn(unitName, false, level, withItems);
		return ret;		
	}
	
	/// <summary>
	/// The argument is cast to string, so a non-string value throws InvalidCastException; a known
	/// name loads the profile from its Resources path, and an unknown one gives null.
	/// </summary>
	static public UnitProfile LookupProfile(object unitName) {
		return profilePaths != null && profilePaths.ContainsKey((string)unitName) ? (UnitProfile)Resources.Load(profilePaths[(string)unitName], typeof(UnitProfile)) : null;
	}
	
	/// <summary>
	/// isModel builds a display-only unit through InitModel; otherwise Init adds the full set of
	/// combat components.
	/// </summary>
	static public CombatUnit Spawn(string unitName, bool isModel, int level, bool withItems) {
		var profile = LookupProfile(unitName);
		if (!profile) {
			Debug.LogWarning("Could not load profile named \"" + unitName + "\"");
			return null;
		}
		var go = new GameObject();
		var newUnit = go.AddComponent<CombatUnit>();
		newUnit.profile = profile;
		newUnit.type = profile.type;
		if (isModel) newUnit.InitModel(unitName);
		else newUnit.Init(unitName, level, withItems);
		return newUnit;
	}
	
	/// <summary>
	/// Spawns, mutates and adds every item listed on the mutator, then equips weapons. With delayed
	/// set it yields a frame around each item, which spreads vendor stock over many frames. An item
	/// the inventory refuses is recycled.
	/// </summary>
	private IEnumerator _AddMutatorItems(UnitMutator mutator, bool delayed) {
		if (addedMutatorItems) yield break;
		addedMutatorItems = true;
		Item instance = null;
		if (mutator.inventoryItems != null) {
			foreach (var item in mutator.inventoryItems) {
				instance = Item.Spawn(item.name);
				instance.owner = transform;
				instance.Mutate();
				if (delayed) yield return null;
				if (!inventory.AddItem(instance)) {
					if (delayed) yield return null;
					instance.Recycle();
				}
				else if (instance.gameObject.activeInHierarchy) {
					if (gameObject.activeInHierarchy) {
						instance.gameObject.SetActive(false);
						instance.gameObject.SetActive(true);
					} else {
						instance.gameObject.SetActive(false);
					}
				}
				if (delayed) yield return null;
			}
		}
		if (mutator.inventoryItemSets != null) {
			foreach (var itemSet in mutator.inventoryItemSets) {
				if (!itemSet) continue;
				foreach (var item in itemSet.Items()) {
					if (!item) continue;
					instance = Item.Spawn(item.name);
					instance.owner = transform;
					instance.Mutate();
					if (delayed) yield return null;
					if (inventory.AddItem(instance)) {
						// Items from item sets are only deactivated when the unit is inactive;
						// they are not cycled like the single items above.
						if (!gameObject.activeInHierarchy) instance.gameObject.SetActive(false);
					} else {
						instance.Recycle();
					}
					if (delayed) yield return null;
				}
			}
		}
		// Fills any empty weapon port with the weapons just added.
		EquipWeapons();
	}
	
		/// <summary>
		/// Each flag can only switch a feature on. A false or None field on the mutator leaves the
		/// unit's current value alone, so mutators build on the profile setup.
		/// </summary>
		public virtual void Mutate(UnitMutator mutator) {
			if (mutator == null) return;
			lastMutator = mutator;
			if (mutator.targetPref != TargetPref.None) ta.targetPref = mutator.targetPref;
			if (mutator.missionLootOnly) td.missionLootOnly = true;
			if (mutator.makeUnkillable) td.unkillable = true;
			if (mutator.makeNonTargetable) {
				ta.targetable = false;
				dock.wasTargetable = false;
			}
			if (mutator.makeDummy) ta.isDummy = true;
			if (mutator.makeImposter) ta.isImposter = true;
			if (mutator.makeCrippled) td.isCrippled = true;
			if (mutator.makeBoss) isBoss = true;
			if (mutator.makeMerciless) merciless = true;
			if (mutator.wreckPrefab != null) td.wreckPrefab = mutator.wreckPrefab;
			if (mutator.hasShieldPort) td.hasShieldPort = true;
			// replaceName wins over prefix and suffix. Otherwise they are joined with spaces, e.g.
			// prefix "Elite", name "Raider", suffix "Mk2" gives "Elite Raider Mk2".
			if (!string.IsNullOrEmpty(mutator.replaceName) && mutator.replaceName != string.Empty) name = mutator.replaceName;
			else {
				if (!string.IsNullOrEmpty(mutator.prefix) && mutator.prefix != string.Empty) name = mutator.prefix + " " + name;
				if (!string.IsNullOrEmpty(mutator.suffix) && mutator.suffix != string.Empty) name = name + " " + mutator.suffix;
			}
			// Vendor stations skip item loading here; DelayedItemLoad later runs _AddMutatorItems
			// with lastMutator.
			if (type == UnitType.Station && inventory.isVendor) {
				// delayed loot from mutator
				// we're going to add this in DelayedItemLoad()
			} else {
				StartCoroutine(_AddMutatorItems(mutator, false));
			}
			// Each copy is flagged wasMutation so _Recycle can remove it when the unit goes back
			// to the pool.
			foreach (var loot in mutator.GetComponents<MissionLoot>()) {
				var l = gameObject.AddComponent<MissionLoot>();
				l.items = loot.items;
				l.mission = loot.mission;
				l.magicallyLoot = loot.magicallyLoot;
				l.chance = loot.chance ;
				l.wasMutation = true;
				inventory.missionLoot.Add(l);
			}
			var newEndpoint = mutator.GetComponent<MissionEndpoint>();
			if (newEndpoint) {
				// The following bit of code is to deal with the configuration of Mission Givers, which are MissionEndpoints as well as Vendors.
				List<Mission> endpointList = null;
				// Merges the missions in order with no duplicates, e.g. existing [M1, M2] plus
				// mutator [M2, M3] gives [M1, M2, M3]. ToArray makes a new array, so the array
				// shared with the profile endpoint is not changed.
				if (endpoint.missions != null && endpoint.missions.Length > 0) endpointList = new List<Mission>(endpoint.missions);
				else endpointList = new List<Mission>();
				foreach (var newmission in newEndpoint.missions) {
					if (!endpointList.Contains(newmission)) endpointList.Add(newmission);
				}
				endpoint.missions = endpointList.ToArray();
			}
			// clearLazyLoot drops the current tables before any are appended; if the mutator has
			// none, the unit is left with null.
			if (mutator.clearLazyLoot) lazyLootTables = null;
			// Builds a new array holding the unit's tables first and then the mutator's.
			if (mutator.lazyLootTables != null && mutator.lazyLootTables.Length > 0) {
				var lazyLootTableList = new List<LazyLootTable>();
				LazyLootTable lltable = null;
				if (lazyLootTables != null) {
					foreach (var ll in lazyLootTables) {
						lltable = (LazyLootTable)ll;
						lazyLootTableList.Add(lltable);
					}
				}
				foreach (var ll in mutator.lazyLootTables) {
					lltable = (LazyLootTable)ll;
					lazyLootTableList.Add(lltable);
				}
				lazyLootTables = lazyLootTableList.ToArray();
			}
			if (mutator.skillType != SkillType.None) {
				// Getting random skill
				var skillSlotsList = new List<SkillSlot>((SkillSlot[])System.Enum.GetValues(typeof(SkillSlot))); // Converting list of enumeration values to list of skills
				skillSlotsList.Remove(SkillSlot.None); // removing "None" entry
				// Five draws with replacement, excluding None. Repeats merge in the mask, so the
				// spec gains one to five slots. Only skills whose effect has zero Cooldown are
				// applied at once.
				for (var i = 0; i < 5; i++) {
					var rSlot = skillSlotsList[UnityEngine.Random.Range(0, skillSlotsList.Count)];
					if (!skillSlots.ContainsKey(mutator.skillType)) skillSlots[mutator.skillType] = rSlot; // no skills in that specs, just setting the random one
					else skillSlots[mutator.skillType] |= rSlot; // adding skill to mask
					var skill = Skills.GetSkill(mutator.skillType, rSlot);
					if (skill.effect != null && skill.effect.Cooldown() == 0) skill.ApplyEffect(this);
				}
			}
		}
	
	/// <summary>
	/// Creates a child with identity local transform, so the port sits at the unit's origin and
	/// moves and scales with it.
	/// </summary>
	private ItemPort AddGenericItemPort(string portName) {
		var go = new GameObject();
		go.name = portName;
		go.transform.parent = transform;
		go.transform.localPosition = Vector3.zero;
		go.transform.localRotation = Quaternion.identity;
		go.transform.localScale = Vector3.one;
		return go.AddComponent<ItemPort>();
	}
	
	/// <summary>
	/// Order matters. Inventory and Dock are created before _AddComponents, which configures both.
	/// kc exists only after _AddComponents, so inventory.kc is assigned afterwards. Weapon ports
	/// exist before weapon items are added and equipped.
	/// </summary>
	public virtual void Init(string unitName, int level, bool withItems) {
		name = unitName;
		originalName = unitName;
		profileName = unitName;
		_CopyMeshFromProfile();
		_CopyPhysicsFromProfile();
		inventory = gameObject.AddComponent<Inventory>();
		inventory.combatUnit = this;
		dock = gameObject.AddComponent<Dock>();
		dock.SetCombatUnit(this);
		inventory.dock = dock;
		dock.inventory = inventory;
		if (type == UnitType.Station) dock.isStation = true;
		shieldPort = AddGenericItemPort("Main Shield Port");
		// The armor port is only created when the profile has an armorPrefab; RestoreEquippedItems
		// and RecalculatePlayerThreatLevel check it before use.
		if (profile.armorPrefab) armorPort = AddGenericItemPort("Armor/Overshield Port");
		cloakPort = AddGenericItemPort("Cloak Port");
		tractorPort = AddGenericItemPort("Tractor Port");
		disruptorPort = AddGenericItemPort("Disruptor Port");
		drillPort = AddGenericItemPort("Drill Port");
		_AddComponents(level, withItems);
		inventory.kc = kc;
		if (type != UnitType.Station) {
			_AddEnginePortsFromProfile();
			_AddEnginesFromProfile(withItems);
		}
		// Look for a pulsating texture on transparent/glass material, and add pulsate component to pulse the glass
		var endid = GetComponent<Renderer>().sharedMaterials.Length-1;
		// Needs at least two materials, and the last one must have a _TintColor property; its
		// color becomes the shield color.
		if (
			GetComponent<Renderer>().sharedMaterials.Length > 1
				&&
			GetComponent<Renderer>().sharedMaterials[endid].HasProperty("_TintColor")
		) {
			var pulse = gameObject.AddComponent<Pulsate>();
			td.shieldColor = GetComponent<Renderer>().sharedMaterials[endid].GetColor("_TintColor");
		}
		_AddWeaponPortsFromProfile();
		if (withItems) _AddWeaponItems();
		EquipWeapons();
		// Pet ports
		if (profile.fixedPetCount > 0) {
			petController = gameObject.AddComponent<PetController>();
			for (var i = 0; i < profile.fixedPetCount; i++) petSlots.Add(AddGenericItemPort("Pet " + portLabels[i]));
		}
		// Some extra preparation stuff
		inventory.jumpPort = gameObject.GetComponent<JumpDrivePort>();
		toggler = gameObject.AddComponent<TargetToggler>();
		if (profile.gunnerState == GunnerState.Siege) toggler.SetGunsToSiegeAI(WeaponPortClass.None);
		if (type != UnitType.Station) {
			autopilot = gameObject.AddComponent<Autopilot>();
			// Distance bounds for autopilot following; stations get no Autopilot at all.
			autopilot.minFollowDistance = 6000;
			autopilot.maxFollowDistance = 30000;
			autopilot.useAvoidance = profile.useAvoidance;
			autopilot.petController = petController;
			if (type == UnitType.Large) autopilot.SetIsLarge();
		}
		disabler = gameObject.AddComponent<UnitDisabler>();
		isBoss = profile.isBoss;
	}
	
	/// <summary>
	/// Builds a display-only model: mesh, Skinnable textures, Pulsate and the profile's modelScale,
	/// with no physics, inventory or combat components. The object is inactive while components are
	/// added and is reactivated afterwards.
	/// </summary>
	public virtual void InitModel(string unitName) {
		name = unitName;
		originalName = unitName;
		_CopyMeshFromProfile();
		gameObject.SetActive(false);
		var skin = gameObject.AddComponent<Skinnable>();
		skin.textures = profile.textureSet.textures;
		gameObject.AddComponent<Pulsate>();
		transform.localScale = profile.modelScale;
		gameObject.SetActive(true);
		gameObject.layer = 8; // we don't want particles or their renderers being affected by glow
	}
	
// Copy from profile
///////////////////////////////////////
	public virtual void _CopyMeshFromProfile() {
		// The profile's sharedMesh and sharedMaterials are assigned to this unit. localScale comes
		// from the profile here; InitModel later overrides it with modelScale.
		var pFilter = profile.GetComponent<MeshFilter>();
		gameObject.AddComponent<MeshFilter>();
		gameObject.AddComponent<MeshRenderer>();
		filter = GetComponent<MeshFilter>();
		filter.mesh = pFilter.sharedMesh;
		transform.localScale = profile.localScale;
		GetComponent<Renderer>().materials = profile.GetComponent<Renderer>().sharedMaterials;
	}
	
	/// <summary>
	/// Stations keep an exact convex MeshCollider unless the profile sets downgradeCollider. Every
	/// other case gets a BoxCollider sized like the profile's box when it has one, and keeps
	/// Unity's default box otherwise.
	/// </summary>
	public virtual void _CopyPhysicsFromProfile() {
		// Physics
		if (type == UnitType.Station && !profile.downgradeCollider) {
			var mesh = gameObject.AddComponent<MeshCollider>();
			mesh.convex = true;
		} else {
			var col = gameObject.AddComponent<BoxCollider>();
			var pcol = profile.GetComponent<BoxCollider>();
			if (pcol) {
				col.center = pcol.center;
				col.size = pcol.size;
			}
		}
		// The trigger flag is copied only when the profile has a Collider that is a trigger.
		if (profile.GetComponent<Collider>() && profile.GetComponent<Collider>().isTrigger) gameObject.GetComponent<Collider>().isTrigger = true;
		gameObject.AddComponent<Rigidbody>();
		ResetRigidbody();
	}
	
	/// <summary>
	/// Shared by creation and _Recycle, so a pooled unit regains its profile mass and drag. Small
	/// units get drag 0.425 and angular drag 0.25, Large units 4.25 and 0.5, and other types keep
	/// their current drag values. Stations are also made kinematic.
	/// </summary>
	private void ResetRigidbody() {
		GetComponent<Rigidbody>().mass = profile.mass;
		GetComponent<Rigidbody>().useGravity = false;
		GetComponent<Rigidbody>().freezeRotation = true;
		switch (type) {
			case UnitType.Small:
				GetComponent<Rigidbody>().drag = 0.425F;
				GetComponent<Rigidbody>().angularDrag = 0.25F;
				break;
			case UnitType.Large:
				GetComponent<Rigidbody>().drag = 4.25F;
				GetComponent<Rigidbody>().angularDrag = 0.5F;
				break;
		}
		if (type == UnitType.Station) GetComponent<Rigidbody>().isKinematic = true;
	}
	
	/// <summary>
	/// Fills the inventory in three steps. The immediate item sets are added within one frame; each
	/// LootTableSet on the profile adds items after its own frame wait; inventory item sets yield
	/// twice per item. this == null uses Unity's destroyed-object check to stop when the unit is
	/// destroyed between frames.
	/// </summary>
	public virtual IEnumerator AddItems() {
		addingItems = true;
		ItemSet itemSet = null;
		Item item = null;
		Item itemInstance = null;
		if (profile.immediateItemSets != null) {
			foreach (var i in profile.immediateItemSets) {
				itemSet = (ItemSet)i;
				if (itemSet == null) continue;
				foreach (var j in itemSet.Items()) {
					item = (Item)j;
					if (item == null) continue;
					PlaceboLoadingBar.Show();
					itemInstance = Item.Spawn(item.name);
					itemInstance.owner = transform;
					itemInstance.Mutate();
					// Inventory.reprovisioning is only raised for the player's unit and is lowered
					// at the end of the coroutine.
					if (transform == Zigfrak.player) Inventory.reprovisioning = true;
					// A successful add moves on to the next item; a refused one is recycled.
					if (inventory.AddItem(itemInstance)) continue;
					if (itemInstance != null) itemInstance.Recycle();
				}
			}
		}
		// Static Loot
		foreach (var loot in profile.GetComponents<LootTableSet>()) {
			yield return null;
			loot.AddItemsToInventory(inventory);
		}
		// Item sets
		yield return null;
		if (profile.inventoryItemSets != null) {
			foreach (var i in profile.inventoryItemSets) {
				itemSet = (ItemSet)i;
				if (itemSet == null) continue;
				foreach (var j in itemSet.Items()) {
					item = (Item)j;
					if (item == null) continue;
					if (this == null) yield break; // die if unit is gone
					PlaceboLoadingBar.Show();
					itemInstance = Item.Spawn(item.name);
					itemInstance.owner = transform;
					itemInstance.Mutate();
					yield return null;
					if (this == null) yield break; // die if unit is gone
					if (transform == Zigfrak.player) Inventory.reprovisioning = true;
					if (!inventory.AddItem(itemInstance)) {
						if (itemInstance != null) itemInstance.Recycle();
					}
					yield return null;
				}
			}
		}
		if (this == null) yield break; // die if unit is gone
		if (transform == Zigfrak.player) Inventory.reprovisioning = false;
		addedItems = true;
		addingItems = false;
		EquipWeapons();
		if (!gameObject.activeInHierarchy) gameObject.SetActive(false);
		PlaceboLoadingBar.Hide();
	}
	
	/// <summary>
	/// Copies profile metadata and adds the combat components while the GameObject is inactive. It
	/// is switched back on near the end, before SetFaction and SetLevel run.
	/// </summary>
	private void _AddComponents(int level, bool withItems) {
		isCapturable = profile.isCapturable;
		captureShip = profile.captureShip;
		captureItem = profile.captureItem;
		requireResearchType = profile.requireResearchType;
		requireResearchPoints = profile.requireResearchPoints;
		requireLevel = profile.requireLevel;
		techType = profile.techType;
		thumbnail = profile.thumbnail;
		ambientSound = profile.ambientSound;
		gameObject.SetActive(false);
		// TakeDamage
		td = gameObject.AddComponent<TakeDamage>();
		td.isCrippled = profile.isCrippled;
		td.wreckTTL = profile.wreckTTL;
		td.missionLootOnly = profile.missionLootOnly;
		td.baseHealth = profile.baseHealth;
		td.hasShieldPort = profile.hasShieldPort;
		// Units with a shield port start with zero base shield; without one the profile's
		// baseShield applies.
		if (td.hasShieldPort) td.baseShield = 0; else td.baseShield = profile.baseShield;
		td.bossTimer = profile.bossTimer;
		td.canBeDisabled = profile.canBeDisabled;
		if (profile.lootBoxPrefab != null) td.lootBoxPrefab = profile.lootBoxPrefab;
		if (profile.wreckPrefab != null) td.wreckPrefab = profile.wreckPrefab;
		if (profile.explosionPrefab != null) td.explosionPrefab = profile.explosionPrefab;
		else if (profile.explosionPrefabs != null && profile.explosionPrefabs.Length > 0) td.explosionPrefab = profile.explosionPrefabs[UnityEngine.Random.Range(0, profile.explosionPrefabs.Length)];
		td.SetCombatUnit(this);
		// KillCount
		kc = gameObject.AddComponent<KillCount>();
		kc.td = td;
		// Unit specific
		switch (type) {
			case UnitType.Station:
				var sr = gameObject.AddComponent<StationRotation>();
				sr.speed = -2.5F;
				break;
			default:
				guidance = gameObject.AddComponent<Guidance>();
				if (type == UnitType.Small) guidance.damping = 12.50F;
				else guidance.damping = 0.33333F;
				guidance.wantTurnAngle = 360;
				guidance.wantShotAngle = 10;
				if (type == UnitType.Large) guidance.IsLarge();
				break;
		}
		// TargetAcquire
		ta = gameObject.AddComponent<TargetAcquire>();
		ta.isDummy = profile.isDummy;
		ta.isImposter = profile.isImposter;
		ta.isStation = type == UnitType.Station;
		if (profile.targetPref != TargetPref.None) ta.targetPref = profile.targetPref;
		ta.targetType = profile.targetType;
		if (!profile.autoAcquire) {
			ta.autoAcquire = false;
			ta.targetPref = TargetPref.None;
		}
		ta.shortAttentionSpan = profile.shortAttentionSpan;
		ta.useDealerTarget = true;
		ta.SetCombatUnit(this);
		// Inventory
		inventory.Populate();
		inventory.dock = dock;
		inventory.isVendor = profile.isVendor;
		inventory.isBank = profile.isBank;
		inventory.hasMissions = profile.hasMissions;
		inventory.dialogOptions = profile.dialogOptions;
		inventory.dialogMissions = profile.dialogMissions;
		inventory.dialogPrereqs = profile.dialogPrereqs;
		inventory.dialogExclusionPrereqs = profile.dialogExclusionPrereqs;
		inventory.dialogSpawnItems = profile.dialogSpawnItems;
		// Hosted on the prespawner, or on the game when there is none, because this unit is inactive at this point.
		if (withItems) {
			if (UnitPrespawner.current) UnitPrespawner.current.StartCoroutine(AddItems());
			else Zigfrak.game.StartCoroutine(AddItems());
		}
		// jump drive..
		var jPort = gameObject.AddComponent<JumpDrivePort>();
		jPort.techType = profile.techType;
		// appropriate thrust values and textures and things from the thruster item set
		EngineProfile thrusterProfile = null;
		// The EngineProfile on the prefab of the thruster set's first item supplies the thrust
		// force and the explosion, wreck and finger fallbacks.
		if (profile.thrusterItemSet && profile.thrusterItemSet.items.Length > 0) thrusterProfile = profile.thrusterItemSet.items[0].prefab.GetComponent<EngineProfile>();
		if (thrusterProfile) {
			// On the Init path thrust has not been created yet; _AddEnginesFromProfile creates it
			// later and sets its force from the same EngineProfile.
			if (thrust) thrust.thrust = thrusterProfile.force;
			if (td) {
				// The thruster's explosion is used only when the profile has neither a single
				// explosion prefab nor an array of them.
				if (!profile.explosionPrefab) if (profile.explosionPrefabs == null || profile.explosionPrefabs.Length == 0) td.explosionPrefab = thrusterProfile.explosionPrefab;
				if (!profile.wreckPrefab) td.wreckPrefab = thrusterProfile.wreckPrefab;
				// Profile finger prefabs come first and the thruster's are appended; without
				// profile fingers the thruster's array is assigned as is.
				if (profile.fingerPrefabs != null) {
					var fingers = new List<Transform>(profile.fingerPrefabs);
					foreach (var f in thrusterProfile.fingerPrefabs) fingers.Add(f);
					td.fingerPrefabs = fingers.ToArray();
				}
				else td.fingerPrefabs = thrusterProfile.fingerPrefabs;
				td.numFingers = thrusterProfile.numFingers;
				// Explosion force and range grow with size: stations 250000/50000, Large
				// 125000/25000, everything else 50000/12500.
				switch (type) {
					case UnitType.Station:
						td.explosionForce = 250000;
						td.explosionRange = 50000;
						break;
					case UnitType.Large:
						td.explosionForce = 125000;
						td.explosionRange = 25000;
						break;
					default:
						td.explosionForce = 50000;
						td.explosionRange = 12500;
						break;
				}
			}
		}
		// missionloot
		foreach (var loot in profile.GetComponents<MissionLoot>()) {
			var l = gameObject.AddComponent<MissionLoot>();
			l.items = loot.items;
			l.mission = loot.mission;
			l.magicallyLoot = loot.magicallyLoot;
			l.chance = loot.chance;
			inventory.missionLoot.Add(l);
		}
		// initialize endpoint
		endpoint = gameObject.AddComponent<MissionEndpoint>();
		inventory.missionEndpoint = endpoint;
		var profilePoint = profile.GetComponent<MissionEndpoint>();
		// The endpoint shares the profile's missions array until Mutate replaces it with a merged
		// copy.
		if (profilePoint) endpoint.missions = profilePoint.missions;
		gameObject.SetActive(true);
		// Faction and level are set only after reactivation; SetLevel needs the KillCount added
		// above.
		SetFaction((int)profile.defaultFaction);
		SetLevel(level);
		hl = gameObject.AddComponent<HighlightingSystem.Highlighter>();
	}
	
	/// <summary>
	/// Adds the Engine and one EnginePort child per thruster position, named "Engine Port 1",
	/// "Engine Port 2", and so on. Each position is scaled per axis by localScale, e.g. (1, 2, 3)
	/// with scale (2, 2, 2) gives (2, 4, 6). It is set in world space before parenting, and setting
	/// Transform.parent keeps the world position.
	/// </summary>
	private void _AddEnginePortsFromProfile() {
		var engine = gameObject.AddComponent<Engine>();
		engine.techType = profile.techType;
		inventory.engine = engine;
		var enginePortsList = new List<EnginePort>();
		for (var i = 0; i < profile.thrusterPositions.Length; i++) {
			var pos = profile.thrusterPositions[i];
			var scaledPos = new Vector3(pos.x * profile.localScale.x, pos.y * profile.localScale.y, pos.z * profile.localScale.z);
			var go = new GameObject();
			go.transform.position = scaledPos;
			go.transform.rotation = Quaternion.identity;
			go.transform.name = "Engine Port " + (i + 1);
			go.transform.parent = transform;
			var enginePort = go.AddComponent<EnginePort>();
			enginePortsList.Add(enginePort);
		}
		inventory.enginePorts = enginePortsList.ToArray();
		enginePortsList.Clear();
	}
	
	/// <summary>
	/// Engine items are spawned without Mutate, unlike weapon and inventory items. A refused item
	/// is logged against this unit and recycled.
	/// </summary>
	private void _AddEngineItems() {
		if (!profile.thrusterItemSet) return;
		foreach (var item in profile.thrusterItemSet.Items()) {
			if (!item) continue;
			var instance = Item.Spawn(item.name);
			instance.owner = transform;
			if (!inventory.AddItem(instance)) {
				Debug.LogWarning("Could not add " + instance.name + " to " + name + " from item set " + profile.thrusterItemSet.name, transform);
				instance.Recycle();
			}
		}
	}
	
	private void _AddEnginesFromProfile(bool withItems) {
		thrust = gameObject.AddComponent<VectorThrust>();
		thrust.unit = this;
		if (profile.thrusterItemSet && profile.thrusterItemSet.items.Length > 0) {
			var thrusterProfile = profile.thrusterItemSet.items[0].prefab.GetComponent<EngineProfile>();
			if (thrusterProfile) thrust.thrust = thrusterProfile.force;
		}
		if (withItems) _AddEngineItems();
	}
	
	/// <summary>
	/// Only empty ports search for a weapon, so equipped weapons are never swapped out here.
	/// </summary>
	public virtual void EquipWeapons() {
		if (inventory.weaponPorts != null) {
			foreach (WeaponPort port in inventory.weaponPorts) {
				if (port.item) continue;
				port.FindWeapon(true);
			}
		}
	}
	
	/// <summary>
	/// Port class defaults to Primary when the class array is shorter or holds None. Each class
	/// keeps its own letter counter, e.g. classes Primary, Primary, Secondary give "Primary Port
	/// A", "Primary Port B", "Secondary Port A".
	/// </summary>
	private void _AddWeaponPortsFromProfile() {
		if (profile.weaponPositions.Length == 0) return;
		var ports = new List<WeaponPort>();
		var eulers_len = 0;
		if (profile.weaponEulers != null) eulers_len = profile.weaponEulers.Length;
		var portIndices = new Dictionary<WeaponPortClass,int>();
		for (var i = 0; i < profile.weaponPositions.Length; i++) {
			var portClass = WeaponPortClass.Primary;
			if (profile.weaponPortClasses.Length > i && profile.weaponPortClasses[i] != WeaponPortClass.None) portClass = profile.weaponPortClasses[i];
			var portIndex = 0;
			if (portIndices.ContainsKey(portClass)) portIndex = portIndices[portClass];
			portIndices[portClass] = portIndex + 1;
			var pos = profile.weaponPositions[i];
			// A missing euler entry gives Vector3.zero, and _AddWeaponPort then leaves the
			// rotation at identity.
			var eulers = i < eulers_len ? profile.weaponEulers[i] : Vector3.zero;
			var portName = portClass + " Port " + portLabels[portIndex];
			var port = _AddWeaponPort(pos, eulers, portClass, i, portName);
			ports.Add(port);
		}
		// The optional grenade port sits at the origin with sortOrder 0.
		if (profile.hasGrenadePort) ports.Add(_AddWeaponPort(Vector3.zero, Vector3.zero, WeaponPortClass.Grenade, 0, "Grenade Mod"));
		// RestoreEquippedItems later uses this sorted order to match saved weapons to ports by
		// index.
		ports.Sort(WeaponPort.SortWeaponPorts);
		inventory.weaponPorts = ports.ToArray();
		ports.Clear();
	}
	
	private WeaponPort _AddWeaponPort(Vector3 pos, Vector3 eulers, WeaponPortClass portClass, int sortOrder, string portName) {
		var scaledPos = new Vector3(pos.x * profile.localScale.x, pos.y * profile.localScale.y, pos.z * profile.localScale.z);
		var go = new GameObject();
		go.transform.position = scaledPos;
		go.transform.rotation = Quaternion.identity;
		go.transform.name = portName;
		go.transform.parent = transform;
		if (eulers != Vector3.zero) go.transform.eulerAngles = eulers;
		var port = go.AddComponent<WeaponPort>();
		port.techType = profile.techType;
		port.inventory = inventory;
		port.unit = this;
		port.sortOrder = sortOrder;
		port.portClass = portClass;
		return port;
	}
	
	private void _AddWeaponItems() {
		if (!profile.weaponItemSet) return;
		// An item set with explicit items uses Items(); an empty one calls Items with one more
		// than the number of weapon positions.
		var itemList = (profile.weaponItemSet.items.Length != 0) ? profile.weaponItemSet.Items() : profile.weaponItemSet.Items(profile.weaponPositions.Length + 1);
		foreach (var item in itemList) {
			if (!item) continue;
			var instance = Item.Spawn(item.name);
			instance.owner = transform;
			instance.Mutate();
			if (!inventory.AddItem(instance)) instance.Recycle();
		}
	}
	
	/// <summary>
	/// A level of 0 means "match the player": the player's KillCount level, or 1 when there is
	/// none. !this returns early when Unity has destroyed the component.
	/// </summary>
	public virtual void SetLevel(int level) {
		if (!this) return;
		if (level == 0) {
			if (Zigfrak.playerKC) level = Zigfrak.playerKC.GetMetric(Metric.Level);
			else level = 1;
		}
		kc.SetMetric(Metric.Level, level);
		kc.UpdateHealth();
		EquipWeapons();
		AddPetSlotsForLevel(level);
	}
	
	/// <summary>
	/// Only for profiles without a fixed pet count. Slots grow one per ten levels, rounded up:
	/// (level + 9) / 10 gives 1 at levels 1-10, 2 at 11-20 and 3 at 25. Slots are only added, never
	/// removed, and the new ones keep lettering from the current count.
	/// </summary>
	public virtual void AddPetSlotsForLevel(int level) {
		if (profile.fixedPetCount <= 0) {
			var pre = petSlots.Count;
			var post = (level + 9) / 10;
			if (petController == null) petController = gameObject.AddComponent<PetController>();
			if (post > pre) {
				for (var i = 0; i < post - pre; i++) petSlots.Add(AddGenericItemPort("Pet " + portLabels[i + pre]));
			}
		}
	}
	
	public virtual void SetFaction(int faction) {
		if (!this) return;
		// Passing true includes inactive children, so every TargetAcquire in the hierarchy takes
		// the faction.
		foreach (var ta in GetComponentsInChildren<TargetAcquire>(true)) ta.faction = (Faction)faction;
	}
	
	/// <summary>
	/// Turns each currency item into credits by passing its stackIndex and currencyType to
	/// AddCredits, then removes and recycles it, with Inventory.reprovisioning raised for the whole
	/// pass.
	/// </summary>
	private void NormalizeCurrency() {
		Inventory.reprovisioning = true;
		foreach (var slot in inventory.Slots()) {
			var item = (Item)slot;
			if (!item || item.type != ItemType.Currency) continue;
			inventory.AddCredits(item.stackIndex, item.currencyType);
			inventory.RemoveItem(item);
			item.Recycle();
		}
		Inventory.reprovisioning = false;
	}
	
	/// <summary>
	/// Makes this unit the player: it repoints every static player reference, renames the unit,
	/// adds the UI, audio, skin and attractor components, starts missions and templates, and
	/// applies skills.
	/// </summary>
	public virtual void TakeControl() {
		Debug.Log("Info: Taking control of \"" + originalName + "\" at " + Time.realtimeSinceStartup);
		// Assigning the Dictionary shares the same object with the previous player unit, so
		// learned skills carry over to the new ship.
		if (Zigfrak.playerUnit != null) skillSlots = Zigfrak.playerUnit.skillSlots;
		Inventory.reprovisioning = true;
		Zigfrak.player = transform;
		Zigfrak.playerUnit = this;
		Zigfrak.playerTA = ta;
		Zigfrak.playerTD = td;
		Zigfrak.playerKC = kc;
		Zigfrak.playerInventory = inventory;
		Zigfrak.playerAutopilot = autopilot;
		Zigfrak.playerDock = dock;
		Zigfrak.playerDelegate = this;
		name = Zigfrak.playerName;
		ControlTarget.current.SetTarget(this);
		if (ta) ta.targetPref = TargetPref.Name;
		inventory.drawGUI = true;
		if (autopilot) autopilot.engaged = false;
		// Connect event spawners to combat unit events
		foreach (var spawner in gameObject.GetComponentsInChildren<EventItemSpawner>(true)) {
			Zigfrak.Sub(spawner.eventName, spawner.gameObject);
		}
		// unit interface
		gameObject.AddComponent<TargetAcquireUI>();
		gameObject.AddComponent<InventoryUI>();
		// Add equipped starter items to gameworld player starters
		Item equippedItem = null;
		Item starterItem = null;
		// Each equipped starter item adds a fresh copy, by originalName, to the game's player
		// starter items; a copy that cannot be added is recycled.
		if (inventory.equippedInventory && inventory.equippedInventory.slots != null) {
			foreach (var item in inventory.equippedInventory.slots) {
				equippedItem = (Item)item;
				if (!equippedItem) continue;
				if (!equippedItem.isStarterItem) continue;
				starterItem = Item.Spawn(equippedItem.originalName);
				if (!Zigfrak.game.playerStarterItems.AddItem(starterItem)) starterItem.Recycle();
			}
		}
		// Register equipped missions from inventory on player when taking control
		foreach (var slot in inventory.Slots()) {
			var item = (Item)slot;
			if (!item) continue;
			if (item.type == ItemType.Mission) {
				var m = item.MissionReference();
				inventory.AddMission(m);
				m.IsComplete(inventory);
			}
			if (item.isStarterItem) { // Respawn starter items on player when taking control
				starterItem = Item.Spawn(item.originalName);
				if (!Zigfrak.game.playerStarterItems.AddItem(starterItem)) starterItem.Recycle();
			}
			if (item.type == ItemType.Template) ProductionPipeline.StartLearning(item);
		}
		// ready!
		Zigfrak.started = true;
		Inventory.reprovisioning = false;
		// thrust effects
		var thrustEffects = Instantiate(Zigfrak.game.thrustEffect);
		thrustEffects.parent = transform;
		thrustEffects.localPosition = Vector3.zero;
		thrustEffects.localRotation = Quaternion.identity;
		Zigfrak.playerInventory.Reprovision();
		// A Large unit under player control stops acting as a station for docking.
		if (type == UnitType.Large) dock.isStation = false;
		var skin = gameObject.AddComponent<Skinnable>();
		skin.textures = profile.textureSet.textures;
		gameObject.AddComponent<AmbientSound>();
		// The engine sound starts silent and is fully 3D, with linear rolloff out to 12500 and no
		// doppler.
		var engineSound = gameObject.AddComponent<AudioSource>();
		engineSound.clip = Zigfrak.game.engineSound;
		engineSound.pitch = 0.625F;
		engineSound.volume = 0;
		engineSound.maxDistance = 12500;
		engineSound.rolloffMode = AudioRolloffMode.Linear;
		engineSound.dopplerLevel = 0;
		engineSound.velocityUpdateMode = AudioVelocityUpdateMode.Fixed;
		engineSound.spatialBlend = 1;
		engineSound.outputAudioMixerGroup = Zigfrak.game.ambientAudioSource.outputAudioMixerGroup;
		thrust.audioSource = engineSound;	
		NormalizeCurrency();
		kc.UpdateHealth();
		RecalculatePlayerThreatLevel();
		toggler.SetGunsToPlayer(WeaponPortClass.None);
		// pickup attractor
		var pAttractor = gameObject.AddComponent<PickupAttractor>();
		pAttractor.radius = 12500;
		// Finds the shipyard slot "shipyard.0" to "shipyard.24" that holds this ship's
		// originalName and saves its index as currentShip; the loop stops at the first match.
		for (var i = 0; i < 25; i++) {
			var s = "shipyard." + i;

			if (GhettoPrefs.HasKey(s) && GhettoPrefs.GetString(s) == originalName) {
				var s2 = "currentShip";
				GhettoPrefs.SetInt(s2, i);		
				GhettoPrefs.Save();
				break;
			}
		}
		ActivateSkills();
		gravity = gameObject.AddComponent<ObeyGravity>();
	}
	
	/// <summary>
	/// Marks the ship in CharacterMenu.shipyardMembers whatever the outcome. It returns AlreadyHave
	/// when any shipyard key already holds the name, and otherwise stores the name in the first
	/// free key within the limit.
	/// </summary>
	static public CaptureUnitState AddToShipyard(string shipName) {
		var ret = CaptureUnitState.None;
		CharacterMenu.shipyardMembers[shipName] = true; // this is the character menu's though!
		// does the shipyard already have the ship?
		var haveIt = false;
		for (var i = 0; i < 25; i++) {
			var s = "shipyard." + i;
			if (GhettoPrefs.HasKey(s) && (GhettoPrefs.GetString(s) == shipName)) {
				haveIt = true;
				ret = CaptureUnitState.AlreadyHave;
			}
		}
		var testSub = MasterMenu.hash != string.Empty;
		if (!haveIt) {
			// The limit is 25 slots when MasterMenu.hash is non-empty and 4 otherwise. For
			// example, with an empty hash and keys 0-3 all taken, nothing is added and
			// ShipyardFull is returned.
			var limit = testSub ? 25 : 4;
			var added = false;
			for (var i = 0; i < limit; i++) {
				var s = "shipyard." + i;
				if (!GhettoPrefs.HasKey(s)) {
					GhettoPrefs.SetString(s, shipName);
					added = true;
					break;
				}
			}
			if (added) {
				ret = CaptureUnitState.Success;
				SubtitleConsole.Write("Added " + shipName + " to shipyard", Color.green);
			} else {
				ret = CaptureUnitState.ShipyardFull;
				SubtitleConsole.Write("Shipyard is full!", Color.red);
				if (!testSub) {
					SubtitleConsole.Write("Capture more ships by registering Zigfrak!", Color.green);
					StatusConsole.Write("Capture more ships by registering Zigfrak!", Color.green);
					StatusConsole.Annoy();
				}
			}
		}
		return ret;
	}
	
	/// <summary>
	/// Only ShipyardFull stops the capture; AlreadyHave still builds the new ship. The new unit
	/// spawns without items at the capturer's level, at the target's position.
	/// </summary>
	public virtual CaptureUnitState Capture(CombatUnit targetUnit) {
		var ret = AddToShipyard(targetUnit.captureShip.name);
		if (ret == CaptureUnitState.ShipyardFull) return ret;
		// make the new unit
		var newUnit = Spawn(targetUnit.captureShip.name, kc.GetMetric(Metric.Level), false);
		newUnit.transform.position = targetUnit.transform.position;
		newUnit.transform.rotation = targetUnit.transform.rotation;
		newUnit.SetFaction((int)ta.faction);
		targetUnit.gameObject.SetActive(true);
		gameObject.SetActive(true);
		// Copy KillCount stats
		var targetKc = GetComponent<KillCount>();
		var newKc = newUnit.GetComponent<KillCount>();
		newKc.xpForLevel = targetKc.xpForLevel;
		newKc.stats = targetKc.stats;
		newKc.currency = targetKc.currency;
		newKc.lastUpdate = targetKc.lastUpdate;
		newKc.missionHistory = targetKc.missionHistory;
		newKc.discoveredAreas = targetKc.discoveredAreas;
		// New unit needs to be set to enact changes over gun ports and other somethings.
		newUnit.SetLevel(targetKc.GetMetric(Metric.Level));
		// transfer items from currently controlled ship and equip it in the new ship.
		var equip = new EquippedItemProfile(this);
		newUnit.inventory.UnequipAllItems();
		newUnit.inventory.Clear();
		// autoEquip is off while items arrive, so they stay unequipped until RestoreEquippedItems
		// places them, and it is switched back on afterwards.
		newUnit.inventory.autoEquip = false;
		inventory.UnequipAllItems();
		Item item = null;
		foreach (var slot in inventory.Slots()) {
			item = (Item)slot;
			if (!item) continue;
			if (!item.isTransferrable) continue;
			inventory.equippedInventory.RemoveItem(item);
			newUnit.inventory.AddItem(item);
		}
		// captured ship
		// No need to ready the ship, just transfer all the items.
		targetUnit.inventory.UnequipAllItems();
		foreach (var slot in targetUnit.inventory.Slots()) {
			item = (Item)slot;
			if (!item) continue;
			if (!item.isTransferrable) continue;
			targetUnit.inventory.RemoveItem(item);
			newUnit.inventory.AddItem(item);
		}
		// Unity's Destroy takes effect at the end of the frame, so this transform can still be
		// read below to place the new unit where the old one was.
		newUnit.TakeControl();
		Destroy(gameObject);
		gameObject.SetActive(false);
		newUnit.transform.position = transform.position;
		newUnit.transform.rotation = transform.rotation;
		newUnit.RestoreEquippedItems(equip);
		newUnit.inventory.autoEquip = true;
		// The captured unit is recycled right after its transferrable items have moved.
		targetUnit.Recycle(); // recycle it immediately
		Zigfrak.Throw(ZigEvent.CapturedShip, targetUnit.gameObject, null);
		// A bonus of 1% of XPForLevel, truncated, e.g. 2500 gives 25; values under 1 add nothing.
		var aa = kc.XPForLevel() * 0.01F;
		if (aa >= 1.0F) newKc.AddMetric(Metric.Experience, (int)aa);
		return ret;
	}
	
	/// <summary>
	/// Same handover as Capture, but to an existing unit: no shipyard entry, no spawn, and no items
	/// taken from the target. The target's own inventory is emptied first.
	/// </summary>
	public virtual void TransferControlTo(CombatUnit targetUnit) {
		Inventory.reprovisioning = true; // so we don't have any problems with added items..
		targetUnit.SetFaction((int)ta.faction);
		targetUnit.gameObject.SetActive(true);
		gameObject.SetActive(true);
		// copy KillCount stats
		var targetKc = GetComponent<KillCount>();
		var newKc = targetUnit.GetComponent<KillCount>();
		newKc.xpForLevel = targetKc.xpForLevel;
		newKc.stats = targetKc.stats;
		newKc.currency = targetKc.currency;
		newKc.lastUpdate = targetKc.lastUpdate;
		newKc.missionHistory = targetKc.missionHistory;
		newKc.discoveredAreas = targetKc.discoveredAreas;
		// New unit needs to be set to enact changes over gun ports and other somethings.
		targetUnit.SetLevel(targetKc.GetMetric(Metric.Level));
		targetUnit.inventory.autoEquip = false;
		targetUnit.inventory.UnequipAllItems();
		targetUnit.inventory.Clear();
		// transfer items from currently controlled ship and equip it in the new ship.
		var equip = new EquippedItemProfile(this);
		inventory.UnequipAllItems();
		Item item = null;
		foreach (var slot in inventory.Slots()) {
			item = (Item)slot;
			if (!item) continue;	
			if (!item.isTransferrable) continue;
			inventory.equippedInventory.RemoveItem(item);
			targetUnit.inventory.AddItem(item);
		}
		// swap units
		targetUnit.TakeControl();
		Destroy(gameObject);
		gameObject.SetActive(false);
		targetUnit.transform.position = transform.position;
		targetUnit.transform.rotation = transform.rotation;
		targetUnit.RestoreEquippedItems(equip);
		targetUnit.inventory.autoEquip = true;
		Zigfrak.Throw(ZigEvent.CapturedShip, targetUnit.gameObject, null);
		Inventory.reprovisioning = false;
	}
	
	/// <summary>
	/// Recycles active effects, except those already parented under ItemRecycler.current, then
	/// unequips and recycles all slot items before destroying the unit.
	/// </summary>
	public virtual void SaferDestroy() {
		var effectsList = new List<Item>(inventory.effects);
		foreach (var item in effectsList) {
			if (item == null) continue;
			if (item.transform.parent != ItemRecycler.current.transform) item.Recycle();
		}
		inventory.effects.Clear();
		inventory.UnequipAllItems();
		var itemSlotsList = new List<Item>(inventory.slots);
		foreach (var item in itemSlotsList) {
			if (item == null) continue;
			item.Recycle();
		}
		inventory.slots.Clear();
		Destroy(gameObject);
	}
	
	/// <summary>
	/// Skips the call while a load is running. With no mutator it only marks the mutator items as
	/// added. The coroutine runs on the prespawner, or on the game when there is none.
	/// </summary>
	public virtual void DelayedItemLoad() {
		if (inventory.isLoading) return;
		if (lastMutator == null) {
			addedMutatorItems = true;
			return;
		}
		if (UnitPrespawner.current) UnitPrespawner.current.StartCoroutine(_LoadItems());
		else Zigfrak.game.StartCoroutine(_LoadItems());
	}
	
	/// <summary>
	/// Shows status and the loading bar, adds the mutator items one frame at a time through
	/// _AddMutatorItems with delayed set, and uses inventory.isLoading to block a second run.
	/// </summary>
	private IEnumerator _LoadItems() {
		if (Time.timeScale != 1) Time.timeScale = 1; // always unpause on this because it pauses when it shouldn't later on..
		inventory.isLoading = true;
		StatusConsole.Write(name + ": Adding vendor items, please hang on...", Zigfrak.game.yellow);
		PlaceboLoadingBar.Show();
		yield return StartCoroutine(_AddMutatorItems(lastMutator, true));
		yield return null; // wait a frame for disabling
		// When the unit became inactive during loading it is deactivated again instead of being
		// announced.
		if (gameObject.activeInHierarchy) StatusConsole.Write(name + ": Vendor online!", Zigfrak.game.green);
		else gameObject.SetActive(false);
		inventory.isLoading = false;
		PlaceboLoadingBar.Hide();
	}
	
	/// <summary>
	/// Adds the armor quality plus, for each filled weapon port, its quality, miniCooldownLimit and
	/// loaded ammo quality. E.g. armor 3 and two weapons at 4 + 2 with ammo 1 give 3 + 7 + 7 = 17,
	/// clamped to 1..105.
	/// </summary>
	static public void RecalculatePlayerThreatLevel() {
		if (!Zigfrak.player) return;
		var iQuality = 0;
		if (Zigfrak.playerUnit.armorPort && Zigfrak.playerUnit.armorPort.item) iQuality += (int)Zigfrak.playerUnit.armorPort.item.quality;
		foreach (WeaponPort port in Zigfrak.playerInventory.weaponPorts) {
			if (!port.item) continue;
			iQuality += (int)port.item.quality + port.item.miniCooldownLimit;
			var gunner = port.Gunner();
			if (gunner && gunner.ammoItemInstance) iQuality += (int)gunner.ammoItemInstance.quality;
		}
		playerThreatLevel = Mathf.Clamp(iQuality, 1, maxThreatLevel);
	}
	
	/// <summary>
	/// Only runs when the player threat level is at least 26, a player KillCount shows level 10 or
	/// more, difficulty is non-zero, and the unit is neither boss nor station. It adds up to a
	/// quarter of the threat level, e.g. threat 80 and a random 0.5 add 10 levels, and a faction
	/// that hates the player gets the "Scary" prefix.
	/// </summary>
	public virtual void ScaleUnitToThreatLevel() {
		if (!kc || !ta || !Zigfrak.playerTA) return;
		if (playerThreatLevel < 26) return;
		if (Zigfrak.playerKC && Zigfrak.playerKC.GetMetric(Metric.Level) < 10) return;
		if (Options.difficulty == 0) return;
		if (isBoss || type == UnitType.Station) return;
		var iToAdd = (int)(UnityEngine.Random.value * playerThreatLevel * 0.25F);
		if (ta.ReputationForFaction(Zigfrak.playerTA.faction) == Reputation.Hated) {
			// Uppity ships are hated ships with a certain level and boost threat level.
			if (iToAdd >= 48) ta.unitPrefix = "Nightmare";
			else if (iToAdd >= 40) ta.unitPrefix = "Undying";
			else if (iToAdd >= 32) ta.unitPrefix = "Hurtful";
			else if (iToAdd >= 24) ta.unitPrefix = "Hateful";
			else if (iToAdd >= 16) ta.unitPrefix = "Freakish";
			else if (iToAdd >= 8) ta.unitPrefix = "Scary";
		}
		SetLevel(kc.GetMetric(Metric.Level) + iToAdd);
	}
	
	/// <summary>
	/// Weapons are matched to ports by index in the sorted weaponPorts array, and the loop stops at
	/// the last port. Each other saved item goes to its named port.
	/// </summary>
	public virtual void RestoreEquippedItems(EquippedItemProfile equippedItems) {
		// weapons
		for (var i = 0; i < equippedItems.equippedWeapons.Count; i++) {
			var item = equippedItems.equippedWeapons[i] ;
			if (!item) continue;
			if (i >= inventory.weaponPorts.Length) break;
			var port = (WeaponPort)inventory.weaponPorts[i];
			// Drone items go only into drone ports, and drone ports take only drone items; a
			// mismatch is skipped and the item stays unequipped.
			if (item.requirePortClass == WeaponPortClass.Drone && port.portClass != WeaponPortClass.Drone) continue;
			if (item.requirePortClass != WeaponPortClass.Drone && port.portClass == WeaponPortClass.Drone) continue;
			inventory.EquipInPort(item, port.transform);
		}
		// engine
		var engine = equippedItems.equippedEngine;
		if (engine) inventory.EquipInPort(engine, null);
		// effects
		inventory.EquipInPort(equippedItems.equippedHyperdrive, inventory.jumpPort.transform);
		if (armorPort) inventory.EquipInPort(equippedItems.equippedArmor, armorPort.transform);
		if (shieldPort) inventory.EquipInPort(equippedItems.equippedShield, shieldPort.transform);
		inventory.EquipInPort(equippedItems.equippedCloak, cloakPort.transform);
		inventory.EquipInPort(equippedItems.equippedTractor, tractorPort.transform);
		inventory.EquipInPort(equippedItems.equippedDisruptor, disruptorPort.transform);
		inventory.EquipInPort(equippedItems.equippedDrill, drillPort.transform);
		// pet ports
		for (var j = 0; j < equippedItems.equippedPets.Count; j++) {
			var pet = equippedItems.equippedPets[j];
			if (!pet) continue;
			// return ends the whole method once saved pets outnumber the slots; pets are the last
			// step, so nothing else is skipped.
			if (j >= petSlots.Count) return;
			var petSlot = petSlots[j];
			inventory.EquipInPort(pet, petSlot.transform);
		}
	}
	
	/// <summary>
	/// Recycles every other active effect that has a WeaponPowerup, keeping the effect passed in. A
	/// multiplier of exactly 1 clears the expiry; otherwise the buff lasts ttl seconds, e.g. 2x
	/// with ttl 10 at time 100 runs until 110. Berserk gets its own expiry, or 0.
	/// </summary>
	public virtual void SetDamageMultiplier(float multiplier, float ttl, bool berserk, Item effect) {
		var effectsList = new List<Item>(inventory.effects);
		foreach (var item in effectsList) {
			if (item == null || !item.gameObject.activeInHierarchy || item == effect) continue;
			if (!item.GetComponent<WeaponPowerup>()) continue;
			item.Recycle();
		}
		damageMultiplier = multiplier;
		if (multiplier == 1.0f) damageMultiplierExpires = 0;
		else damageMultiplierExpires = Time.time + ttl;
		if (berserk) berserkExpires = Time.time + ttl;
		else berserkExpires = 0;
	}
	
	public virtual float GetDamageMultiplier() {
		// Falls back to 1 once the expiry time has passed, so a stale multiplier never applies.
		return damageMultiplierExpires <= Time.time ? 1.0F : damageMultiplier;
	}
	
	public virtual bool GetBerserk() => merciless || (berserkExpires > Time.time);
	
	public virtual bool HasSkill(Skill skill) => HasSkillSlot(skill.spec, skill.slot);
	
	/// <summary>
	/// A SkillSlot is owned when all of its bits are in the spec's mask. SkillSlot.None has no
	/// bits, so it counts as owned whenever the spec key exists.
	/// </summary>
	public virtual bool HasSkillSlot(SkillType spec, SkillSlot slot)=> skillSlots.ContainsKey(spec) ? (skillSlots[spec] & slot) == slot : false;
	
	/// <summary>
	/// Counts the non-None slots in the mask, e.g. a mask holding two slot flags gives 2.
	/// </summary>
	public virtual int HasPointsInSpec(SkillType spec) {
		var num = 0;
		foreach (SkillSlot i in System.Enum.GetValues(typeof(SkillSlot))) {
			if (i != SkillSlot.None && HasSkillSlot(spec, i)) num++;
		}
		return num;
	}
	
	/// <summary>
	/// Learning SkillSlot.None means picking the spec and needs a Spec Point. Any other slot needs
	/// the spec, enough slots already owned in it to meet RequiresSkillPoints, and a Skill Point.
	/// Warnings are printed only for the player's unit when warn is set.
	/// </summary>
	public virtual bool CanLearnSkill(SkillType spec, SkillSlot slot, bool warn) {
		var skill = Skills.GetSkill(spec, slot);
		// they have no choice
		if (slot == SkillSlot.None) {
			if (kc.GetMetric(Metric.SpecPoint) <= 0) {
				if (warn && this == Zigfrak.playerUnit) StatusConsole.Write("You don't have any Spec Points!", Zigfrak.game.yellow);
				return false;
			}
		} else {	
			// no spec = no skills
			if (!skillSlots.ContainsKey(spec)) {
				if (warn && this == Zigfrak.playerUnit) StatusConsole.Write("You aren't specced into " + spec + "!", Zigfrak.game.yellow);
				return false;
			}
			// lack of skill points gates access
			if (HasPointsInSpec(spec) < skill.RequiresSkillPoints()) {
				if (warn && this == Zigfrak.playerUnit) StatusConsole.Write("\"" + skill.Name() + "\" requires " + skill.RequiresSkillPoints() + " Skill Points in " + spec + ".", Zigfrak.game.yellow);
				return false;
			}
			// no points = no skills
			if (kc.GetMetric(Metric.SkillPoint) <= 0) {
				if (warn && this == Zigfrak.playerUnit) StatusConsole.Write("You don't have any Skill Points!", Zigfrak.game.yellow);
				return false;
			}
		}
		return true;
	}
	
	public virtual void LearnSkill(SkillType spec, SkillSlot slot) {
		if (!CanLearnSkill(spec, slot, true)) return;
		var skill = Skills.GetSkill(spec, slot);
		if (slot == SkillSlot.None) {
			if (this == Zigfrak.playerUnit) StatusConsole.Write("Picked up the " + spec + " spec! Added skill: \"" + skill.Name() + "\"", Skill.ColorForSpec(spec));
			kc.SetMetric(Metric.SpecPoint, kc.GetMetric(Metric.SpecPoint) - 1);
		} else {
			if (this == Zigfrak.playerUnit) StatusConsole.Write("Learned " + spec + " skill: \"" + skill.Name() + "\"", Skill.ColorForSpec(spec));
			kc.SetMetric(Metric.SkillPoint, kc.GetMetric(Metric.SkillPoint) - 1);
		}
		// Picking a spec stores None (0), which still marks the spec as chosen because the key now
		// exists.
		if (!skillSlots.ContainsKey(spec)) skillSlots[spec] = slot; // first-time entry
		else skillSlots[spec] |= slot; // add skill to the mask
		if (skill.effect != null && skill.effect.Cooldown() == 0) skill.ApplyEffect(this);
		RecomputeLockedSkills();
	}
	
	/// <summary>
	/// A skill is locked when the unit neither owns it nor could learn it right now; this runs
	/// after every LearnSkill.
	/// </summary>
	public virtual void RecomputeLockedSkills() {
		foreach (var skill in Skills.current.skills) {
			skill.locked = !HasSkill(skill) && !CanLearnSkill(skill.spec, skill.slot, false);
		}
	}
	
	/// <summary>
	/// This shorter form checks debuffs only and ignores no effect.
	/// </summary>
	public virtual bool HaveEffectOfType(DamageType damageType)  => HaveEffectOfType(damageType, null, true);
	
	/// <summary>
	/// Effects are skipped by name match with ignoreEffect, so every instance with that name is
	/// ignored, not just the one passed.
	/// </summary>
	public virtual bool HaveEffectOfType(DamageType damageType, Item ignoreEffect, bool debuffsOnly) {
		var ret = false;
		if (inventory == null || inventory.effects == null) return ret;
		foreach (var e in inventory.effects) {
			var effect = (Item)e;
			if (effect == null) continue;
			if (ignoreEffect != null && effect.name == ignoreEffect.name) continue;
			if (debuffsOnly && !effect.isDebuff) continue;
			if (effect.GetDamageType() == damageType) {
				ret = true;
				break;
			}
		}
		return ret;
	}
	
	/// <summary>
	/// Walks every spec's mask, None included. Because None passes HasSkillSlot for any spec the
	/// unit has, each spec's None skill is applied too, but only skills whose effect has zero
	/// Cooldown are applied.
	/// </summary>
	public virtual void ActivateSkills() {
		foreach (var spec in skillSlots.Keys) {
			foreach (SkillSlot slot in System.Enum.GetValues(typeof(SkillSlot))) {
				if (!HasSkillSlot(spec, slot)) continue;
				var skill = Skills.GetSkill(spec, slot);
				if (skill.effect != null && skill.effect.Cooldown() == 0) skill.ApplyEffect(this);
			}
		}
	}
	
	/// <summary>
	/// Clears only the port's item reference; the item object itself is left alone.
	/// </summary>
	public virtual void ClearArmorPortItem() {
		if (armorPort != null) armorPort.item = null;
	}
	
	/// <summary>
	/// Returns null when the TakeDamage component is missing or the unit has no shield port.
	/// </summary>
	public virtual ItemPort ShieldPort() => (td == null || !td.hasShieldPort) ? null : shieldPort;
	 
	public virtual void Main() { }
}
