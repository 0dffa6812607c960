/*
 * On entering an area, picks the factions for the current star system and activates one spawner
 * prefab instance per chosen faction through Recycler, keeping the instances in spawners. The
 * system's own faction always comes first, and unless the sector is home-only, random factions of
 * nearby sectors are added up to Options.skirmishFactions. On a jump drive event, Despawn
 * deactivates every tracked instance one frame later, and Refresh chains Despawn and Spawn. Start
 * must have run first, since it creates the list and subscribes to both events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Boo.Lang.Runtime;
using UnityScript.Lang;

[Serializable]
public class SkirmishSpawner : MonoBehaviour
{
	/// <summary>
	/// Indexed by the integer value of Faction. A null entry means that faction gets no spawner,
	/// and the array must be long enough for every faction value that can be chosen.
	/// </summary>
	public Transform[] spawnerPrefabs;

	/// <summary>
	/// Instances activated by Spawn that are still live; Despawn deactivates and empties them.
	/// </summary>
	private List<Transform> spawners;

	private PositionManager pm;

	[NonSerialized]
	public static SkirmishSpawner current;

	public virtual void Start()
	{
		current = this;
		spawners = new List<Transform>();
		pm = PositionManager.current;
		Zigfrak.Sub(ZigEvent.EnteredArea, gameObject);
		Zigfrak.Sub(ZigEvent.UsedJumpDrive, gameObject);
	}

	public virtual void OnEvent(RegistrarEvent @event)
	{
		ZigEvent eventName = @event.eventName;
		if (eventName == ZigEvent.EnteredArea)
		{
			Spawn();
		}
		else if (eventName == ZigEvent.UsedJumpDrive)
		{
			StartCoroutine(Despawn());
		}
	}

	public virtual void Spawn()
	{
		// Chosen factions in order, home faction first; the Contains check below keeps it free of
		// duplicates.
		List<Faction> list = new List<Faction>();
		Sector sector = PositionManager.currentSystem.GetComponent<Sector>();
		// A system without a faction gets no spawners at all, not even from neighbouring factions.
		if (sector.faction == Faction.None)
		{
			return;
		}
		list.Add(sector.faction);
		// The home faction fills a limit of 1, so no neighbour is looked for then.
		if (!sector.homeFactionOnly && list.Count < Options.skirmishFactions)
		{
			// Marks sectors already examined, keyed by each collider's parent. It is seeded with
			// the current system so its own colliders are skipped, and a sector with several
			// colliders is looked at once.
			Dictionary<Transform, bool> dictionary = new Dictionary<Transform, bool>();
			dictionary[PositionManager.currentSystem] = true;
			// Finds colliders within 5000 units of the current system on the galaxy camera's
			// layers, and expects each hit's parent to carry a Sector.
			Collider[] array = Physics.OverlapSphere(PositionManager.currentSystem.position, 5000, Zigfrak.game.galaxyCamera.cullingMask);
			int i = 0;
			Collider[] array2 = array;
			for (int num = array2.Length; i < num; i += 1)
			{
				Transform transform = array2[i].transform;
				if (!dictionary.ContainsKey(transform.parent))
				{
					dictionary[transform.parent] = true;
					Sector component = transform.parent.GetComponent<Sector>();
					if (component.faction == Faction.None)
					{
						continue;
					}
					if (list.Contains(component.faction))
					{
						continue;
					}
					// Each neighbouring faction not yet chosen has an even chance. A rejected
					// sector stays marked, so it is not retried. Example with limit 3: home A,
					// then B rejected, C accepted and D accepted gives A, C, D and stops.
					if (!(UnityEngine.Random.value >= 0.5f))
					{
						continue;
					}
					list.Add(component.faction);
					// The home faction counts toward the limit.
					if (list.Count == Options.skirmishFactions)
					{
						break;
					}
				}
			}
		}
		foreach (Faction item in list)
		{
			if (!(spawnerPrefabs[(int)item] == null))
			{
				Transform transform2 = spawnerPrefabs[(int)item];
				// The spawner is activated at the world origin with no rotation.
				Transform transform3 = Recycler.Activate(transform2.transform, Vector3.zero, Quaternion.identity);
				int i2 = 0;
				UnitSpawner[] componentsInChildren = transform3.GetComponents<UnitSpawner>();
				for (int num2 = componentsInChildren.Length; i2 < num2; i2 += 1)
				{
					// Freerunner spawners keep their own inactiveAfterScenario setting; every
					// other faction's are set to true.
					if (item != Faction.Freerunner)
					{
						componentsInChildren[i2].inactiveAfterScenario = true;
					}
					// Each spawner gets random timings (spawn 0.05–5, elimination 0.05–300, wave
					// 0.05–90) before its wave timer is advanced.
					componentsInChildren[i2].spawnTime = UnityEngine.Random.Range(0.05f, 5f);
					componentsInChildren[i2].eliminationInterval = UnityEngine.Random.Range(0.05f, 300);
					componentsInChildren[i2].waveInterval = UnityEngine.Random.Range(0.05f, 90f);
					componentsInChildren[i2].IncrementWaveTimer();
				}
				spawners.Add(transform3);
			}
		}
	}

	public virtual IEnumerator Despawn()
	{
		// Deactivation happens on the frame after the event, not inside the event call.
		yield return null;
		foreach (Transform spawner in spawners)
		{
			Recycler.Deactivate(spawner.gameObject);
		}
		// Emptying the list keeps a later Despawn from deactivating the same instances again.
		spawners.Clear();
	}

	public virtual IEnumerator Refresh()
	{
		// Waiting on Despawn makes sure the old instances are gone before Spawn activates new
		// ones.
		yield return StartCoroutine(Despawn());
		Spawn();
	}
}
