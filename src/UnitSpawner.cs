/*
 * Keeps waves of pooled combat units coming for a faction, and recycles them when they stray, time
 * out, or when the mission state changes. Awake preorders the unit names from UnitPrespawner, sets
 * the timers, builds or adopts a container, and subscribes to jump, mission and recycle events,
 * which OnEvent handles. OnEnable resets the timers and starts SlowUpdate, which runs _SlowUpdate
 * every spawnTime seconds, or every waveInterval once the container held maxActive units.
 * _SlowUpdate checks timers, mission state, required areas and kill counters before calling Spawn.
 * Spawn picks a random name, position and level and builds the unit through SpawnWithMutator.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

//This script spawns an array of Units, with a wave interval.
[System.Serializable]
public class UnitSpawner : MonoBehaviour 
{
    //Important things to set
	public string[] unitNames;                //The names of units that can be spawned.
	       /// <summary>
	       /// Picked at random in Spawn and used only there to index unitNames.
	       /// </summary>
	       int unitIndex;                     //The index for the units that can be spawned.

    //Optional things to set
	public bool spawnWithItems            = true;  //If spawned units start with items.
	/// <summary>
	/// Awake clamps this to UnitPrespawner.maxListSize.
	/// </summary>
	public int  maxActive                 =    4;  //The maximum number of Unit spawns that can be active at one time.
	/// <summary>
	/// Passed to UniversalSpawnSettings.CanSpawnHere only for random positions, not when
	/// containerIsSpawnpoint or spawnPoint fixes the position.
	/// </summary>
	public int  minSpacing                = 2500;  //The minimum distance units must be from each other when spawned..
	public float waveInterval             =  120;  //The time in seconds to wait before trying to spawn more units.
	public float spawnTime                =   5;   //How often to check for previous spawns.
	/// <summary>
	/// Stacked on the first wave time, so with waveInterval 120 and despawnTime 60 the first
	/// despawn check comes 180 seconds after enable. After that, each check pushes the next one
	/// despawnTime ahead.
	/// </summary>
	public float despawnTime              =  60;	//If units are spawned, but do not engage the player within this period, they will be despawned.
	/// <summary>
	/// Zero turns off the elimination branch in _SlowUpdate, so spawning resumes on the wave timer
	/// whether or not the old wave is gone.
	/// </summary>
	public float eliminationInterval      =   0;	//How long after a wave has fully spawned to wait before trying to spawn another wave.
	       float waveTimer;                       //Keeps track of elapsed time between waves.
	       float spawnTimer;                      //Keeps track of elapsed time between spawns.
	       float despawnTimer;                    //Keeps track of elapsed time until despawning.
	       float eliminationTimer;                //Keeps track of elapsed time after a wave has been eliminated.
	       bool spawned;                          //If units are currently spawned.
	       /// <summary>
	       /// Refreshed from the container in _SlowUpdate. SlowUpdate reads this last-seen value to
	       /// pick its wait.
	       /// </summary>
	       int childCount;

	//Optional things for special situations
	public    bool shareMaterials = true;       //If enemies will share materials from this spawner or their prefabs.
	         Material[] myMaterials;            //Materials to share for spawned units.
	public        Transform target;             //Current target to share with spawned units.
	public         GameObject childContainer;   //Container to hold spawned units.
	/// <summary>
	/// If empty, MakeChildContainer fills it with this object's name plus " Escorts".
	/// </summary>
	public             string containerName = string.Empty;    //Name of the container usually made for units like this, can be checked for existence in end-game script.
	               int total;                   //Keep track of spawn count.
	public        Transform spawnPoint;         //Location to spawn units
	public             bool containerIsSpawnpoint;  //Container is also spawn point.
	public            Faction faction;           //Faction this spawner represents.
	/// <summary>
	/// Filled by Spawn and by MakeChildContainer adopting existing children. Entries are removed by
	/// RecycledUnit events and the despawn methods.
	/// </summary>
	public List<CombatUnit>   units;             //A list of current CombatUnits rather than strings. Tied to a family unit.
	public       UnitMutator  mutator;           //A unit mutator that can be applied instead of protoype mutators.
	public          Mission  isSpawnerForMission;//Mission this is a spawner for.
	public             bool  onMission;          //If this spawner knows the player is on a the spawner's mission.
	public             bool  isImportant;        //Mark this if units should not despawn because player is not on a mission.
	public              int  defaultLevel;       //The level to spawn these units at.
	public              int  additionalLevel=0;  //Level offset.
	public             bool  inheritAreas = true;//If spawned units inherit area restrictions from the related mission.
	public           string  [] requireAreas;    //Restricted arrays spawned unit can appear in.
	       /// <summary>
	       /// Set by DontAsk. The next Despawn then recycles every unit and clears it.
	       /// </summary>
	       bool dontAskQuestions;                //Hack to despawn poorly syncd previously spawned children.
	public           string  waveMessage;        //Message to display when units of this hostility show up.
	       /// <summary>
	       /// Cleared by IncrementWaveTimer and ResetTimers, so waveMessage can show at most once
	       /// per wave.
	       /// </summary>
	       bool alerted = false;
	       float nextAlertTime = 0;
	[System.NonSerialized]
	static float nextAudioAlertTime = 0;

	//Additional things for massive support
	public  bool spawnJumpEffect = true;         //Spawn units with a jump effect, defaults to true for versioning.
	public  bool playerOnly;                     //Only spawn units if the player object is currently a direct transform child of this spawner object.
	public  bool persistAcrossMissions;          //Spawner will not despawn children at the end of a scenario.
	public  Mission spawnAfterMission;           //Spawner will not spawn until this mission is complete.
	public  Mission despawnAfterMission;         //Spawner will not despawn until this mission is complete.
	public  bool autoLook;                       //If true, the camera will focus spawned enemies on their appearance.
	public  bool stealCameraFocus;               //If true, spawned enemies can steal focus from the scenario.
	public  bool lookAtPlayer;                   //If true, spawned enemies will face the player, or the camera if the player is inactive.
	public  bool inactiveDuringScenario;         //Dangerous option. If true, spawner will not activate until the player re-spawns in the same scenario.
	/// <summary>
	/// Set to the camera's attract time after a focus steal. No other steal happens before then.
	/// </summary>
	private float stealFocusTimer;               //Prevent focus theif from changing camera focus every few seconds.
	private bool  isQuitting;                    //If this spawner is cleaning up for an application quit.
	private bool isDestroying;                   //If this spawner is destroyed.
	public  bool scaleToThreatLevel;             //If true, units are scaled to match threat level.  Unfair.
	public  bool inactiveAfterScenario = false;  //If true, we go inactive after a scenario is complete.
	       /// <summary>
	       /// Set in _SlowUpdate when inactiveAfterScenario. Only the UsedJumpDrive event clears
	       /// it, and while set only the despawn check runs.
	       /// </summary>
	       bool waitingForJump = false;          //If we are waiting for a scenario to end before despawning.
	public bool joinPlayerFormation = false;     //If spawned units will enter player's pet controller.

	//Kill to Spawn
	public  string[] requireCounters;            //The route spawning kills must go to.
	/// <summary>
	/// Paired with requireCounters by index: counter i must reach requireCounts[i]. It must be at
	/// least as long as requireCounters.
	/// </summary>
	public      int[] requireCounts;             //The required counts needed for each named counter.

	[System.NonSerialized]
	static string systemName = "System";         //Universe to spawn units in.
	[System.NonSerialized]
	static string escortsString = " Escorts";    //Container name ending.
	
	//Make a list of units.
	public virtual void Awake()
	{
		// Keeps the active cap within what the prespawner's lists can hold.
		if (maxActive > UnitPrespawner.maxListSize) maxActive = UnitPrespawner.maxListSize;

		// Such spawners switch themselves off unless the player is inside their mission window.
		if (inactiveDuringScenario && !IsBetweenMissions())
		{
			gameObject.SetActive(false);
		}
		else
		{
			if (!inactiveDuringScenario)
			{
				// A start or end mission makes the spawner persistent, unless it is
				// inactiveDuringScenario.
				if (spawnAfterMission || despawnAfterMission) persistAcrossMissions = true;
			}
			if (UnitPrespawner.current)
			{
				bool needsRefill = false;
				// Preorders names the prespawner lacks. If any preorder fails, the next refill is
				// moved up to at most 2.5 seconds from now, never later.
				foreach (string unit in unitNames)
				{
					if (UnitPrespawner.current.units == null || !UnitPrespawner.current.units.ContainsKey(unit))
					{
						if (!UnitPrespawner.current.Preorder(unit)) needsRefill = true;
					}
				}
				if (needsRefill && UnitPrespawner.current.nextRefillTime > Time.time + 2.5f)
				{
					UnitPrespawner.current.nextRefillTime = Time.time + 2.5f;
				}
			}
			units = new List<CombatUnit>();
			// The first wave waits a full waveInterval. OnEnable's ResetTimers sets the same
			// values.
			waveTimer = Time.time+waveInterval;
			spawnTimer = waveTimer;
			despawnTimer = waveTimer+despawnTime;
			// Areas set on this spawner win; only an empty list is copied from the mission.
			if (inheritAreas)
			{
				if (isSpawnerForMission)
				{
					if (requireAreas == null || requireAreas.Length == 0) requireAreas = isSpawnerForMission.requireAreas;				
				}
				else if (spawnAfterMission)
				{
					if (requireAreas == null || requireAreas.Length == 0) requireAreas = spawnAfterMission.requireAreas;				
				}
			}
			// Built before subscribing. Making the container also adopts units already in it.
			if (!childContainer) MakeChildContainer();
			Zigfrak.Sub(ZigEvent.UsedJumpDrive,gameObject);
			Zigfrak.Sub(ZigEvent.AcceptedMission,gameObject);
			Zigfrak.Sub(ZigEvent.RecycledUnit,gameObject);
			// Only mission-bound or persistent spawners listen for mission outcomes. onMission
			// starts from the current mission window or the player's accepted missions.
			if (isSpawnerForMission || persistAcrossMissions)
			{
				Zigfrak.Sub(ZigEvent.CompletedMissionObjectives,gameObject);
				Zigfrak.Sub(ZigEvent.AbortedMission,gameObject);
				Zigfrak.Sub(ZigEvent.FailedMission,gameObject);
				Zigfrak.Sub(ZigEvent.HandedInMission,gameObject);
				if (persistAcrossMissions) onMission = IsBetweenMissions();
				else if (isSpawnerForMission) onMission = Inventory.IsPlayerOnMission(isSpawnerForMission);
			}
		}
	}
		
	public virtual void AddUnit(CombatUnit unit)
	{
		units.Add(unit);
	}
	
	public virtual void OnEvent(RegistrarEvent @event)
	{
		// A jump resets the timers, clears waitingForJump and recycles every unit, whatever the
		// mission state.
		if (@event.eventName == (ZigEvent.UsedJumpDrive))
		{
			ResetTimers();
			waitingForJump = false;
			DespawnAll();
		}
		else
		{
			if (!@event.obj1) return;
			GameObject obj = @event.obj1;
			if (!obj) return;
			// Arrives for any recycled unit; removing one not in the list does nothing.
			if (@event.eventName == ZigEvent.RecycledUnit)
			{
				units.Remove(obj.GetComponent<CombatUnit>());
				return;
			}
			// Persistent spawners don't check which mission the event names. Any event outside
			// their window despawns.
			if (persistAcrossMissions)
			{
				if (!IsBetweenMissions())
				{
					onMission = false;
					Despawn();
					return;
				}
			}
			else
			{
				// Non-persistent spawners only react to their own mission, matched by object name.
				if (isSpawnerForMission == null) return;
				if (obj.name != isSpawnerForMission.name) return;
			}
			// Completed objectives count only when the faction hates the player; otherwise the
			// event is ignored.
			if (@event.eventName == ZigEvent.CompletedMissionObjectives)
			{
				if (TargetAcquire.ReputationForFaction(faction, Zigfrak.playerTA.faction) != Reputation.Hated)
				{
					return;
				}
			}
			if (@event.eventName == (ZigEvent.AcceptedMission))
			{
				onMission = true;
			}
			else if (!persistAcrossMissions)
			{
				// Any ending of the mission clears onMission, and Despawn then recycles all units.
				if (@event.eventName == ZigEvent.AbortedMission || @event.eventName == ZigEvent.FailedMission || @event.eventName == ZigEvent.CompletedMissionObjectives || @event.eventName == ZigEvent.HandedInMission)
				{
					onMission = false;
					Despawn();
				}
			}
		}
	}

	public virtual void OnApplicationQuit()
	{
        isQuitting = true;
    }

	public virtual void OnDestroy()
	{
        isDestroying = true;
    }

	public virtual void OnDisable()
	{
		// Teardown is left alone; only a disable during a running CutScene on this same transform
		// turns it back on.
		if (isQuitting || isDestroying) return;
		if (gameObject == null) return;
		if (CutScene.current && CutScene.current.transform == transform)
		{
			gameObject.SetActive(true);
		}
    }
	
	/// <summary>
	/// Only postpones the next wave; spawnTimer and despawnTimer stay as they are.
	/// </summary>
	public virtual void IncrementWaveTimer()
	{
		waveTimer = Time.time+waveInterval;
		alerted = false;
	}
	
	public virtual void ResetTimers()
	{
		waveTimer = Time.time+waveInterval;
		spawnTimer = waveTimer;
		despawnTimer = waveTimer+despawnTime;
		// Zero leaves the elimination gate open at once.
		eliminationTimer = 0;
		spawned = false;
		nextAlertTime = 0;
		alerted = false;
	}

	public virtual void OnEnable()
	{
        ResetTimers();
		StartCoroutine(SlowUpdate());
	}
	
	/// <summary>
	/// Each OnEnable starts one such loop. The wait uses the child count from the previous pass, so
	/// until a pass sees maxActive children it waits spawnTime.
	/// </summary>
	IEnumerator SlowUpdate() {
        for (;;)
        {
			if (childCount >= maxActive) {
				yield return new WaitForSeconds(waveInterval);
			}
			else {
				yield return new WaitForSeconds(spawnTime);
			}
            _SlowUpdate();
        }
    }
	
	void _SlowUpdate() {
		if (!Zigfrak.game) return;
		// With playerOnly, nothing happens unless the player is this spawner's parent.
		if (playerOnly && transform.parent != Zigfrak.player) return;
		// Runs before the waitingForJump and wave checks, so despawning continues while spawning
		// is paused.
		if (Time.time > despawnTimer && !isImportant)
		{
			despawnTimer = Time.time+despawnTime;
			Despawn();
		}
		if (waitingForJump) return;
		if (Time.time < waveTimer) return;
		else
		{
			// Outside its mission context, the spawner only pushes the wave timer back, and may
			// wait for a jump when inactiveAfterScenario.
			if (persistAcrossMissions)
			{
				if (!IsBetweenMissions())
				{
					IncrementWaveTimer();
					return;
				}
			}
			else
			{
				if (!isSpawnerForMission && !isImportant && Mission.scenario)
				{
					IncrementWaveTimer();
					if (inactiveAfterScenario) waitingForJump = true;
					return;
				}
				else if (isSpawnerForMission && !onMission && !isImportant)
				{
					IncrementWaveTimer();
					return;
				}
			}
			// Both the scenario's area and this spawner's requireAreas must match the player's
			// location.
			if ((Mission.scenario && !Mission.scenario.InRequiredArea()) || !UniversalSpawnSettings.InRequiredArea(requireAreas)) return;
			if (Time.time >= eliminationTimer)
			{
				// Every named counter must reach its count; one short counter blocks the wave.
				if (requireCounters != null && requireCounters.Length > 0)
				{
					bool pass = true;
					for (int i=0; i<requireCounters.Length;i++)
						if (CounterManager.CounterValue(requireCounters[i]) < requireCounts[i]) {
							pass = false;
							break;
						}
					if (!pass) return;
				}
				if (!childContainer) MakeChildContainer();
				if (!childContainer) {
					return;
				}
				// Example with eliminationInterval 30: once the wave is spawned, each pass moves
				// the gate to now+30. When the container is seen empty, spawned clears, and the
				// next spawn comes no sooner than 30 seconds later.
				childCount = childContainer.transform.childCount;
				if (spawned && eliminationInterval != 0)
				{
					eliminationTimer = Time.time+eliminationInterval;
					if (childCount == 0) spawned = false;
				}
				else if (Time.time > spawnTimer) {
					spawnTimer = Time.time+spawnTime;
					if (persistAcrossMissions)
					{
						if (!IsBetweenMissions())
						{
							waveTimer = Time.time+waveInterval;
							spawnTimer = Time.time+spawnTime;
							return;
						}
					}
					else if (isSpawnerForMission && !Inventory.IsPlayerOnMission(isSpawnerForMission) && !isImportant)
					{
						waveTimer = Time.time+waveInterval;
						spawnTimer = Time.time+spawnTime;
						return;
					}
					// One unit per pass. Reaching maxActive marks the wave spawned and postpones
					// the next wave by waveInterval.
					if (childCount < maxActive) Spawn();
					else {
						spawned = true;
						IncrementWaveTimer();
					}
				}
			}
		}
	}
	
	public virtual void DontAsk()
	{
		dontAskQuestions = true;
	}
	
	public virtual void DespawnAll()
	{
		// Null entries for destroyed units are dropped without a recycle call.
		foreach (CombatUnit u in units.GetRange(0,units.Count)) // Recycler removes units from list.
		{
			units.Remove(u);
			if (u == null) continue;
			u.Recycle();
		}
	}
	
	/// <summary>
	/// Outside the mission context every unit goes. Otherwise only units that are destroyed,
	/// inactive, or at positions UniversalSpawnSettings.ShouldDespawn marks are recycled.
	/// </summary>
	public virtual void Despawn()
	{
		if (dontAskQuestions)
		{
			DespawnAll();
			dontAskQuestions = false;
		}
		else 
		{
			if (persistAcrossMissions)
			{
				if (!IsBetweenMissions())
				{
					DespawnAll();
					return;
				}
			}
			else if ((!isSpawnerForMission && Mission.scenario != null && !isImportant) || (isSpawnerForMission && !onMission))
			{
				DespawnAll();
				return;
			}
			foreach (CombatUnit u in units.GetRange(0,units.Count)) // Recycler removes units from list.
			{
				if (u == null || !u.gameObject.activeInHierarchy || UniversalSpawnSettings.ShouldDespawn(u.transform.position))
				{
					units.Remove(u);
					if (u != null) u.Recycle();
				}
			}
		}
	}
	
	/// <summary>
	/// The unit must not be null, since Recycle is called on it directly.
	/// </summary>
	public virtual void Despawn(CombatUnit unit)
	{
		units.Remove(unit);
		unit.Recycle();
	}

	/// <summary>
	/// Skipped when the unit is behind the main camera (negative screen z). It plays always when
	/// there is no main camera. The unit gets a mass-scaled backward impulse of 12500 along its
	/// forward.
	/// </summary>
	public static void SpawnJumpEffect(Transform spawn)
	{
		if (Camera.main){
			Vector3 screenPos = Camera.main.WorldToScreenPoint(spawn.position);
			if (screenPos.z < 0) return;
		}
		Transform effect = Recycler.Activate(Zigfrak.game.jumpEffect, spawn.position, spawn.rotation);
		Recycler.Deactivate(effect.gameObject, 3.0F);
		effect.name = Zigfrak.game.jumpEffect.name;
		spawn.GetComponent<Rigidbody>().AddForce(spawn.forward*spawn.GetComponent<Rigidbody>().mass*-12500, ForceMode.Impulse);
	}
	
	/// <summary>
	/// The effect sits 12500 units behind the unit. The unit is made a trigger with no drag and
	/// thrown backward by a velocity change, while Recycle(1) is queued.
	/// </summary>
	public static void SpawnJumpOutEffect(Transform spawn)
	{
		if (Camera.main){
			Vector3 screenPos = Camera.main.WorldToScreenPoint(spawn.position);
			if (screenPos.z < 0) return;
		}
		Vector3 dir = spawn.forward;
		Vector3 pos = spawn.position + dir*-12500;
		Transform effect = Recycler.Activate(Zigfrak.game.jumpOutEffect, pos, spawn.rotation);
		Recycler.Deactivate(effect.gameObject, 3.0F);
		effect.name = Zigfrak.game.jumpOutEffect.name;
		CombatUnit unit = spawn.GetComponent<CombatUnit>();
		unit.Recycle(1);
		spawn.GetComponent<Collider>().isTrigger = true;
		spawn.GetComponent<Rigidbody>().drag = 0.0F;
		spawn.GetComponent<Rigidbody>().AddForce(dir*-12500, ForceMode.VelocityChange);
	}
	
	/// <summary>
	/// Makes at most one unit per call. A name not yet pooled is only preordered, and the call
	/// returns without spawning.
	/// </summary>
	public virtual void Spawn()
	{
		unitIndex = UnityEngine.Random.Range(0, unitNames.Length);
		string nameToSpawn = unitNames[unitIndex];
		if (UnitPrespawner.current.units == null || !UnitPrespawner.current.units.ContainsKey(nameToSpawn))
		{
			UnitPrespawner.current.Preorder(nameToSpawn);
			if (UnitPrespawner.current.nextRefillTime > Time.time + 2.5f)
			{
				UnitPrespawner.current.nextRefillTime = Time.time + 2.5f;
			}
		}
		else
		{
			Vector3 spawnPos = new Vector3();
			if (containerIsSpawnpoint) spawnPos = childContainer.transform.position;
			else if (spawnPoint) spawnPos = spawnPoint.position;
			else
			{
				// Stations and Large units use a planar position. If the spacing check fails, this
				// attempt is dropped until the next pass.
				UnitProfile profile = CombatUnit.LookupProfile(nameToSpawn);
				if (profile.type == UnitType.Station || profile.type == UnitType.Large)
				{
					spawnPos = UniversalSpawnSettings.RandomPlanarPosition();
					if (!UniversalSpawnSettings.CanSpawnHere(spawnPos, minSpacing, null)) return;
				}
				else
				{
					spawnPos = UniversalSpawnSettings.RandomPosition();
					if (!UniversalSpawnSettings.CanSpawnHere(spawnPos,minSpacing)) return;
				}
			}
			// With defaultLevel 0 and a player, the level is the player's level plus an offset
			// from -2 to 1; for example 10 - 2 + additionalLevel 3 = 11. Without a player it is 1
			// + additionalLevel. The result is never below 1.
			int newDefaultLevel = 1;
			if (defaultLevel == 0) {
				if (Zigfrak.player) {
					KillCount kc = Zigfrak.playerKC;
					newDefaultLevel = kc.GetMetric(Metric.Level);
					int offset = UnityEngine.Random.Range(-2,2);
					newDefaultLevel = newDefaultLevel + offset;
				}
			}
			else newDefaultLevel = defaultLevel;
			newDefaultLevel += additionalLevel;
			if (newDefaultLevel < 1) newDefaultLevel = 1;
			CombatUnit newCombatUnit = SpawnWithMutator(nameToSpawn, mutator, newDefaultLevel, spawnWithItems);
			Transform newUnit = newCombatUnit.transform;
			newUnit.position = spawnPos;
			// Parenting makes the unit count in childCount for the maxActive cap.
			newUnit.parent = childContainer.transform;
			if (spawnJumpEffect) SpawnJumpEffect(newUnit);
			AddUnit(newCombatUnit);
			newCombatUnit.SetFaction((int)faction);
			if (scaleToThreatLevel)
			{
				newCombatUnit.ScaleUnitToThreatLevel();
			}
			// The spawner's shared materials are read once and cached, then assigned to each
			// unit's renderer.
			if (shareMaterials)
			{
				if (transform.GetComponent<Renderer>() != null)
				{
					if (myMaterials == null || myMaterials.Length == 0) myMaterials = transform.GetComponent<Renderer>().sharedMaterials;
					if (myMaterials != null && myMaterials.Length != 0) newUnit.GetComponent<Renderer>().materials = myMaterials;
				}
			}
			if (joinPlayerFormation && Zigfrak.playerUnit) Zigfrak.playerUnit.petController.AddPet(newCombatUnit);
			total++;
			// nextAlertTime grows by waveInterval from its old value, not from now. ResetTimers
			// sets it back to 0.
			if (!alerted && !newCombatUnit.ta.isImposter && !String.IsNullOrEmpty(waveMessage) && waveMessage != String.Empty)
			{
				if (Time.time > nextAlertTime)
				{
					SubtitleConsole.Write(waveMessage, Zigfrak.game.yellow);
					alerted = true;
					nextAlertTime += waveInterval;
				}
			}
			// Hated factions get hate toward the player right away.
			if (Zigfrak.playerTA && Zigfrak.playerTA.ReputationForFaction(faction) == Reputation.Hated) TakeDamage.AddHateFromSource(Zigfrak.playerTA, newCombatUnit.ta, newCombatUnit.td, newCombatUnit.transform, 0);
			if (Zigfrak.playerTA && Time.time > nextAudioAlertTime)
			{
				if (Zigfrak.playerTA.ReputationForFaction(faction) == Reputation.Hated)
				{
					if (String.IsNullOrEmpty(waveMessage) || waveMessage == String.Empty) StatusConsole.Write("Incoming hostiles!", Zigfrak.game.yellow);
					Zigfrak.PlayClip(Zigfrak.game.incomingUnitsAlert);
					nextAudioAlertTime = Time.time + 90;
				}
			}
			if (lookAtPlayer)
			{
				if (Zigfrak.player)
				{
					// Aims at the camera when the player object is inactive. A zero vector is
					// skipped because LookRotation needs a direction.
					Vector3 lookTarget = (Zigfrak.player.gameObject.activeInHierarchy ? Zigfrak.player.position : Zigfrak.game.mainCamera.transform.position) - newCombatUnit.transform.position;
					if (lookTarget != Vector3.zero)
					{
						lookTarget.Normalize();
						newCombatUnit.transform.rotation = Quaternion.LookRotation(lookTarget);
					}
				}
			}
			if (autoLook && Zigfrak.playerTA)
			{
				Zigfrak.playerTA.SetTarget(newCombatUnit.transform);
				LookAtTarget.Look();
			}
			else if (stealCameraFocus && CutScene.current && Time.time > stealFocusTimer)
			{
				CameraController cc = Zigfrak.game.cameraController;
				Transform lastTarget = cc.GetTarget();
				if (!lastTarget || lastTarget.name != newCombatUnit.name)
				{
					cc.SetTargetUnit(newCombatUnit);
					cc.attractTimer = Time.time + 15 + (UnityEngine.Random.value * 15);
					stealFocusTimer = cc.attractTimer;
				}
			}
		}
	}
	
	/// <summary>
	/// Sends the persistence settings on to an OrphanedUnitDespawner if the container has one.
	/// Units already in the container are added to the list.
	/// </summary>
	private void MakeChildContainer()
	{
		if (!childContainer)
		{
			if (containerName == string.Empty) containerName = transform.name + escortsString;
			childContainer = UniversalSpawnSettings.MakeChildContainer(containerName, requireAreas, true);
			if (childContainer)
			{
				OrphanedUnitDespawner despawner = childContainer.GetComponent<OrphanedUnitDespawner>();
				if (despawner)
				{
					despawner.persistAcrossMissions = persistAcrossMissions;
					despawner.despawnAfterMission = despawnAfterMission;
				}
				foreach (Transform t in childContainer.transform)
				{
					CombatUnit u = t.GetComponent<CombatUnit>();
					if (u != null) units.Add(u);
				}
			}
		}
	}
	
	/// <summary>
	/// Also true while the player has a history entry for this spawner's mission and that mission
	/// is the current scenario.
	/// </summary>
	private bool IsBetweenMissions() {
		if (Zigfrak.playerKC && isSpawnerForMission && Zigfrak.playerKC.missionHistory.ContainsKey(isSpawnerForMission.name) && Mission.scenario && isSpawnerForMission.name == Mission.scenario.name) return true;
		return IsBetweenMissions(spawnAfterMission, despawnAfterMission);
	}
	
	/// <summary>
	/// No player record gives false. A finished end mission gives false. A finished start mission
	/// gives true. A start that is set but not finished gives false. With neither set, it gives
	/// true.
	/// </summary>
	public static bool IsBetweenMissions(Mission start, Mission end) {
		if (Zigfrak.playerKC == null) return false;
		if (end != null && Zigfrak.playerKC.missionHistory.ContainsKey(end.name)) return false;
		if (start != null && Zigfrak.playerKC.missionHistory.ContainsKey(start.name)) return true;
		if (start != null) return false;
		return true;
	}

	/// <summary>
	/// With no mutator passed in, the profile's mutationChance decides whether one of its own
	/// mutators is used; otherwise m, which may be null, is applied. withItems sets the loot tables
	/// and starts AddItems once, or clears the tables.
	/// </summary>
	public static CombatUnit SpawnWithMutator(string unitName, UnitMutator m, int level, bool withItems)
	{
		UnitProfile profile = CombatUnit.LookupProfile(unitName);
		CombatUnit newCombatUnit = null;
		UnitMutator mutator = null;
		if (m == null && profile.mutators != null && profile.mutators.Length != 0 && UnityEngine.Random.value < profile.mutationChance)
		{
			bool isXenoid = profile.defaultFaction == Faction.Xenoid ? true : false;
			newCombatUnit = CombatUnit.Spawn(unitName, level, isXenoid);
			mutator = profile.mutators[UnityEngine.Random.Range(0, profile.mutators.Length)];
		}
		if (newCombatUnit == null)
		{
			newCombatUnit = CombatUnit.Spawn(unitName, level, withItems);
			mutator = m;
		}
		if (withItems)
		{
			newCombatUnit.lazyLootTables = profile.lazyLootTables;
			if (!newCombatUnit.addedItems && !newCombatUnit.addingItems) Zigfrak.game.StartCoroutine(newCombatUnit.AddItems());
		}
		else newCombatUnit.lazyLootTables = null;
		if (mutator) newCombatUnit.Mutate(mutator);
		return newCombatUnit;
	}
}
