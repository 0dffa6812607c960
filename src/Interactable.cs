/*
 * A world object the player can use. OnUse checks range, line of sight, the player's disabled
 * state, any active minigame, another use already in progress and stealth, then starts the
 * Interact coroutine. After waiting interactTime, Interact resolves one of three outcomes: a
 * pending seduction, a failed spawn roll, or a normal use that consumes a required item, swaps the
 * object for a pickup, combat unit or prefab, dispenses items, loots an attached inventory and
 * grants XP. The static current marks the one use in progress, and interacting and wasUsed block
 * reuse. Awake snapshots the values that ResetStates restores, and a half-second loop re-arms
 * dispensers and fires auto-wake.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityScript.Lang;

[System.Serializable]
public class Interactable : MonoBehaviour{
	public bool isInteractable = true;
	public float interactChance = 0;
	public Transform replaceWithPrefab;
	public ReplacementObjectType replacementObjectType = ReplacementObjectType.Prefab;
	public UnitMutator replacementUnitMutator;
	public ZigEvent destroyPrefabOnEvent;
	public float maxDistance = 12500;
	/// <summary>
	/// Only compared with zero. When set, an out-of-range use plays an error and prints the limit.
	/// When zero, the attempt is ignored silently.
	/// </summary>
	public float trackingDistance = 0;
	public bool wasUsed = false;
	public float objectDestroyTime = 30;
	public Color color = Color.gray;
	public Item[] dispenserItems;
	private Item[] originalDispenserItems;
	public float dispenserCooldown = 5;
	public int dispenserLimit = 5;
	/// <summary>
	/// Uses left before the object deactivates itself. It is refilled from dispenserLimit by
	/// ResetStates.
	/// </summary>
	private int dispenserRemaining;
	/// <summary>
	/// Absolute time at which a used object becomes usable again. Zero means no re-arm is pending.
	/// </summary>
	private float dispenserTimer;
	public bool dispenseRandomItem = false;
	public float autoWakeDelay = 0;
	public Item autoWakeItem;
	private bool dispensedAutoWakeItem = false;
	/// <summary>
	/// Absolute time at which auto-wake fires. Zero means it is off.
	/// </summary>
	private float autoWakeTime;
	private bool useAbortsAutoWake = false;
	public Item requireItem;
	public bool requireUnstealthed = false;
	public Mission requireScenario;
	public string onUseString = String.Empty;
	private string originalOnUseString;
	public bool queuePendingMissions = false;
	public string verb = "Interact";
	private string originalVerb;
	public bool copyScale = false;
	public bool copyMesh = false;
	public bool targetOnSpawn = false;
	public float interactTime = 1;
	public float interactedTime = 0;
	public bool interacting = false;
	public bool drawOffscreen = true;
	public float spawnChance = 1;
	public string failedToSpawnMessage = String.Empty;
	public string spawnMessage = String.Empty;
	public Beam beamPrefab;
	private Beam beam;
	private string originalName;

	[NonSerialized]
	public static Interactable current;
	public bool showNameOnWreck = true;
	public float rewardXP = 0;
	public bool disableDuringMinigame = false;
	public bool canSeduce = false;
	private bool originalCanSeduce = false;
	public float seductionSideEffectChance = 1;
	public float seductionChance = 0;
	public Item seductionItem;
	public bool unitJoinsPlayerFormation = false;
	public bool allowWhileDisabled = false;

	public virtual void Awake () {
		// Strips the "(Clone)" suffix Unity appends to instances, so "Crate(Clone)" becomes
		// "Crate". OnDisable restores this name.
		originalName = Regex.Replace(name, "\\(Clone\\)$", String.Empty);
		// These snapshots must be taken before ResetStates, which copies them back over the
		// runtime values.
		originalDispenserItems = dispenserItems;
		originalCanSeduce = canSeduce;
		originalVerb = verb;
		originalOnUseString = onUseString;
		if (beamPrefab != null) {
			beam = (Beam)Instantiate(beamPrefab, transform.position, Quaternion.identity);
			beam.transform.parent = transform;
			beam.transform.localPosition = Vector3.zero;
		}
		ResetStates();
	}

	public virtual void ResetStates () {
		interacting = false;
		wasUsed = false;
		dispensedAutoWakeItem = false;
		dispenserTimer = 0f;
		dispenserRemaining = dispenserLimit;
		dispenserItems = originalDispenserItems;
		canSeduce = originalCanSeduce;
		verb = originalVerb;
		onUseString = originalOnUseString;
		// Makes sure the prespawner holds a unit of the replacement's name. If the preorder fails,
		// its next refill is pulled in to at most 2.5 s from now: a refill due in 10 s moves to
		// 2.5 s, and an earlier one is kept.
		if (replacementObjectType == ReplacementObjectType.CombatUnit && UnitPrespawner.current != null) {
			bool preorderFailed = false;
			string unitName = replaceWithPrefab.name;
			if (UnitPrespawner.current.units == null || !UnitPrespawner.current.units.ContainsKey(unitName))
				if (!UnitPrespawner.current.Preorder(unitName))
					preorderFailed = true;
			if (preorderFailed && UnitPrespawner.current.nextRefillTime > Time.time + 2.5f)
					UnitPrespawner.current.nextRefillTime = Time.time + 2.5f;
		}
		if (onUseString == string.Empty) onUseString = "Using...";
		// Zero keeps isInteractable as set. With 0.3, the object is usable after roughly 30% of
		// resets.
		if (interactChance != 0)
			isInteractable = UnityEngine.Random.value < interactChance;
	}

	public virtual void OnDisable(){
		name = originalName;
		// Also releases current, so another object can be used after this one vanishes mid-use.
		TargetAcquire.RemoveInteract(this);
		if (current == this) current = null;
	}

	public virtual void OnEnable(){
		Interactable i = this;
		// The countdown restarts on every enable.
		if (autoWakeDelay != 0) autoWakeTime = Time.time + autoWakeDelay;
		else autoWakeTime = 0;
		TargetAcquire.AddInteract(this);
		StartCoroutine(i.SlowUpdate());
	}

	IEnumerator SlowUpdate(){
		while(true){
			// Timers are checked every half second, so re-arming and auto-wake can lag by up to
			// 0.5 s.
			yield return new WaitForSeconds(0.5f);
			_SlowUpdate();
		}
	}
	
	void _SlowUpdate(){
		// Re-arms after the cooldown by clearing wasUsed so OnUse accepts again. It is skipped
		// once the auto-wake item has been given, so the object stays used.
		if (wasUsed && dispenserTimer != 0 && Time.time > dispenserTimer && !dispensedAutoWakeItem){
			interacting = false;
			wasUsed = false;
			dispenserTimer = 0;
		}
		if (autoWakeTime != 0 && Time.time > autoWakeTime){
			// The item is given once, and the inventory's RewardCreditsInstead is called if it
			// does not fit. Later ticks fall through to OnUse, which returns because wasUsed is
			// set. Without an item, OnUse runs as if the player had used the object.
			if (autoWakeItem != null && !dispensedAutoWakeItem){
				dispensedAutoWakeItem = true;
				wasUsed = true;
				interacting = false;
				Item item = Item.Spawn(autoWakeItem.name);
				if (!Zigfrak.playerInventory.AddItem(item)){
					Zigfrak.playerInventory.RewardCreditsInstead(item);
					item.Recycle();
				}
			} else OnUse();
		}
	}

	public virtual void OnUse(){
		if (interacting || !isInteractable || wasUsed) return;
		if (requireScenario != null && !Inventory.IsPlayerOnMission(requireScenario)) return;
		float distance = Vector3.Distance(Zigfrak.player.position, transform.position);
		// Checks run in order: range, line of sight, player disabled, minigame, busy, then
		// stealth.
		if (distance > maxDistance){
			if (trackingDistance != 0){
				Zigfrak.PlayClip(Zigfrak.game.errorSound);
				StatusConsole.Write(name + " is too far away! (>" + TargetAcquireUI.ShortNumber(maxDistance) + ")", Zigfrak.game.red);
			}
		} else if (!Guidance.HaveLineOfSight(Zigfrak.player, transform, null)){
			Zigfrak.PlayClip(Zigfrak.game.errorSound);
			StatusConsole.Write("Missing line of sight to " + name, Zigfrak.game.red);
		} else {
			if (onUseString == String.Empty) StatusConsole.Write("Interacting with " + name + "...", color);
			string action = null;
			if (!allowWhileDisabled && Zigfrak.playerTD.IsUnitDisabled()){
				action = verb.ToLower();
				StatusConsole.Write("You can't " + action + " " + name + " while disabled!", Zigfrak.game.orange);
				Zigfrak.PlayClip(Zigfrak.game.errorSound);
			} else if (disableDuringMinigame && Mission.minigame != null){
				InventoryUI.SetInspectMission(Mission.minigame);
				string usage = onUseString.ToLower();
				// Drops a trailing "..." so that "Hacking..." reads as "hacking" inside the
				// sentence.
				usage = Regex.Replace(usage, "\\.\\.\\.$", String.Empty);
				StatusConsole.Write("You must complete \"" + Mission.minigame.name + "\" before " + usage + " this " + name + ".", Zigfrak.game.orange);
				Zigfrak.PlayClip(Zigfrak.game.errorSound);
			} else if (current){
				action = current.onUseString.ToLower();
				action = Regex.Replace(action, "\\.\\.\\.$", String.Empty);
				StatusConsole.Write("You are busy " + action + " " + current.name + "...", Zigfrak.game.orange);
				Zigfrak.PlayClip(Zigfrak.game.errorSound);
			} else {
				if (requireUnstealthed){
					VectorThrust thrust = Zigfrak.player.GetComponent<VectorThrust>();
					if (thrust && thrust.stealth && thrust.stealth.engaged){
						Zigfrak.PlayClip(Zigfrak.game.errorSound);
						StatusConsole.Write(name + " can't see you!", color);
						return;
					}
				}
				// Set before the coroutine starts, because Interact does nothing unless
				// interacting is true. Repeated OnUse calls return here.
				interacting = true;
				StartCoroutine(Interact());
			}
		}
	}

	IEnumerator Interact() {
		if (interacting){
			if (onUseString != String.Empty) StatusConsole.Write(name + ": " +  onUseString, (color + Color.white)*0.5f);
			// With interactTime at zero or below, there is no wait and no beam, and current is
			// never set.
			if (interactTime > 0){
				if (beam) beam.target = Zigfrak.player;
				Zigfrak.PlayClip(Zigfrak.game.mouseOverBeep);
				interacting = true;
				interactedTime = Time.time;
				current = this;
				yield return new WaitForSeconds(interactTime);
			}
			interacting = false;
			current = null;
			if (beam) beam.target = null;
			// Any completed use cancels a pending auto-wake.
			if (autoWakeTime > 0){
				if(autoWakeTime > Time.time && useAbortsAutoWake) autoWakeTime = 0;
				autoWakeTime = 0;
			}
			if (canSeduce){
				// Succeeds when the roll is at or below seductionChance, so 0.25 succeeds about a
				// quarter of the time. The object is removed 2.5 s later either way.
				if(UnityEngine.Random.value > seductionChance){
					Zigfrak.PlayClip(Zigfrak.game.errorSound);
					StatusConsole.Write(Zigfrak.playerName + " failed to seduce:", Zigfrak.game.red, seductionItem);
				} else {
					Zigfrak.PlayClip(Zigfrak.game.mouseDownBeep);
					StatusConsole.Write(Zigfrak.playerName + " seduced:", Zigfrak.game.green, seductionItem);
					Zigfrak.playerInventory.AddItem(Item.Spawn(seductionItem.name));
				}
				canSeduce = false;
				wasUsed = true;
				verb = originalVerb;	
				Recycler.Deactivate(this.gameObject, 2.5f);
			} else if(spawnChance < 1 && UnityEngine.Random.value > spawnChance){
				Zigfrak.PlayClip(Zigfrak.game.errorSound);
				wasUsed = true;
				if (failedToSpawnMessage != String.Empty) StatusConsole.Write(failedToSpawnMessage, Zigfrak.game.red);
				// A failed spawn may leave the object seducible. If the player lacks seductionItem
				// and the side-effect roll passes, the object stays usable under the verb
				// "Seduce". Its next use takes the seduction branch.
				if (seductionItem != null && Zigfrak.playerInventory.GetItem(seductionItem.name) == null && UnityEngine.Random.value < seductionSideEffectChance){
					canSeduce = true;
					wasUsed = false;
					verb = "Seduce";
				} else Recycler.Deactivate(this.gameObject, objectDestroyTime);
			} else {
				if (requireItem){
					Item i = Zigfrak.playerInventory.GetItem(requireItem.name);
					// A missing item marks the object used with a 0.125 s timer, so the next slow
					// tick re-arms it and the player can retry. The required item is consumed only
					// when present.
					if (!i){
						StatusConsole.Write("Requires", Zigfrak.game.red, this.requireItem);
						Zigfrak.PlayClip(Zigfrak.game.errorSound);
						wasUsed = true;
						dispenserTimer = Time.time + 0.125f;
						yield break;
					}
					if (onUseString != String.Empty) StatusConsole.Write(onUseString, color);
					Zigfrak.playerInventory.RemoveItem(i);
					i.Recycle();
				}
				Zigfrak.Throw(ZigEvent.UsedPrefab, this.gameObject, null);
				Item item = null;
				if (replaceWithPrefab) {
					Transform par = transform.parent;
					// The parent is captured before this object is deactivated, so the replacement
					// can take the same parent.
					Recycler.Deactivate(this.gameObject);
					Transform t = null;
					// Chooses how DestroyOnEvent removes the replacement: pooled objects and units
					// are recycled differently.
					DestroyMethod m = new DestroyMethod();

					switch(replacementObjectType){
						case ReplacementObjectType.Pickup:
							item = replaceWithPrefab.GetComponent<Item>();
							t = Pickup.Spawn(item, this.transform.position);
							if (copyScale) t.localScale = transform.localScale;
							t.rotation = transform.rotation;
							if (objectDestroyTime > 0) Recycler.Deactivate(t.gameObject, objectDestroyTime);
							m = DestroyMethod.RecycleObject;
							break;
						case ReplacementObjectType.CombatUnit:
							CombatUnit c = CombatUnit.Spawn(replaceWithPrefab.name, 0, true);
							if (replacementUnitMutator) c.Mutate(replacementUnitMutator);
							t = c.transform;
							t.position = transform.position;
							if (copyScale) t.localScale = transform.localScale;
							t.rotation = transform.rotation;
							if (objectDestroyTime > 0) c.Recycle(objectDestroyTime);
							m = DestroyMethod.RecycleUnit;
							if (unitJoinsPlayerFormation) Zigfrak.playerUnit.petController.AddPet(c);
							break;
						case ReplacementObjectType.Prefab:
							t = Recycler.Activate(replaceWithPrefab, transform.position, transform.rotation);
							if(copyMesh){
								MeshFilter mf = transform.GetComponent<MeshFilter>();
								MeshFilter tmf = t.GetComponent<MeshFilter>();
								if (mf && tmf) tmf.mesh = mf.mesh;
							} 
							if (copyScale) {
								t.localScale = transform.localScale;
								BoxCollider bc = transform.GetComponent<BoxCollider>();
								BoxCollider tbc = t.GetComponent<BoxCollider>();
								if (bc && tbc){
									tbc.center = bc.center;
									tbc.size = bc.size;
								} 
							}
							if (objectDestroyTime > 0) Recycler.Deactivate(t.gameObject, objectDestroyTime);
							if (showNameOnWreck)
								t.name = name;
							m = DestroyMethod.RecycleObject;
							if (unitJoinsPlayerFormation){
								CombatUnit cu = t.GetComponent<CombatUnit>();
								if (cu != null) Zigfrak.playerUnit.petController.AddPet(cu);
							}
							break;
					}
					
					// Motion is copied only when neither body is kinematic, so the replacement
					// keeps drifting as the original did.
					if (GetComponent<Rigidbody>() && t.GetComponent<Rigidbody>()){
						if (!t.GetComponent<Rigidbody>().isKinematic &&
						    !GetComponent<Rigidbody>().isKinematic) {
							t.GetComponent<Rigidbody>().velocity = GetComponent<Rigidbody>().velocity;
							t.GetComponent<Rigidbody>().angularVelocity = GetComponent<Rigidbody>().angularVelocity;
						}
					}
					t.parent = par;
					if (spawnMessage != String.Empty)
						StatusConsole.Write(spawnMessage, Zigfrak.game.green);
					if (targetOnSpawn && Zigfrak.playerTA)
						Zigfrak.playerTA.SetTarget(t);
					// The replacement is always removed on UsedJumpDrive. A second event is
					// registered only when it differs, to avoid a duplicate registration.
					DestroyOnEvent.Register(t.gameObject, ZigEvent.UsedJumpDrive, m);
					if (destroyPrefabOnEvent != ZigEvent.None && destroyPrefabOnEvent != ZigEvent.UsedJumpDrive)
						DestroyOnEvent.Register(t.gameObject, destroyPrefabOnEvent, m);
				} else {
					if (objectDestroyTime != 0){
						DeactivationTimer t = this.gameObject.GetComponent<DeactivationTimer>();
						// An existing timer that ends sooner is kept. With objectDestroyTime at
						// 30, a timer with 10 s left stays, one with 40 s left is cut to 30, and a
						// Remaining of 0 counts as no timer.
						if (t == null || t.Remaining() == 0 || t.Remaining() > objectDestroyTime)
							Recycler.Deactivate(this.gameObject, objectDestroyTime);
					}
				}
				if (dispenserItems != null && dispenserItems.Length > 0){
					if (dispenseRandomItem){
						item = dispenserItems[UnityEngine.Random.Range(0, dispenserItems.Length)];
						// A container dispenses one random entry from its loot set. An empty set
						// dispenses nothing.
						if (item != null && item.type == ItemType.Container){
							LootTableSet lts = item.GetComponent<LootTableSet>();
							Item[] its = lts.itemSet.Items();
							if (its.Length == 0) item = null;
							else
								item = its[UnityEngine.Random.Range(0, its.Length)];
						}
						DispenseItem(item);
					} else {
						foreach (Item _item in dispenserItems){
							item = _item;
							DispenseItem(item);
						}
					}
					wasUsed = true;
					// At 0 or below, no timer is armed, so wasUsed stays set and the object works
					// once. With limit 5 and cooldown 5, each use re-arms after 5 s, and the fifth
					// use deactivates the object at 4.75 s, before it could re-arm.
					if (dispenserLimit > 0){
						dispenserTimer = Time.time + dispenserCooldown;
						dispenserRemaining -= 1;
						if (dispenserRemaining == 0)
							Recycler.Deactivate(this.gameObject, dispenserCooldown * 0.95f);
					}
				}
				// A container (a loot box) hands the player all it holds.
				Inventory contents = GetComponent<Inventory>();
				if (contents) Inventory.LootAll(contents, Zigfrak.playerInventory);
				Zigfrak.PlayClip(Zigfrak.game.mouseDownBeep);
				wasUsed = true;
				if (rewardXP > 0){
					// rewardXP is a fraction of the XP for the player's level: 0.1 of 2000 gives
					// 200. Amounts under 1 are dropped.
					float xp = Zigfrak.playerKC.XPForLevel() * rewardXP;
					if (xp >= 1) Zigfrak.playerKC.AddMetric(Metric.Experience, (int)xp);
				}
				yield return null;
			}
		}
	}

	/// <summary>
	/// Skips null items and items tied to a mission the player is not on. A mission item is skipped
	/// when it is non-repeatable and already in the history, or when any prerequisite is missing
	/// from the history. Otherwise it is queued as a pending mission or added to the inventory, and
	/// RewardCreditsInstead is called if it does not fit.
	/// </summary>
	public virtual void DispenseItem(Item item){
		if (item == null) return;
		Dictionary<string, bool> history = Zigfrak.playerKC.missionHistory;
		if (item.involvesMission && !Inventory.IsPlayerOnMission(item.involvesMission)) return;
		if (item.type == ItemType.Mission){
			Mission m = item.GetComponent<Mission>();
			if (!m.isRepeatable && history.ContainsKey(item.name)) return;
			bool canStart = true;
			if (m.prereqs != null && m.prereqs.Length > 0){
				foreach (Mission p in m.prereqs)
					if (!history.ContainsKey(p.name))
						canStart = false;
			}
			if (!canStart) return;
		}
		if (item.type == ItemType.Mission && queuePendingMissions) 
			InventoryUI.SetPendingMission(item.GetComponent<Mission>());
		else{
			// A prefab reference is turned into a fresh instance before it is added.
			if (!item.IsInstantiated()) item = Item.Spawn(item.name);
			if (!Zigfrak.playerInventory.AddItem(item)){
				Zigfrak.playerInventory.RewardCreditsInstead(item);
				item.Recycle();
			}
		}
	}

	/// <summary>
	/// Whole seconds left, truncated, so 3.7 gives 3. Returns 0 when auto-wake is off or has
	/// passed.
	/// </summary>
	public virtual int TimeUntilAutoWake(){
		int t = 0;
		return Time.time < autoWakeTime ? (int)(autoWakeTime - Time.time) : (int)t;
	}

	public virtual void Main(){
	}
}
