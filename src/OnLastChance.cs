/*
 * Keeps one granted item for the length of the owner's last-chance state. LastChanceStarted spawns
 * or applies spawnItem into the unit's inventory and keeps it as instance, and LastChanceCleared
 * or Died recycles it. With onClear set, the grant happens on LastChanceCleared instead and the
 * start event is ignored. A nonzero cooldown limits grants, but clearing still proceeds while an
 * instance exists.
 */
using UnityEngine;

[System.Serializable]
public class OnLastChance : MonoBehaviour {
	public DamageType damageType;
	public Item spawnItem;
	public bool sub = true;
	public bool onClear;

	private Item item;
	private Item instance;
	private CombatUnit unit;
public	float cooldown;
	private float nextEvent;
	
	public virtual void Awake(){
		item = GetComponent<Item>();
		if(sub){
			Zigfrak.Sub(ZigEvent.LastChanceStarted,gameObject);
			Zigfrak.Sub(ZigEvent.LastChanceCleared,gameObject);
			Zigfrak.Sub(ZigEvent.Died,gameObject);
		}
	}
	
	public virtual void ApplyToUnit(CombatUnit _unit){
		unit = _unit;
	}
	
	public virtual void OnEvent(RegistrarEvent e){
		// A cooldown of zero disables the timer; otherwise new grants are ignored until nextEvent.
		if(cooldown == 0 || Time.time >= nextEvent || instance != null){
var 		doEvent = false;
var		 clearEvent = false;
		
		if(item.owner == null || unit == null || e.obj1 != item.owner.gameObject) return;
		switch(e.eventName){
			case ZigEvent.LastChanceStarted:
				if(onClear) return;
				doEvent = true;
			break;
			case ZigEvent.LastChanceCleared:
				if(onClear){
					doEvent = true;
				}else{
					if(instance != null) clearEvent = true;
				}
			break;
			case ZigEvent.Died:
				if(instance != null) clearEvent = true;
			break;
		}
		
		if(!doEvent && !clearEvent) return;
		// With cooldown 30 and a grant at time 100, nextEvent becomes 130; a start at 110 stops
		// here, while a clear at 110 still reaches the recycle below.
		if(doEvent && cooldown != 0 && Time.time < nextEvent) return;
		
		if(instance != null){
			instance.Recycle();
			instance = null;
		}
		if(!doEvent) return;
		
		if(spawnItem.type == ItemType.Effect){
			instance = spawnItem.ApplyEffect(unit.inventory,spawnItem.timeToLive,name,damageType);
		}else{
			instance = Item.Spawn(spawnItem.name);
			if(instance != null){
				if(!unit.inventory.AddItem(instance)){
					instance.Recycle();
					instance = null;
				}
			}
		}
		if(cooldown != 0) nextEvent = Time.time+cooldown;
		}
	}
	
	public virtual void Main(){}
}
