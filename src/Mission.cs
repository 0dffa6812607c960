/*
 * Tracks one quest attached to an Item and decides when its objectives are met. OnEvent receives
 * registrar events for the player-owned mission item. When an item is added or equipped, it calls
 * IsComplete, which runs _IsComplete to count the required items in the bag and the equipped
 * inventory. _IsComplete then moves missionState forward, rebuilds progressString and the icon,
 * and on completion fires the completion side effects. UpdateWaypoints turns waypoint names into
 * transforms through PositionManager, and AbortFromInventory takes everything down again. The
 * static scenario field and the haveItemCounts array are shared between these paths.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

[System.Serializable]
public class Mission : MonoBehaviour {
	[Multiline]
	public string flavorText;
	public string completionHint;
	public Color completionHintColor = Color.green;
	public Mission[] prereqs;
	public Mission followupMission;
	public Item[] requireItems;
	/// <summary>
	/// Read in parallel with requireItems by index, so it must be at least as long as requireItems.
	/// </summary>
	public int[] requireItemCounts;
	/// <summary>
	/// Optional display labels by index; a missing or empty entry falls back to the required item's
	/// name.
	/// </summary>
	public string[] requireItemLabels;
	/// <summary>
	/// Per-requirement counts parallel to requireItems, allocated lazily and written by
	/// _IsComplete; OnEvent reads them right after calling IsComplete.
	/// </summary>
	int[] haveItemCounts;
	List<string> haveItemStrings;

	/// <summary>
	/// Also becomes waypointNames in Awake when no waypoint names are set.
	/// </summary>
	public string[] requireAreas;
	public Item[] spawnItems;
	public Item[] rewardItems;
	public bool sendRewardToBank;
	public bool hideRewardItems;
	public Item[] rewardChoiceItems;
	public int rewardChoiceCount;
	public bool[] rewardChoiceActive;
	public CurrencyType rewardCurrencyType;
	public int rewardCurrencyAmount;
	public ResearchType rewardResearchType;
	public int rewardResearchAmount;
	public ResourceType[] rewardResourceType;
	public int[] rewardResourceAmount;

	public Metric[] rewardMetricType;
	public int[] rewardMetricAmount;

	public Item[] involvesItems;
	public bool autocomplete;
	public bool remoteHandin;
	public bool isAbortable = true;
	public bool isRepeatable;
	public Mission[] repeatablePrereqs;
	public bool hiddenWhenRepeatable;

	public bool useRepeatableRewards = true;
	public Item[] repeatableRewardItems;
	public int repeatableRewardExperience;

	public string[] waypointNames;
	public string handinWaypointName;
	public Transform[] waypoints;

	[System.NonSerialized]
	public static Mission scenario;
	public bool isScenario;
	public float timeLimit;
	public AudioClip scenarioMusic;
	public int scenarioMusicPriority = 250;
	public ZigEvent scenarioMusicFadeEvent = ZigEvent.CompletedMissionObjectives;
	public bool abortsScenario;

	public AudioClip voiceover;
	public MissionState missionState;
	public string progressString = string.Empty;

	public bool requiresRegistration;
	public bool isUnfinished;

	public string displayName = string.Empty;

	public Mission failFollowup;

	public bool disablesUnit;
	public bool undockOnComplete;

	public bool forceDocking;
	public string forceDockingTargetName = string.Empty;

	public bool permitDocking = true;
	public string[] permitJumpTargets;

	public bool setJumpTarget = true;
	public bool hideItemsUntilDocked;

	public UnitType requiresUnitType = UnitType.Small;
	public TechType requiresTechType = TechType.Human;

	public string completionBanner = string.Empty;

	public bool isMinigame;
	[System.NonSerialized]
	public static Mission minigame;
	string originalUnitName = string.Empty;
	int originalSlot;
	float startTime;

	Item myItem;

	public string flipSectorName = string.Empty;
	public Faction flipSectorToFaction = Faction.None;
	public Faction flipSectorToFactionOnFail = Faction.None;

	public bool pauseOnAdd;

	public bool saveCheckpoint;
	public string saveCheckpointFilename = string.Empty;

	public Vector3 origin;
	public float range = 125000.0f;

	/// <summary>
	/// Cache for InRequiredArea on scenario missions, so the area and range checks don't run every
	/// frame.
	/// </summary>
	int lastRangeCheckFrame;
	bool lastRangeValue;

	public bool infiniteAmmo;
	public bool clearLastChance = true;

	/// <summary>
	/// Purges items tagged with this mission's name, then for each spawnItems name removes and
	/// recycles one match from the bag and one from the equipped inventory, unequipping the latter
	/// first.
	/// </summary>
	public virtual void PurgeGiftedItems(Inventory inventory) {
		inventory.PurgeMissionItems(name);

		Item i = null;

		foreach (var item in spawnItems) {
			i = inventory.GetItem(item.name);

			if (i) {
				inventory.RemoveItem(i);
				i.Recycle();
			}

			i = inventory.equippedInventory.GetItem(item.name);

			if (i) {
				inventory.Unequip(i);
				inventory.RemoveItem(i);
				i.Recycle();
			}
		}
	}

	/// <summary>
	/// The messages use DontRequireReceiver, so nothing fails when no component handles them.
	/// Destroy is deferred by Unity, so gameObject is still valid for the AbortedMission event
	/// thrown afterwards.
	/// </summary>
	public virtual bool AbortFromInventory(Inventory inventory) {
		gameObject.SendMessage("DontAsk", SendMessageOptions.DontRequireReceiver);
		gameObject.SendMessage("Despawn", SendMessageOptions.DontRequireReceiver);

		PurgeGiftedItems(inventory);
		inventory.RemoveItem(myItem);

		StatusConsole.Write("Aborted mission: " + myItem.name);
		Debug.Log("Aborted mission \"" + name + "\" at " + Time.realtimeSinceStartup);

		Destroy(gameObject);
		if (scenario == this) scenario = null;
		Zigfrak.Throw(ZigEvent.AbortedMission, gameObject, null);
		return true;
	}

	/// <summary>
	/// IsComplete runs first, so missionState is current before choosing between the hand-in
	/// waypoint and the objective waypoints. Names that don't resolve are dropped.
	/// </summary>
	void UpdateWaypoints() {
		var pm = PositionManager.current;

		if (!pm) return;

		IsComplete(Zigfrak.playerInventory);

		var list = new List<Transform>();
		Transform target = null;

		if (missionState == MissionState.Completed) {
			if (!string.IsNullOrEmpty(handinWaypointName) && handinWaypointName != string.Empty) {
				target = pm.LookupJumpTarget(handinWaypointName);
				if (target) list.Add(target);
			}
		} else {
			foreach (var wp in waypointNames) {
				target = pm.LookupJumpTarget(wp);
				if (target) list.Add(target);
			}
		}

		if (list.Count != 0) {
			waypoints = list.ToArray();

			// Only the active scenario steers the jump target, and only when the first waypoint
			// differs from the current target, so an unchanged target isn't set again.
			if (scenario == this && setJumpTarget) {
				if (list[0] != pm.lastTarget) pm.SetJumpTarget(list[0]);
			}
		} else {
			// With no resolved targets, waypoints becomes null rather than an empty array.
			list = null;
			waypoints = null;
		}
	}

	public virtual void Awake() {
		if (isScenario) Zigfrak.Sub(ZigEvent.AcceptedMission, gameObject);

		if (requireAreas != null && requireAreas.Length != 0)
			if (waypointNames == null || waypointNames.Length == 0) waypointNames = requireAreas;

		// Derives a display name: "Rescue (Part 2)(Clone)" loses "(Clone)" in the first pass, then
		// the trailing " (Part 2)" in the second, leaving "Rescue".
		if (displayName == string.Empty) {
			displayName = Regex.Replace(name, @"\(Clone\)$", string.Empty);
			displayName = Regex.Replace(displayName, @"\s+\(.*?\)$", string.Empty);
		}

		// A one-character hint is cleared, so the later non-empty checks skip it.
		if (completionHint.Length == 1) completionHint = string.Empty;

		// Cached here; later methods dereference myItem.
		myItem = GetComponent<Item>();

		UpdateImage();
	}

	public virtual void OnEvent(RegistrarEvent e) {
		// Reacts only for a mission owned by the player, behind the same gates that _IsComplete
		// applies.
		if (!myItem.owner || myItem.owner != Zigfrak.player) return;

		if (!IsShipAppropriate(Zigfrak.playerDelegate)) return;
		if (requiresRegistration && MasterMenu.hash == string.Empty) return;
		if (isUnfinished) return;

		if (haveItemCounts == null) haveItemCounts = new int[requireItems.Length];

		if (e.eventName == ZigEvent.ShouldUpdateWaypoints) {
			UpdateWaypoints();
		} else if (e.eventName == ZigEvent.AddedItemToInventory || e.eventName == ZigEvent.EquippedItem || e.eventName == ZigEvent.AcceptedMission) {
			if (!e.obj1) return;
			
			Item i = e.obj1.GetComponent<Item>();
			
			if (!i) {
				Debug.LogError("BUG: Mission " + name + " has no item attached", transform);
				return;
			}

			// An event about this mission's own item requests a waypoint refresh.
			if (i.transform == transform) PositionManager.updateWaypoints = true;

			

			if (e.eventName == ZigEvent.AcceptedMission && i.transform == transform) {
				startTime = Time.time;
				if (voiceover) Voiceover.current.Play(voiceover);

				// The music box is tied to this object and subscribed to its fade event, which
				// defaults to CompletedMissionObjectives.
				if (isScenario && scenarioMusic) {
					var go = new GameObject();
					go.name = "Music Box (" + name + ")";
					
					var mb = go.AddComponent<MusicBox>();
					mb.priority = scenarioMusicPriority;
					mb.clips = new AudioClip[] {scenarioMusic};
					mb.fadeEvent = scenarioMusicFadeEvent;
					mb.requireTarget = gameObject;

					Zigfrak.Sub(mb.fadeEvent, mb.gameObject);
				}
			} else if (e.obj2 && i.involvesMission && i.involvesMission.name == name) {
				var itemName = i.name;

				var inventory = e.obj2.GetComponent<Inventory>();

				int x = -1;

				// Finds the first requirement whose name matches; an item this mission doesn't
				// require produces no subtitle.
				for (int n = 0; n < requireItems.Length; ++n) {
					var iName = requireItems[n].name;

					if (iName == itemName) {
						x = n;
						break;
					}
				}

				if (x == -1) return;

				// Captured before IsComplete, so the hint is written only when this event moves
				// the mission into Completed.
				var lastState = missionState;

				var complete = IsComplete(inventory);

				int count = haveItemCounts[x];
				int reqCount = requireItemCounts[x];

				string label = null;
				if (requireItemLabels != null && requireItemLabels.Length > x && requireItemLabels[x] != string.Empty)
					label = requireItemLabels[x];
				else
					label = itemName;

				// For example, 3 of 5 ore shows "Ore: 3/5" dimmed to 0.875 white, and 5 of 5 shows
				// it in full white.
				var color = count >= reqCount ? Color.white : Color.white * 0.875f;

				SubtitleConsole.Write(label + ": " + count + "/" + reqCount, color);

				if (completionHint != string.Empty && lastState != MissionState.Completed) {
					if (complete) WriteCompletionHint();
				}
			}
		} else if (e.eventName == ZigEvent.ChangedGalaxy) {
			PositionManager.updateWaypoints = true;
		}
	}

	public virtual void WriteCompletionHint() {
		SubtitleConsole.Write(completionHint, completionHintColor);
	}

	public virtual IEnumerator WriteCompletionHintDelayed() {
		yield return new WaitForSeconds(0.125f);
		WriteCompletionHint();
	}

	public virtual void OnDisable() {
		if (name == "Lost Souls (Part 2)") {
			Debug.LogError(name + " was disabled");
		}
	}

	/// <summary>
	/// For scenarios with an item, the combined area-and-range result is recomputed only once the
	/// frame count passes the last check by more than 5. Every other mission checks the area alone
	/// on each call.
	/// </summary>
	public virtual bool InRequiredArea() {
		if (isScenario && myItem != null) {
			if (Time.frameCount > lastRangeCheckFrame + 5) {
				lastRangeValue = UniversalSpawnSettings.InRequiredArea(requireAreas);
				if (lastRangeValue) {
					lastRangeValue = UniversalSpawnSettings.InRange();
				}
				lastRangeCheckFrame = Time.frameCount;
			}
			return lastRangeValue;
		} else {
			return UniversalSpawnSettings.InRequiredArea(requireAreas);
		}
	}

	/// <summary>
	/// Returns false without an item. A failed mission with a fail faction flips the named sector,
	/// or the current one, and removes itself. An autocompleting mission with a fail follow-up is
	/// replaced by a fresh follow-up when it fails, and also when its objectives are unmet and
	/// timeLimit is zero.
	/// </summary>
	public virtual bool IsComplete(Inventory inventory) {
		if (myItem == null) {
			return false;
		}
		var c = _IsComplete(inventory);
		if (missionState == MissionState.Failed) {
			if (flipSectorToFactionOnFail != Faction.None) {
				if (flipSectorName == string.Empty) {
					Sector.FlipCurrentSector(flipSectorToFactionOnFail);
				} else {
					Sector.FlipNamedSector(flipSectorName, flipSectorToFactionOnFail);
				}
				Destroy(gameObject);
				inventory.RemoveItem(myItem);
				return false;
			}
		}
		if (autocomplete && failFollowup) {
			if (missionState == MissionState.Failed || (!c && timeLimit == 0)) {
				Destroy(gameObject);
				inventory.RemoveItem(myItem);
				var followItem = Instantiate(failFollowup) as Mission;
				// Restores the prefab name, because Instantiate appends "(Clone)" and missions are
				// matched by name elsewhere.
				followItem.name = failFollowup.name;
				inventory.AddItem(followItem.ItemReference());
				InventoryUI.SetInspectMission(followItem);
			}
		}
		return c;
	}

	/// <summary>
	/// Failed and Completed states are sticky, so the completion side effects below run only on the
	/// call that makes the transition.
	/// </summary>
	bool _IsComplete(Inventory inventory) {
		if (!IsShipAppropriate(Zigfrak.playerDelegate)) return false;
		if (requiresRegistration && MasterMenu.hash == string.Empty) return false;
		if (isUnfinished) return false;
		if (missionState == MissionState.Failed) return false;
		if (missionState == MissionState.Completed) return true;

		if (!UniversalSpawnSettings.InRequiredArea(requireAreas)) return false;

		if (haveItemCounts == null) haveItemCounts = new int[requireItems.Length];

		if (haveItemStrings != null) haveItemStrings.Clear();
		else haveItemStrings = new List<string>();

		bool met = true;
		bool haveAny = false;

		// Null requirements are skipped and never block completion.
		for (int i = 0; i < requireItems.Length; ++i) {
			if (requireItems[i] == null) {
				continue;
			}
			
			var itemName = requireItems[i].name;
			var reqCount = requireItemCounts[i];

			int count;
			
				// Currency is read from the player's currency store by type; other items count
				// charges in the bag plus the equipped inventory.
				if (requireItems[i].type == ItemType.Currency) {
					count = inventory.kc.GetCurrency((object)requireItems[i].currencyType);
				} else {
					count = inventory.GetChargesCount(itemName);
					count += inventory.equippedInventory.GetChargesCount(itemName);
				}
				
				haveItemCounts[i] = count;
				
				string label = null;
				if (requireItemLabels != null && requireItemLabels.Length > i && requireItemLabels[i] != string.Empty)
					label = requireItemLabels[i];
				else
					label = itemName;
				
				// Only shortfalls are listed. For example, needing 2 ore and 1 key while holding 2
				// ore gives met false and haveAny true, so the state is InProgress with
				// progressString "Key: 0/1".
				if (count < reqCount) {
					haveItemStrings.Add(label + ": " + count + "/" + reqCount);
					met = false;
				} else if (count > 0) {
					haveAny = true;
				}
		}

		// InProgress is never demoted back to Accepted, even when the counts drop to zero.
		if (met) {
			missionState = MissionState.Completed;
			PositionManager.updateWaypoints = true;
		} else if (haveAny) {
			missionState = MissionState.InProgress;
		} else if (missionState != MissionState.InProgress) {
			missionState = MissionState.Accepted;
		}

		UpdateImage();

		if (haveItemStrings.Count != 0) progressString = string.Join("\n", haveItemStrings.ToArray());
		else progressString = string.Empty;

		if (missionState == MissionState.Completed) {
			if (undockOnComplete) {
				// When docked as the slave side, the target dock is undocked instead.
				if (Zigfrak.playerDock.isSlave && Zigfrak.playerDock.targetDock)
					Zigfrak.playerDock.targetDock.SetUndocked();
				else
					Zigfrak.playerDock.SetUndocked();
			}

			// Compares by name, so a scenario with the same name is not aborted.
			if (abortsScenario && scenario && scenario.name != this.name) {
				scenario.AbortFromInventory(Zigfrak.playerInventory);
			}

			Zigfrak.Throw(ZigEvent.CompletedMissionObjectives, gameObject, null);
			if (autocomplete) MissionEndpoint.HandinMission(this);
			else InventoryUI.SetInspectMission(this);

			if (requireItems != null && requireItems.Length != 0)
				Zigfrak.PlayClip(Zigfrak.game.missionCompleteSound);
			
			// The hint is appended to the progress text and cleared from the item description when
			// identical, so it isn't shown twice.
			if (inventory.drawGUI && !string.IsNullOrEmpty(completionHint) && completionHint != string.Empty) {
				if (string.IsNullOrEmpty(progressString) || progressString == string.Empty)
					progressString = completionHint;
				else
					progressString += "\n\n" + completionHint;

				if (completionHint == myItem.description)
					myItem.description = string.Empty;
			}
		}

		return missionState == MissionState.Completed;
	}

	public virtual Item GetItem() {
		return (myItem) ? myItem : GetComponent<Item>();
	}

	/// <summary>
	/// Completed wins; a repeatable mission that hasn't started, or is already in the player's
	/// mission history, shows the repeat icon, and anything else shows pending.
	/// </summary>
	public virtual void UpdateImage() {
		if (!Zigfrak.game) return;
		
		if (missionState == MissionState.Completed) {
			myItem.image = Zigfrak.game.missionCompleteTexture;
		}
		else if (isRepeatable && missionState == MissionState.None) {
			myItem.image = Zigfrak.game.missionRepeatTexture;
		}
		else if (isRepeatable && myItem.owner == Zigfrak.player && Zigfrak.playerKC && Zigfrak.playerKC.missionHistory.ContainsKey(name)) {
			myItem.image = Zigfrak.game.missionRepeatTexture;
		} else {
			myItem.image = Zigfrak.game.missionPendingTexture;
		}
	}

	public virtual Item ItemReference() {
		return myItem;
	}

	/// <summary>
	/// A requirement of None on either field imposes no constraint; tech compatibility is delegated
	/// to Item.IsTechCompat.
	/// </summary>
	public virtual bool IsShipAppropriate(CombatUnit unit) {
		if (unit == null) return false;

		if (requiresUnitType != UnitType.None && requiresUnitType != unit.type) return false;
		if (requiresTechType != TechType.None && !Item.IsTechCompat(requiresTechType, unit.techType)) return false;

		return true;
	}
}
