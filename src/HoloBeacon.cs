/*
 * Turns a used item into a delayed launch of holographic combat units from the item's owner.
 * SlowUpdate drives the sequence: it reads the owner, asks the prespawner to prepare the unit
 * type, waits, optionally collects split targets with FindTargets, and then calls Deploy once per
 * beacon. Afterwards it may divert attackers to the last unit before destroying itself. Deploy
 * spawns each unit at the owner's level and copies the owner's targeting and position; when holo
 * materials are set, it also copies the owner's look.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class HoloBeacon : MonoBehaviour
{
	public int beaconCount = 8;
	public string unitName = "Holoship";
	public int ttl = 60;
	public Material[] holoMaterials;
	public bool splitTargets;
	public bool divertTarget;
	private Item item;
	private Transform owner;
	private CombatUnit ownerUnit;
	private int targetIndex;
	private List<Transform> targets;
	private CombatUnit unit;
	
	public void Awake()
	{
		item = transform.GetComponent(typeof(Item)) as Item;
	}
	
	public void OnEnable()
	{
		StartCoroutine(SlowUpdate());
	}
	
	private IEnumerator SlowUpdate()
	{
		yield return new WaitForSeconds(0.125f);
		
		if (item.owner)
		{
			owner = item.owner;
			ownerUnit = item.owner.GetComponent<CombatUnit>();
		}
		
		if (!owner)
			yield break;
		
		if (owner == Zigfrak.player)
		{
			string n = beaconCount <= 1 ? unitName : unitName + "s";
			
			StatusConsole.Write("Preparing to launch " + n + "...");
		}
		
		bool preordered = false;
		// A preorder is made only when the prespawner has no entry for this unit. If Preorder
		// reports the unit was not already held, the next refill is pulled forward to at most 2.5
		// seconds from now, which falls inside the 3 second wait below.
		if (UnitPrespawner.current && (UnitPrespawner.current.units == null || !UnitPrespawner.current.units.ContainsKey(unitName)))
		{
			bool alreadyHad = UnitPrespawner.current.Preorder(unitName);
			if (!alreadyHad)
				preordered = true;
		}
		
		if (preordered && UnitPrespawner.current.nextRefillTime > Time.time + 2.5f)
			UnitPrespawner.current.nextRefillTime = Time.time + 2.5f;
		
		yield return new WaitForSeconds(3);
		
		if (splitTargets)
			FindTargets();
		
		// Units launch half a second apart, so the default eight beacons take four seconds after
		// that wait.
		for (int i = 0; i < beaconCount; i++)
		{
			yield return new WaitForSeconds(0.5f);
			
			Deploy();
		}
		
		if (divertTarget)
		{
			// Every TargetAcquire aiming at the owner is redirected to the last unit spawned, or
			// cleared if that unit is gone or inactive.
			foreach(TargetAcquire ta in TargetAcquire.allTargets)
			{
				if (ta.combatTarget == item.owner)
				{
					if (unit && unit.gameObject.activeInHierarchy)
						ta.SetTarget(unit.transform);
					else
						ta.SetTarget(null);
				}
			}
		}
		
		Destroy(this.transform.gameObject);
	}
	
	public void Deploy()
	{
		// If the owner is gone or disabled, the beacon destroys its own object instead of
		// spawning.
		if (!ownerUnit || !ownerUnit.gameObject.activeInHierarchy)
			Destroy(transform.gameObject);
		else
		{
			int level = ownerUnit.kc.GetMetric(Metric.Level);
			unit = CombatUnit.Spawn(unitName, level, true);
			// The unit ignores collisions with its owner, and its collider becomes a trigger, so
			// spawning it at the owner's position does not push the two apart. It is also recycled
			// when the jump drive is used.
			Physics.IgnoreCollision(unit.GetComponent<Collider>(), owner.GetComponent<Collider>());

		    DestroyOnEvent.Register(unit.gameObject, ZigEvent.UsedJumpDrive, DestroyMethod.RecycleUnit);

            unit.GetComponent<Collider>().isTrigger = true;

			if (ownerUnit.petController != null)
				ownerUnit.petController.AddPet(unit);

			TargetAcquire ta = unit.ta;
			TakeDamage td = unit.td;
			TargetAcquire tao = ownerUnit.ta;
			tao.combatTimer = Time.time;

			ta.targetType = tao.targetType;
			ta.faction = tao.faction;

			ta.isDummy = tao.isDummy;
			ta.isImposter = tao.isImposter;

			td.dealer = owner;
			if (ownerUnit.td != null)
			{
				td.dealerTA = ownerUnit.td.dealerTA;
				td.dealerTD = ownerUnit.td.dealerTD;
			}
			
			if (splitTargets)
			{
				ta.useDealerTarget = false;
				// Targets are handed out round robin from targetIndex. With three targets and a
				// start of 1, the units get targets 1, 2, 0, 1 and so on; if no targets were
				// found, the owner's current target is used.
				if (targets.Count != 0)
				{
					ta.SetTarget(targets[targetIndex]);
					targetIndex = (targetIndex + 1) % targets.Count;
				}
				else
					ta.SetTarget(tao.target);
			}
	
			else if (ownerUnit)
			{
				ta.useDealerTarget = true;
				
				if (tao.targetType == TargetType.Friendly)
					ta.SetTarget(tao.target);
				else
					ta.SetTarget(tao.combatTarget);
			}
			
			Transform t = unit.transform;
			t.position = owner.position;
			t.rotation = owner.rotation;
			if (!unit.GetComponent<Rigidbody>().isKinematic && !owner.GetComponent<Rigidbody>().isKinematic)
				unit.GetComponent<Rigidbody>().velocity = owner.GetComponent<Rigidbody>().velocity;
			unit.Recycle(ttl);
			
			// Without holo materials the unit is pushed backwards from the owner's facing. With
			// them, it loses any Dock and takes the owner's name, mesh and scale, and the
			// materials go on every child renderer, inactive ones included.
			if (holoMaterials == null || holoMaterials.Length == 0)
				unit.GetComponent<Rigidbody>().AddForce(t.forward * -25000, ForceMode.Impulse);
			else
			{
				Destroy(unit.GetComponent(typeof(Dock)) as Dock);
				
				t.name = owner.name;
				
				MeshFilter myMesh = owner.GetComponent(typeof(MeshFilter)) as MeshFilter;
				MeshFilter theirMesh = unit.GetComponent(typeof(MeshFilter)) as MeshFilter;
				if (myMesh && theirMesh)
					theirMesh.mesh = myMesh.mesh;
				
				t.localScale = owner.localScale;
				
				MeshRenderer[] rs = t.GetComponentsInChildren<MeshRenderer>(true);
				for (int i = 0, iLen = rs.Length; i < iLen; i++)
					rs[i].materials = holoMaterials;
				
				Beam beam = unit.GetComponentInChildren<Beam>();
				if (beam)
					beam.target = owner;
			}
		}
	}
	
	private void FindTargets()
	{
		targets = new List<Transform>();

		TargetAcquire tao = ownerUnit.ta;
	
		// index counts only the targets actually added, so targetIndex ends up as the list
		// position of the owner's current target.
		int index = 0;
		foreach(TargetAcquire ta in TargetAcquire.allTargets)
		{
			if (ta == null)
				continue;
			
			if (!ta.gameObject.activeInHierarchy)
				continue;
			
			if (!ta.targetable)
				continue;
			
			Transform t = ta.transform;
			
			// Ignore self.
			if (t == transform)
				continue;
			
			// Only allow mimicking Player Targets.
			if (tao.isDummy && t != Zigfrak.player)
				continue;
				
			// Do not allow setting Targets on Player Dummies.
			if (ta.isDummy && !tao.IsPlayer())
				continue;
				
			// Do not allow imposters to split from Player Faction
			if (tao.isImposter && t == Zigfrak.player)
				continue;
			
			// Imposters can only split off from non-Player Friendlies.
			if (ta.isImposter && tao.IsPlayer())
				continue;
				
			TakeDamage td = ta.GetTakeDamage();
			if (!td)
				continue;
			
			// Never split off Projectiles.
			if(td.isProjectile)
				continue;
			
			Faction f = ta.faction;
			
			// Player (By way of tao Friendlies)
			if (tao.targetType == TargetType.Friendly)
			{
				// Can not target hated Factions.
				if (tao.ReputationForFaction(f) == Reputation.Hated)
					continue;
			
				if (t == tao.target)
					targetIndex = index;
			}
			
			// NPC
			else 
			{
				// Get the list of Targets we hate.
				if (tao.ReputationForFaction(f) != Reputation.Hated)
					continue;
	
				if (t == tao.combatTarget)
					targetIndex = index;
			}
			
			targets.Add(t);
			
			index++;
		}
	}
	
	public void Main() {}
}
