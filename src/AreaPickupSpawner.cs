/*
 * Keeps a container of pickups topped up, one spawn attempt at a time. Each wave is gated by a
 * wave timer, an optional check of what the player needs, area rules and an optional mission
 * binding. OnEnable starts a coroutine that polls every quarter second. Each poll either
 * reschedules the wave or goes on; the first pass that goes on only creates the container, and
 * later passes run separate despawn and spawn timers. Despawn culls the container's children by
 * mission, scenario, position and combat rules, and jump-drive or mission-end events trigger it.
 * DontAsk or a jump makes the next sweep remove every child.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityScript.Lang;
using Boo.Lang;

[Serializable]
public class AreaPickupSpawner : MonoBehaviour
{
	
	public Item[] items;
	private int itemIndex;
	public int maxActive;
	public int minSpacing;
	public float waveInterval;
	public float spawnTime;
	public float despawnTime;
	public float eliminationInterval;
	private float eliminationTimer;
	private bool spawned;
	private float waveTimer;
	private float spawnTimer;
	private float despawnTimer;
	private Vector3 pos;
	public int childCount;
	public GameObject childContainer;
	public string containerName;
	public Mission isLootForMission;
	public bool forceSpawn;
	private bool dontAskQuestions;
	public string[] requireAreas;
	public string[] disableInAreas;
	public bool isSpawnpoint;
	public bool containerIsSpawnpoint;
	public bool playerOnly;
	public bool inCombatOnly;
	private bool onMission;
	public bool expandContainers;
	public SpawnerCriteria criteria;
	
	public AreaPickupSpawner()
	{
		// With these defaults, minSpacing 20000 goes to CanSpawnHere, a wave comes every 120 s, a
		// spawn attempt every 5 s and a despawn sweep every 60 s.
		this.maxActive = 12;
		this.minSpacing = 20000;
		this.waveInterval = 120f;
		this.spawnTime = 5f;
		this.despawnTime = 60f;
		this.containerName = string.Empty;
		this.criteria = SpawnerCriteria.None;
	}
	
	virtual public void Awake()
	{
		// All timers start a full wave ahead. Awake at time 10 with defaults gives waveTimer 130,
		// spawnTimer 130 and despawnTimer 190, so nothing spawns during the first interval.
		waveTimer = Time.time + waveInterval;
		spawnTimer = waveTimer;
		despawnTimer = waveTimer + despawnTime;
		Zigfrak.Sub(ZigEvent.UsedJumpDrive, this.gameObject);
		if (isLootForMission)
		{
			Zigfrak.Sub(ZigEvent.AcceptedMission, this.gameObject);
			Zigfrak.Sub(ZigEvent.CompletedMissionObjectives, this.gameObject);
			Zigfrak.Sub(ZigEvent.AbortedMission, this.gameObject);
			Zigfrak.Sub(ZigEvent.HandedInMission, this.gameObject);
			// onMission is seeded from the inventory, so a mission accepted before this object
			// woke still counts.
			onMission = Inventory.IsPlayerOnMission(isLootForMission);
		}
		if (isLootForMission)
		{
			// A mission spawner with no areas of its own borrows the mission's areas, which are
			// used when the container is created.
			if (requireAreas == null || requireAreas.Length == 0)
				requireAreas = isLootForMission.requireAreas;
		}
	}
	
	/// <summary>
	/// Makes the next Despawn deactivate every child, whatever the rules; Despawn clears the flag
	/// afterwards.
	/// </summary>
	virtual public void DontAsk()
	{
		this.dontAskQuestions = true;
	}
		
	virtual public void OnEvent(RegistrarEvent __data)
	{
		if (__data.eventName == ZigEvent.UsedJumpDrive)
		{
			// A jump clears all pickups unconditionally, with the flag set only around this one
			// call.
			this.dontAskQuestions = true;
			Despawn();
			this.dontAskQuestions = false;
		}
		else
		{
			dontAskQuestions = false;
			if (!isLootForMission) return;
			if (!__data.obj1) return;
			var go = __data.obj1;
			// Mission events matter only when the event object's name matches the bound mission's
			// name.
			if (go.name != isLootForMission.name) return;
			if (__data.eventName == ZigEvent.AcceptedMission) onMission = true;
			else if (__data.eventName == ZigEvent.AbortedMission ||
				__data.eventName == ZigEvent.CompletedMissionObjectives ||
				__data.eventName == ZigEvent.HandedInMission ||
				__data.eventName == ZigEvent.FailedMission)
            {
				onMission = false;
				// Despawn recomputes onMission from forceSpawn and the inventory, so the false set
				// here can be overturned.
				Despawn();
			}
		}
	}
	
	virtual public void OnEnable()
	{
		var passThisObject = this;
		StartCoroutine(passThisObject.SlowUpdate());
	}

	private IEnumerator SlowUpdate()
	{
		while (true)
		{
			yield return new WaitForSeconds(.25f);
			_SlowUpdate();
		}
	}
	

	private void _SlowUpdate()
	{
		if (!Zigfrak.game) return;
		// playerOnly spawners act only while parented directly under the player transform.
		if (playerOnly && transform.parent != Zigfrak.player) return;
		
		if (Time.time >= waveTimer)
		{
			var doWait = true;
			
			switch (criteria)
			{
			case SpawnerCriteria.NeedAmmo:
			{
				// NeedAmmo keeps waiting unless an equipped weapon's ammo is below a third of its
				// limit. With a limit of 300, a count of 99 is below 99.9, so the wave goes ahead;
				// with no player inventory it keeps waiting.
				doWait = true;
				if (Zigfrak.playerInventory)
				{
					foreach (WeaponPort wp in Zigfrak.playerInventory.weaponPorts)
					{
						if (wp.item == null) continue;
						
						var ammoType = wp.item.ammoType;
						var count = Inventory.AmmoCount(ammoType);
						var limit = Inventory.AmmoLimit(ammoType);
						
						if (count < limit * 0.333f) // doWait is false if any ammo is below 1/3
						{
							doWait = false;
							break;
						}
					}
				}
				break;
			}
			case SpawnerCriteria.NeedArmor:
			{
				// NeedArmor goes ahead only at Level 8 or higher while the player unit has an
				// armor port.
				if (Zigfrak.playerKC && Zigfrak.playerKC.GetMetric(Metric.Level) >= 8 && Zigfrak.playerUnit.armorPort)
					doWait = false;
				break;
			}
			case SpawnerCriteria.NeedHealth:
			{
				// With maxHealth 100 and maxShield 60 the threshold is 160 × 0.625 = 100, so
				// health plus shield of 90 lets the wave go ahead.
				if (Zigfrak.playerTD && !(Zigfrak.playerTD.health + Zigfrak.playerTD.shield >= (Zigfrak.playerTD.maxHealth + Zigfrak.playerTD.maxShield) * 0.625f)) // doWait is false if player's health and shield is less than 5/8
					doWait = false;
				break;
			}
			case SpawnerCriteria.NeedPowerup:
			{
				if (Zigfrak.playerTD && !(Time.time >= Zigfrak.playerTD.LastCombatAction() + 5)) // doWait is false if player has been involved in combat in the last 5 seconds
					doWait = false;
				break;
			}
			default:
			{
				// SpawnerCriteria.None and any other unlisted value always go ahead.
				doWait = false;
				break;
			}
			}
			
			// inCombatOnly overrides the criteria and waits whenever the last combat action was
			// more than 5 s ago.
			if (inCombatOnly && Zigfrak.playerTD && !(Time.time <= Zigfrak.playerTD.LastCombatAction() + 5)) // doWait is true if player hasn't been involved in combat in the last 5 seconds
				doWait = true;
				
			
			if (doWait)
			{
				waveTimer = Time.time + waveInterval;
			}
			else
			{
				// While the elimination timer runs, the poll returns without touching waveTimer,
				// so the same check repeats a quarter second later.
				if (Time.time < eliminationTimer)
					return;
				
				if (disableInAreas != null && disableInAreas.Length != 0 && UniversalSpawnSettings.InRequiredArea(disableInAreas))
					return;
				
				// The first pass that goes on only creates the container, named after this
				// transform unless containerName is set. Spawning starts on a later poll.
				if (!childContainer)
				{
					if (containerName == string.Empty)
						containerName = transform.name + " pickup container";
					
					childContainer = UniversalSpawnSettings.MakeChildContainer(containerName, requireAreas, false);
				}
				else
				{
					if (!forceSpawn && isLootForMission)
					{
						// Mission loot retries in 10 s while the player is off the mission or
						// outside its area.
						if (!Inventory.IsPlayerOnMission(isLootForMission) || !isLootForMission.InRequiredArea())
						{
							waveTimer = Time.time + 10f;
							return;
						}
					}
					
					// Spawners that are neither forced nor mission-bound clear their pickups and
					// pause 10 s while a scenario mission is set.
					if (!forceSpawn && !isLootForMission && Mission.scenario)
					{
						Despawn();
						waveTimer = Time.time + 10f;
					}
					else
					{
						childCount = childContainer.transform.childCount;
						
						// After a full wave, a nonzero eliminationInterval holds spawning: the
						// timer is re-armed each pass until the container is empty, then spawned
						// is cleared so filling resumes. With an interval of 0, spawned is ignored
						// here.
						if (spawned && eliminationInterval != 0)
						{
							eliminationTimer = Time.time + eliminationInterval;
							
							if (childCount == 0)
								spawned = false;
						}
						else
						{
							// A main camera is required; without one this pass stops before either
							// timer runs.
							if (Camera.main)
								pos = Camera.main.transform.position;
							else
								return;
							
							// The despawn sweep runs on its own timer, independent of spawn
							// attempts.
							if (Time.time > despawnTimer)
							{
								despawnTimer = Time.time + despawnTime;
								Despawn();
							}
							
							if (Time.time > spawnTimer)
							{
								spawnTimer = Time.time + spawnTime;
								
								if (!forceSpawn && isLootForMission && !Inventory.IsPlayerOnMission(isLootForMission))
								{
									waveTimer = Time.time + waveInterval;
									spawnTimer = waveTimer + spawnTime;
								}
								else
								{
									// Each spawn attempt adds at most one pickup. With maxActive
									// 12 and spawnTime 5, filling takes at least 12 attempts,
									// about 60 s. A full container marks the wave spawned and
									// schedules the next one.
									if (childCount < maxActive)
									{
										Spawn();
									}
									else
									{
										spawned = true;
										waveTimer = Time.time + waveInterval;
									}
								}
							}
						}
					}
				}
			}
		}
	}
	
	virtual public void Despawn()
	{
		onMission = false;
		
		// Forced spawners and an active bound mission keep their pickups through the mission rule
		// below.
		if (forceSpawn || (isLootForMission && Inventory.IsPlayerOnMission(isLootForMission)))
			onMission = true;
		
		if (!childContainer) return;
		// The children are copied to a list first, so the loop does not walk the container's
		// transform while deactivating its children.
		var list = new System.Collections.Generic.List<Transform>();
		
		var obj1 = (Transform)null;
		
		foreach (Transform obj in childContainer.transform)
		{
			list.Add(obj);
			
			obj1 = obj;
		}
		
		foreach (Transform t in list)
		{
			obj1 = t;
			
			// The rules are checked in order, and the first one that matches deactivates the
			// child; children that match none are kept.
			if (dontAskQuestions)
			{
				Recycler.Deactivate(obj1.gameObject);
				continue;
			}
			
			if (isLootForMission && !onMission)
			{
				Recycler.Deactivate(obj1.gameObject);
				continue;
			}
			
			if (!forceSpawn && !isLootForMission && Mission.scenario)
			{
				Recycler.Deactivate(obj1.gameObject);
				continue;
			}
			
			if (UniversalSpawnSettings.ShouldDespawn(obj1.position))
			{
				Recycler.Deactivate(obj1.gameObject);
				continue;
			}
			
			// inCombatOnly pickups survive until 90 s after the player's last combat action.
			if (inCombatOnly && Zigfrak.playerTD && !(Time.time <= Zigfrak.playerTD.LastCombatAction() + 90)) // despawn if in combat only, and out of combat for 1.5 minutes
			{
				Recycler.Deactivate(obj1.gameObject);
				continue;
			}
		}

		list.Clear();
		list = null;
		// Clearing the flag here makes DontAsk and jumps affect only one sweep.
		dontAskQuestions = false;
	}

	virtual public void Spawn()
	{
		// The integer Range excludes its upper bound, so every index in items is reachable.
		itemIndex = UnityEngine.Random.Range(0, items.Length);
		
		var pos = Vector3.zero;
		
		// The position is chosen in priority order: the container's position, then this spawner's
		// position, then a random point. A random point that fails the spacing check skips this
		// attempt silently.
		if (containerIsSpawnpoint)
			pos = childContainer.transform.position;
		else if (isSpawnpoint)
			pos = transform.position;
		else
		{
			pos = UniversalSpawnSettings.RandomPosition();
			if (!UniversalSpawnSettings.CanSpawnHere(pos, minSpacing)) return;
		}
		
		var item1 = (Item)null;
		
		// A container item is replaced by a random entry from its loot table set, and an empty set
		// skips the attempt.
		if (expandContainers && items[itemIndex].type == ItemType.Container)
		{
			var tables = items[itemIndex].GetComponent<LootTableSet>();
			var itemArr = tables.itemSet.Items();
			if (itemArr.Length == 0)
				return;
			
			item1 = itemArr[UnityEngine.Random.Range(0, itemArr.Length)];
		}
		else
			item1 = items[itemIndex];
		
		if (!item1) return;
		
		if (item1.type == ItemType.Ammo)
			item1 = TakeDamage.ReplacementAmmoDrop(item1);
		
		var obj = Pickup.Spawn(item1, pos);
		
		// Parenting to the container is what makes the pickup count toward maxActive and makes
		// Despawn reach it.
		if (obj)
			obj.parent = childContainer.transform;
		else
			Debug.LogError(this.name + " could not spawn pickup for " + item1.name);
	}
	
	public void Main()
	{
	}

}
