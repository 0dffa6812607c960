/*
 * Grants spawnItem when the subscribed event, WasDisabled by default, names a combat unit that is
 * this unit's combat target, or this unit itself when whenAppliedToTarget is false. ApplyToUnit
 * must set the unit before any event counts. OnEvent filters by chance and by the last hit's
 * damage type, then either applies an effect or spawns the item and adds it, recycling it if the
 * inventory refuses it.
 */
using UnityEngine;

[System.Serializable]
public class OnDisable : MonoBehaviour {
	public bool whenAppliedToTarget = true;
	public bool giveToTarget = true;
	public ZigEvent subscribeToEvent = ZigEvent.WasDisabled;
	public Item spawnItem;
	public float chance = 1.0f;
	public DamageType damageType = DamageType.None;
	public bool sub = true;
	
	private Item item;
	private CombatUnit unit;
	
	public virtual void Awake(){
		item = GetComponent<Item>();
		if(sub) Zigfrak.Sub(subscribeToEvent,gameObject);
	}
	
	public virtual void ApplyToUnit(CombatUnit _unit){
		unit = _unit;
	}
	
	public virtual void OnEvent(RegistrarEvent e){
		if(e.eventName != subscribeToEvent) return;
		if(unit == null || e.obj1 == null) return;
		// Random.value lies in 0..1, so a chance of 1 passes every time and 0.25 passes about a
		// quarter of the time.
		if(Random.value > chance) return;
		
		CombatUnit otherUnit = e.obj1.GetComponent<CombatUnit>();
		if(otherUnit == null) return;
		if(whenAppliedToTarget){
			if(otherUnit.transform != unit.ta.combatTarget) return;
		}else{
			if(otherUnit.transform != unit.transform) return;
		}
		if(damageType != DamageType.None && damageType != otherUnit.td.LastHitDamageType()) return;
		
		CombatUnit giveUnit = (giveToTarget ? otherUnit : unit);
		if(giveUnit == null) return;
		
		Item i = null;
		if(spawnItem.type == ItemType.Effect){
			i = spawnItem.ApplyEffect(giveUnit.inventory,spawnItem.timeToLive,name,damageType);
		}else{
			i = Item.Spawn(spawnItem.name);
			if(i != null){
				if(!giveUnit.inventory.AddItem(i)){
					i.Recycle();
				}
			}
		}
	}
	
	public virtual void Main(){}
}
