/*
 * Tracks effect items whose owner is the combat target, or this unit with watchOwnerOnly, and
 * grants spawnItem to the effect's owner or to this unit when a tracked effect leaves the
 * activeEffects set. OnEvent adds effects on EffectApplied and removes them on EffectExpired, and
 * RemoveEffect performs the grant. With onExpired false an effect is added and removed at once, so
 * the grant happens on application. A quarter-second coroutine also drops null or inactive
 * effects, and OnDisable empties the set without granting anything.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class OnEffect : MonoBehaviour {
	private HashSet<Item> activeEffects = new HashSet<Item>();
	public Item spawnItem;
	public bool requireCombatTarget = true;
	public bool watchOwnerOnly;
	public float chance = 1.0f;
	public DamageType damageType;
	public bool giveToTarget = true;
	public bool onExpired = true;
	
	private CombatUnit unit;
	private bool wasDisabled;
	private Item item;

	public virtual void Awake(){
		item = GetComponent<Item>();
		Zigfrak.Sub(ZigEvent.EffectApplied,gameObject);
		Zigfrak.Sub(ZigEvent.EffectExpired,gameObject);
	}
	
	public virtual void OnEvent(RegistrarEvent e){
		if(unit == null) return;
		if(e.obj1 == null || (e.eventName != ZigEvent.EffectApplied && e.eventName != ZigEvent.EffectExpired)) return;
		
		Item o = e.obj1.GetComponent<Item>();
		if(o == null) return;
		
		if(damageType != DamageType.None && damageType != o.GetDamageType()) return;
		
		// An effect with spawnItem's name does not count as a trigger, so the granted effect is
		// not tracked by this handler.
		if(e.eventName == ZigEvent.EffectApplied && o.name != spawnItem.name){
			if(Random.value > chance) return;
			if(requireCombatTarget){
				if(o.owner != unit.ta.combatTarget) return;
			}else if(watchOwnerOnly){
				if(o.owner != unit.transform) return;
			}
			
			// Unless watchOwnerOnly is set, the event's second object must be the transform that
			// owns this component's item.
			if(!watchOwnerOnly) if(e.obj2 == null || e.obj2.transform != item.owner) return;
			
			AddEffect(o);
			if(!onExpired) RemoveEffect(o);
		}else if(onExpired && e.eventName == ZigEvent.EffectExpired){
			RemoveEffect(o);
		}
	}
	
	public virtual void AddEffect(Item effect){
		if(activeEffects.Contains(effect)) return;
		if(requireCombatTarget){
			if(effect.owner != unit.ta.combatTarget) return;
		}
		activeEffects.Add(effect);
	}
	
	public virtual void RemoveEffect(Item effect){
		// Only tracked effects grant anything, so an expiry for an untracked or already removed
		// effect does nothing, and removing from the set first prevents a second grant for the
		// same effect.
		if(!activeEffects.Contains(effect)) return;
		
		activeEffects.Remove(effect);
		
		Item i = null;
		if(effect == null || effect.owner == null) return;
		CombatUnit u = (giveToTarget ? effect.owner.GetComponent<CombatUnit>() : unit);
		if(u == null) return;
		if(spawnItem.type == ItemType.Effect){
			i = spawnItem.ApplyEffect(u.inventory,spawnItem.timeToLive,damageType);
		}else if(spawnItem.type == ItemType.Powerup){
			i = Item.Spawn(spawnItem.name);
			i.SendMessage("Apply",u.inventory);
			i.Recycle();
		}else{
			i = Item.Spawn(spawnItem.name);
			if(i != null){
				if(!u.inventory.AddItem(i)){
					i.Recycle();
				}
			}
		}

	}

	public virtual void ApplyToUnit(CombatUnit _unit){
		wasDisabled = false;
		unit = _unit;
	}
	
	public virtual void OnDisable(){
		// wasDisabled keeps repeated disables from clearing again until ApplyToUnit or OnEnable resets it.
		if(wasDisabled || unit == null || unit.td == null) return;
		wasDisabled = true;
		activeEffects.Clear();
	}
	
	public virtual void OnEnable(){
		wasDisabled = false;
		StartCoroutine(SlowUpdate());
	}
	
	public virtual IEnumerator SlowUpdate () {
		while(true){
			yield return new WaitForSeconds(0.25f);
			_SlowUpdate();
		}
	}
	
	public virtual void _SlowUpdate(){
		if(unit == null) return;
		
		HashSet<Item> remove = new HashSet<Item>();
		// Null or inactive items are gathered first and removed after the loop because the set
		// cannot change while it is being enumerated; a destroyed item is then dropped by the null
		// check in RemoveEffect without a grant.
		foreach(Item i in activeEffects){
			if(i != null && i.gameObject.activeInHierarchy) continue;
			remove.Add(i);
		}
		
		foreach(Item i in remove){
			RemoveEffect(i);
		}
	}
	
	public virtual void Main(){}
}
