/*
 * Spawns random prefabs from a list into a shared child container in timed waves, and despawns
 * them according to mission state, area and jump-drive use. Start subscribes to game events and
 * sets the first wave, spawn and despawn times. A coroutine started in OnEnable calls _SlowUpdate
 * every quarter second. On the first eligible tick it only creates the container. On later ticks
 * it gates spawning on area, mission and scenario checks, and calls Spawn once per spawnTime until
 * the container holds maxActive children. Despawn walks a copy of the container's children and
 * removes the ones its rules select, and OnEvent triggers it for jump-drive and matching mission
 * events.
 */
using UnityEngine;
using Boo.Lang.Runtime;
using UnityScript.Lang;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class AreaPrefabSpawner : MonoBehaviour
{
	/// <summary>
	/// The Item on this object, read in Spawn to copy its owner's damage and targeting attributes
	/// onto new instances.
	/// </summary>
	private Item item;
	public Transform[] prefabs;
	/// <summary>
	/// Chosen again at random on every Spawn call.
	/// </summary>
	private int prefabIndex;

	public int maxActive = 12;
	/// <summary>
	/// Passed to QuantizePosition and CanSpawnHere, so it sets both the grid step and the minimum
	/// gap between spawns.
	/// </summary>
	public int minSpacing = 20000;
	public float waveInterval = 120f;
	public float spawnTime = 5f;
	public float despawnTime = 60f;
	public float randomSize = 1;
	/// <summary>
	/// When nonzero, a filled wave is held until the container is empty, rechecked at this
	/// interval, before any new spawning.
	/// </summary>
	public float eliminationInterval;
	private float eliminationTimer;
	/// <summary>
	/// Set when the container reaches maxActive, and cleared by elimination monitoring once the
	/// container is empty.
	/// </summary>
	private bool spawned;

	private float waveTimer;
	private float spawnTimer;
	private float despawnTimer;
	private Vector3 pos;

	/// <summary>
	/// Cached from the container each tick and compared against maxActive.
	/// </summary>
	public int childCount;

	public string containerName = string.Empty;
	public GameObject childContainer;

	public Mission isForMission;
	public bool despawnOnMissionComplete = true;

	public Mission[] prereqs;
	public bool dontAskQuestions;
	public string[] requireAreas;

	public bool playerOnly;
	public bool forceSpawn;
	public bool quantizePosition;

	public bool isSpawnpoint;
	public bool containerIsSpawnpoint;

	public Mission[] involvesMissions; //deprecated

	public bool persistAcrossMissions;

	public Mission spawnAfterMission;
	public Mission despawnAfterMission;

	public bool stealCameraFocus;
	private float stealFocusTimer;

	public bool useSystemContainer;

	public bool inheritOwnerAttributes;

	public virtual void Start()
	{
		item = GetComponent<Item>();

		// Either mission link forces persistence, so IsBetweenMissions decides spawning and the
		// mission events below get subscribed.
		if (spawnAfterMission || despawnAfterMission)
			persistAcrossMissions = true;

		Zigfrak.Sub(ZigEvent.UsedJumpDrive, this.gameObject);

		if (isForMission || persistAcrossMissions)
		{
			Zigfrak.Sub(ZigEvent.AcceptedMission, this.gameObject);
			if (despawnOnMissionComplete)
				Zigfrak.Sub(ZigEvent.CompletedMissionObjectives, this.gameObject);
			Zigfrak.Sub(ZigEvent.AbortedMission, this.gameObject);
			Zigfrak.Sub(ZigEvent.HandedInMission, this.gameObject);
		}

		// The spawner's own areas win, and mission areas are copied only when requireAreas is null
		// or empty.
		if (isForMission && ((requireAreas == null) || (requireAreas.Length == 0)))
			requireAreas = isForMission.requireAreas;
		else if (spawnAfterMission)
			if ((requireAreas == null) || (requireAreas.Length == 0))
				requireAreas = spawnAfterMission.requireAreas;

		// The first wave waits a full interval; with the defaults and Start at time 10, spawning
		// may begin after 130 and the first timed despawn comes after 190.
		waveTimer = Time.time + waveInterval;
		spawnTimer = waveTimer;
		despawnTimer = waveTimer + despawnTime;
	}

	public virtual void OnEvent(RegistrarEvent rEvent)
	{
		//JD
		if (rEvent.eventName == ZigEvent.UsedJumpDrive)
		{
			// A jump makes the next Despawn remove every child regardless of mission or area.
			dontAskQuestions = true;
			Despawn();
		}

		//mission
		else
		{
			// Mission events clear the flag so Despawn applies its per-child rules instead of
			// removing everything.
			dontAskQuestions = false;

			if (!isForMission)
				return;

			if (!rEvent.obj1)
				return;

			GameObject obj = rEvent.obj1;
			// Events are matched to this spawner by the event object's name against the mission's
			// name.
			if (obj.name != isForMission.name)
				return;

			if (rEvent.eventName == ZigEvent.AbortedMission)
			{
				Despawn();
				return;
			}

			// Handing in or failing only despawns when the spawner does not persist across
			// missions.
			if (!persistAcrossMissions)
				if ((rEvent.eventName == ZigEvent.HandedInMission) || (rEvent.eventName == ZigEvent.FailedMission))
				{
					Despawn();
					return;
				}

			if (despawnOnMissionComplete)
				if (rEvent.eventName == ZigEvent.CompletedMissionObjectives)
				{
					Despawn();
					return;
				}
		}
	}

	public virtual void OnEnable()
	{
		// Each enable starts a fresh polling loop.
		StartCoroutine(SlowUpdate());
	}

	IEnumerator SlowUpdate()
	{
		while (true)
		{
			yield return new WaitForSeconds(0.25f);
			_SlowUpdate();
		}
	}

	void _SlowUpdate()
	{
		if (!Zigfrak.game)
			return;

		//don't do anything if this is a player spawner
		if (playerOnly)
			if (transform.parent != Zigfrak.player)
				return;

		// Both the wave time and the elimination time must have passed before anything else runs.
		if (Time.time < waveTimer)
			return;

		if (Time.time < eliminationTimer)
			return;

		if (useSystemContainer)
			if (!PositionManager.current.lastTarget)
				return;

		//check for prereqs
		if (prereqs != null && prereqs.Length != 0)
		{
			if (Zigfrak.playerKC == null)
				return;

			foreach (Mission pre in prereqs)
				if (!Zigfrak.playerKC.missionHistory.ContainsKey(pre.name))
					return;
		}

		// Creating the container uses up this tick, so the first spawn can come at the earliest
		// one tick later.
		if (!childContainer)
		{
			if (containerName == string.Empty)
				containerName = name + " prefab container";

			childContainer = UniversalSpawnSettings.MakeChildContainer(containerName, requireAreas, true);

			if (childContainer)
			{
				// The container's despawner takes the same persistence settings so it follows the
				// same mission rules.
				OrphanedUnitDespawner oud = childContainer.GetComponent<OrphanedUnitDespawner>();
				if (oud)
				{
					oud.persistAcrossMissions = persistAcrossMissions;
					oud.despawnAfterMission = despawnAfterMission;
				}

				// A system container is placed at the last targeted position scaled to world units
				// by galaxyScale.
				if (useSystemContainer)
					childContainer.transform.position = PositionManager.current.lastTarget.localPosition * PositionManager.galaxyScale;
			}
		}
		else
		{
			//only spawn if....
			bool canSpawn = true;

			//in required area...
			if (isForMission && !isForMission.InRequiredArea())
				canSpawn = false;
			else if (requireAreas != null && requireAreas.Length > 0 && !UniversalSpawnSettings.InRequiredArea(requireAreas))
				canSpawn = false;
			//between missions...
			else if (persistAcrossMissions)
				canSpawn = IsBetweenMissions();
			//on required mission...
			else if (isForMission && !forceSpawn && !Inventory.IsPlayerOnMission(isForMission))
				canSpawn = false;

			// When blocked, the next wave is pushed one interval out and spawning starts spawnTime
			// after that.
			if (!canSpawn)
			{
				waveTimer = Time.time + waveInterval;
				spawnTimer = waveTimer + spawnTime;
			}
			//a scenario is running, and this object is not for a scenario specific mission
			//if spawnAfterMission is specified, let the scenario proceed
			else if (!isForMission && !forceSpawn && Mission.scenario && !spawnAfterMission)
			{
				// A running scenario clears spawners not tied to a mission, unless forceSpawn or
				// spawnAfterMission lets them stay.
				Despawn();
				waveTimer = Time.time + waveInterval;
				spawnTimer = waveTimer + spawnTime;
			}
			else
			{
				childCount = childContainer.transform.childCount;

				//monitor for elimination
				if (spawned && eliminationInterval != 0f)
				{
					// While a full wave is being monitored, each tick pushes the next check out by
					// eliminationInterval. Once the container is empty, spawned clears, and
					// spawning resumes on a tick after that delay.
					eliminationTimer = Time.time + eliminationInterval;
					if (childCount == 0)
						spawned = false;
					return;
				}

				//get position
				if (Camera.main)
					pos = Camera.main.transform.position;
				else
					return;

				//despawn
				if (Time.time > despawnTimer)
				{
					// Timed despawns repeat every despawnTime, and Despawn still filters which
					// children go.
					despawnTimer = Time.time + despawnTime;
					Despawn();
				}

				//spawn
				if (Time.time > spawnTimer)
				{
					// One instance per spawnTime; with spawnTime 5 and maxActive 12 a wave fills
					// in about a minute if every position is accepted.
					spawnTimer = Time.time + spawnTime;

					//if the player has the mission, but it was just added to the journal...
					//allow time for the progress cards to generate
					if (!forceSpawn && isForMission && !Inventory.IsPlayerOnMission(isForMission))
					{
						// Gives a freshly accepted mission a 5 second grace before checking again,
						// and resets the wave.
						spawnTimer = Time.time + 5f;
						waveTimer = Time.time + waveInterval;
					}
					else if (childCount < maxActive)
						Spawn();
					else
					{
						// A full container ends the wave and waits another waveInterval.
						spawned = true;
						waveTimer = Time.time + waveInterval;
					}
				}
			}
		}
	}

	/// <summary>
	/// Makes the next Despawn remove every child, and Despawn clears the flag afterwards.
	/// </summary>
	public virtual void DontAsk()
	{
		dontAskQuestions = true;
		return;
	}

	public virtual void Despawn()
	{
		if (!childContainer)
			return;

		//mission is allowed to persist, and we're on the mission...
		bool missionCheckOut = false;
		// When true, mission-bound children are kept unless another rule below removes them.
		if (persistAcrossMissions || (isForMission && Inventory.IsPlayerOnMission(isForMission)))
			missionCheckOut = true;

		//BOO's foreach has different semantics than C#'s foreach
		List<Transform> mirror = new List<Transform>();
		Transform t;
		// Children are copied first so removals in the second loop do not change the set being
		// enumerated.
		foreach (Transform t_loopVar in childContainer.transform)
		{
			t = t_loopVar;
			mirror.Add(t);
		}

		foreach (Transform t_loopVar in mirror)
		{
			t = t_loopVar;

			//despawn which??
			//DON'T ask questions
			//mission is bound to area, and we're out of area
			//player is above sanity range

			if ((dontAskQuestions)
				||
				((isForMission) && (!missionCheckOut))
				||
				((!isForMission) && (Mission.scenario) && (!forceSpawn))
				||
				(UniversalSpawnSettings.ShouldDespawn(t.position))
				)
			{
				Registrar.WrapFunctionAroundActiveState(
					delegate()
					{
						CombatUnit cu = t.gameObject.GetComponent<CombatUnit>();

						// Combat units leave debris; anything else goes back to the Recycler for reuse.
						if (cu == null)
							Zigfrak.DestroyWithMethod(t.gameObject, DestroyMethod.RecycleObject);
						else
							Zigfrak.DestroyWithMethod(t.gameObject, DestroyMethod.Debris);
						return true;
					},
					t.gameObject);
			}
		}

		mirror.Clear();
		mirror = null;

		// Resets the flag so a forced despawn does not carry over to later calls.
		dontAskQuestions = false;

		return;
	}

	public virtual void Spawn()
	{
		// Random.Range with int arguments excludes the upper bound, so the index runs from 0 to
		// Length - 1.
		prefabIndex = Random.Range(0, prefabs.Length);

		//pick a position, kind of a ham fist
		Vector3 pos = new Vector3();

		// Position precedence is this object, then the container, then a random spot that must
		// pass the spacing check.
		if (isSpawnpoint)
			pos = transform.position;
		else if (containerIsSpawnpoint)
			pos = childContainer.transform.position;
		else
		{
			pos = UniversalSpawnSettings.RandomPosition();
			if (quantizePosition)
				pos = UniversalSpawnSettings.QuantizePosition(pos, minSpacing);
			// A rejected spot returns without spawning, and because spawnTimer was already
			// advanced, the next try comes spawnTime later.
			if (!UniversalSpawnSettings.CanSpawnHere(pos, minSpacing))
				return;
		}

		Transform prefab = prefabs[prefabIndex];

		Transform instance = Recycler.Activate(prefab, pos, prefab.rotation);

		if (randomSize != 0)
		{
			// Starting from the prefab's scale keeps the random factor from compounding if the
			// instance was scaled before.
			instance.localScale = prefab.localScale;
			// The factor ranges from 1 to 1 + randomSize; with randomSize 1 and Random.value 0.3
			// the instance is 1.3 times the prefab's size.
			instance.localScale = instance.localScale * (1f + (Random.value * randomSize));
		}

		//inherit combatunit attributes if needed
		if (inheritOwnerAttributes && item != null && item.ownerInventory != null && item.ownerInventory.combatUnit != null)
		{
			// Copies dealer and faction data so the spawned instance acts on behalf of this item's
			// owner.
			CombatUnit cu = item.ownerInventory.combatUnit;

			if (cu.td != null)
			{
				TakeDamage td = instance.GetComponent<TakeDamage>();
				if (td != null)
				{
					td.ResetStates();
					td.dealer = cu.td.dealer;
					td.dealerTA = cu.td.dealerTA;
					td.dealerTD = cu.td.dealerTD;
				}
			}

			if (cu.ta != null)
			{
				TargetAcquire ta = instance.GetComponent<TargetAcquire>();
				if (ta != null)
				{
					ta.ResetStates();
					ta.faction = cu.ta.faction;
					ta.isDummy = cu.ta.isDummy;
					ta.isImposter = cu.ta.isImposter;
					ta.SetTarget(cu.ta.target);
				}
			}
		}

		// Parenting to the container makes the instance count toward childCount and places it
		// under Despawn's control.
		instance.position = pos;
		instance.parent = childContainer.transform;

		if (quantizePosition)
			instance.rotation = UniversalSpawnSettings.OrbitalRotation(pos);

		TargetAcquire tacq = instance.GetComponent<TargetAcquire>();
		if (tacq && tacq.targetable)
			TargetAcquire.AddTarget(tacq);

		// Focus is only taken during a cutscene and not before the previous steal's attract time
		// runs out.
		if (stealCameraFocus)
			if (CutScene.current && (Time.time > stealFocusTimer))
			{
				CameraController cam = Zigfrak.game.cameraController;
				Transform ct = cam.GetTarget();
				if (!ct || ct.name != instance.name)
				{
					cam.SetTarget(instance.transform);
					// The camera holds the new target for 15 to 30 seconds, and stealFocusTimer
					// copies that so no new steal happens sooner.
					cam.attractTimer = Time.time + 15 + Random.value * 15;
					stealFocusTimer = cam.attractTimer;
				}
			}
	}

	/// <summary>
	/// Returns false when this spawner's mission is in the player's history and is the running
	/// scenario; otherwise the decision goes to UnitSpawner using the spawn-after and despawn-after
	/// missions.
	/// </summary>
	private bool IsBetweenMissions()
	{
		//if player has the mission in question, and it's current
		if (Zigfrak.playerKC && isForMission)
			if (Zigfrak.playerKC.missionHistory.ContainsKey(isForMission.name) && Mission.scenario)
				if (isForMission.name == Mission.scenario.name)
					return false;

		return UnitSpawner.IsBetweenMissions(spawnAfterMission, despawnAfterMission);
	}

	public virtual void Main()
	{
	}

}
