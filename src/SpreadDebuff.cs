/*
 * Reacts to effects applied by projectiles of one damage type. When the item's owner is part of
 * the hit, it may apply applyEffect to the dealing unit, then copies the projectile's effect onto
 * nearby units chosen by their reputation toward the shooter's faction, with an optional child
 * beam linking them.
 */
using UnityEngine;

[System.Serializable]
public class SpreadDebuff : MonoBehaviour
{
	public DamageType damageType;
	public float radius = 12500;
	public float chance = 1f;
	public bool matchDealerReputation = true;
	public Beam beamPrefab;
	private Beam beam;
	
	public Item applyEffect;
	
	private Item item;
	
	public virtual void Awake ()
	{
		if (beamPrefab != null)
		{
			beam = (Beam) Instantiate(beamPrefab, transform.position, Quaternion.identity);
			beam.transform.parent = transform;
			beam.transform.localPosition = Vector3.zero;
		}
		
		item = GetComponent<Item>();
		Zigfrak.Sub(ZigEvent.EffectAppliedWithProjectile, gameObject);
	}
	
	public virtual void OnDisable()
	{
		if (beam != null)
		{
			beam.target = null;
			beam.extraTargets.Clear();
		}
	}
	
	public virtual void OnEvent(RegistrarEvent _event)
	{
		// Events missing either object, or arriving while the item has no owner, are ignored.
		if (item.owner == null || _event.obj1 == null || _event.obj2 == null) return;
		
		if (_event.eventName == ZigEvent.EffectAppliedWithProjectile)
		{
			if (Random.value <= chance)
			{
				Item projectile = _event.obj1.GetComponent<Item>();
				if (projectile == null) return;
				
				if (projectile.GetDamageType() != damageType) return;
				
				// True: obj2 must be the owner's own unit, which receives applyEffect; false:
				// projectile.owner must equal the item's owner, and applyEffect goes to the combat
				// unit of projectile.ownerInventory.
				if (matchDealerReputation)
				{
					CombatUnit dealerCU = _event.obj2.GetComponent<CombatUnit>();
					if (dealerCU == null) return;
					
					if (item.owner != dealerCU.transform) return;
					
					if (applyEffect != null) applyEffect.ApplyEffect(dealerCU.inventory, applyEffect.timeToLive, name, damageType);
				}
				else
				{
					if (item.owner != projectile.owner) return;
					
					if (applyEffect != null)
					{
						if (projectile.ownerInventory == null) return;
						CombatUnit dealerUnit = projectile.ownerInventory.combatUnit;
						
						if (dealerUnit != null) applyEffect.ApplyEffect(dealerUnit.inventory, applyEffect.timeToLive, name, damageType);
					}
				}
				
				// A radius of 0 stops after the owner-side effect, so nothing spreads.
				if (radius == 0) return;
				
				Collider[] colliders = Physics.OverlapSphere(projectile.transform.position, radius, Zigfrak.game.mainCamera.cullingMask);
				
				if (projectile.ownerInventory == null || projectile.ownerInventory.combatUnit == null || projectile.ownerInventory.combatUnit.ta == null) return;
				
				Faction on = projectile.ownerInventory.combatUnit.ta.faction;
				
				DamageHitInfo dhi = projectile.GetComponent<DamageHitInfo>();
				
				if (beam != null)
				{
					beam.target = projectile.owner;
					beam.extraTargets.Clear();
					beam.UpdateStartTime(projectile.TimeToLive());
				}
				
				foreach (Collider c in colliders)
				{
					// Each neighbour rolls chance again on top of the event's roll, so with chance
					// 0.5 a given neighbour is reached about a quarter of the time.
					if (c.GetComponent<Rigidbody>() == null || c.transform == item.owner || c.transform == projectile.owner) continue;
					if (Random.value > chance) continue;
					CombatUnit cu = c.GetComponent<CombatUnit>();
					if (cu == null) continue;
					// Matching mode spreads to units that do not hate the faction; the other mode
					// spreads only to units that do.
					if (matchDealerReputation)
					{
						if (cu.ta.ReputationForFaction(on) == Reputation.Hated) continue;
					}
					else if (cu.ta.ReputationForFaction(on) != Reputation.Hated) continue;
					Item effectSpawn = projectile.ApplyEffect(cu.inventory, projectile.TimeToLive(), name, damageType);
					if (effectSpawn != null)
					{
						effectSpawn.SetDamageType(damageType);
						if (dhi != null)
						{
							// Amount comes from the hit info, truncated to int, paired with the
							// dealer's TakeDamage in matching mode and the target's otherwise.
							if (matchDealerReputation)
								effectSpawn.SetEffectInfo((int)dhi.amount, dhi.dealerTD, cu.td);
							else
								effectSpawn.SetEffectInfo((int)dhi.amount, dhi.targetTD, cu.td);
						}
						if (beam != null) beam.extraTargets.Add(cu.transform);
					}
				}
			}
		}
	}
}
