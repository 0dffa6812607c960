/*
 * On the subscribed event for this item's owner, and after a chance roll, launches count
 * projectiles at the unit's combat target and then ignores events for internalCooldown seconds.
 * Each projectile is taken from the Recycler pool and receives the unit's damage dealer, crit and
 * debuff settings and faction. It is then aimed at the target and returned to the pool after
 * projectileLifetime seconds.
 */
using UnityEngine;

[System.Serializable]
public class OneOffProjectile : MonoBehaviour {
	public Item projectileItem;
	public float chance = 1.0f;
	public DamageType damageType = DamageType.None;
	public float internalCooldown = 45.0f;
	public float projectileLifetime = 45.0f;
	public ZigEvent subscribeToEvent;
	public int count = 1;
	
	private Item item;
	private CombatUnit unit;
	
	private float nextEvent;
	
	public virtual void Awake(){
		item = GetComponent<Item>();
		Zigfrak.Sub(subscribeToEvent,gameObject);
	}
	
	public virtual void ApplyToUnit(CombatUnit _unit){
		unit = _unit;
	}
	
	public virtual void OnEvent(RegistrarEvent e){
	if(Time.time < nextEvent) return;
		if(e.eventName != subscribeToEvent) return;
		
		if(unit == null || item.owner == null || e.obj1 != item.owner.gameObject) return;
		if(Random.value > chance) return;
		nextEvent = Time.time + internalCooldown;
		for(int i=0;i<count;i++) LaunchProjectile();
	}
	
	public virtual void LaunchProjectile(){
		// The pooled projectile is activated 400 units along this object's negative up axis and
		// keeps this object's rotation.
		Transform p = Recycler.Activate(projectileItem.prefab,transform.position+transform.up*-400,transform.rotation);
		
		TakeDamage td1 = unit.td;
		Transform tFollow = unit.ta.combatTarget;
		// With no combat target the activated projectile goes straight back to the pool.
		if(tFollow == null){ Recycler.Deactivate(p.gameObject); return; }
		
		p.GetComponent<Collider>().isTrigger = true;
		
		TakeDamage td2 = p.GetComponent<TakeDamage>();
		td2.ResetStates();
		td2.dealer = td1.dealer;
		td2.dealerTA = td1.dealerTA;
		td2.dealerTD = td1.dealerTD;
		td2.debuffChance = projectileItem.DebuffChance();
		
		// A unit that should berserk gives every projectile a crit chance of 1.
		if(td1 && td1.ShouldBerserk()){
			td2.critChance = 1.0f;
		}else{
			td2.critChance = projectileItem.CritChance();
		}
		
		TargetAcquire ta2 = p.GetComponent<TargetAcquire>();
		if(ta2){
			ta2.ResetStates();
			ta2.faction = td1.dealerTA.faction;
			ta2.SetTarget(tFollow);
			if(!ta2.targetable){
				// Missiles become targetable only when the option is on and the firing unit is not
				// an imposter and hates the player's faction; they are then registered with
				// TargetAcquire.
				if(Options.targetableMissiles && !td1.dealerTA.isImposter && td1.dealerTA.ReputationForFaction(Zigfrak.playerTA.faction) == Reputation.Hated){
					ta2.targetable = true;
					TargetAcquire.AddTarget(ta2);
				}
			}
		}
		
		// Damage(true) is multiplied by cooldown plus warmup, so 10 with cooldown 45 and warmup 5
		// gives 500 before the floor of 5 and the unit's multiplier apply.
		if(Zigfrak.playerKC) td2.damageValue = projectileItem.Damage(true)*(internalCooldown+projectileItem.Warmup());
		
		if(td2.damageValue < 5) td2.damageValue = 5;
		
		if(unit) td2.damageValue *= unit.GetDamageMultiplier();
		
		td2.explosionRange = 1250;
		td2.explosionForce = 2500;
		
		if(projectileItem.mutator){
			if(projectileItem.mutator.damageType != DamageType.None) td2.damageType = projectileItem.mutator.damageType;
			if(projectileItem.mutator.debuff) td2.debuff = projectileItem.mutator.debuff;
		}
		
		p.parent = Gunner.projectiles;
		p.name = projectileItem.prefab.name;
		
		if(projectileItem.ammoType != AmmoType.Drone) td2.isProjectile = true;
		Recycler.Deactivate(p.gameObject,projectileLifetime);
	}
	
	public virtual void Main(){}
}
