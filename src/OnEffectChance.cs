/*
 * Grants spawnItem to this unit when the subscribed event names this item's owner as its first
 * object, or as its second with compareObj2, subject to a chance roll and a cooldown of time
 * seconds. The cooldown starts only once a roll passes, so failed rolls leave the next event free
 * to try again.
 */
using UnityEngine;

[System.Serializable]
public class OnEffectChance : MonoBehaviour {
	public Item spawnItem;
	public float chance = 1.0f;
	public DamageType damageType = DamageType.None;
	public float time = 5.0f;
	public ZigEvent subscribeToEvent;
	public bool compareObj2;
	public bool filterObj1ByDamageType;
	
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
		GameObject obj = (compareObj2 ? e.obj2 : e.obj1);
		// When set, obj1 must carry an Item whose damage type equals damageType exactly, which
		// also applies when damageType is None.
		if(filterObj1ByDamageType){
			Item effectItem = e.obj1.GetComponent<Item>();
			if(effectItem == null) return;
			if(effectItem.GetDamageType() != damageType) return;
		}
		
		if(unit == null || item.owner == null || obj != item.owner.gameObject) return;
		if(Random.value > chance) return;
		nextEvent = Time.time + time;
		
		Item i = null;
		if(spawnItem.type == ItemType.Effect){
			i = spawnItem.ApplyEffect(unit.inventory,spawnItem.timeToLive,name,damageType);
		}else{
			i = Item.Spawn(spawnItem.name);
			if(i != null){
				if(!unit.inventory.AddItem(i)){
					i.Recycle();
				}
			}
		}
	}
	
	public virtual void Main(){}
}
