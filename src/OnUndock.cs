/*
 * On Undocked events whose first object is this item's owner, grants giveItem to the other unit,
 * or to the owner when giveToSlave is false, after a chance roll and a check of the owner's
 * reputation toward the other unit's faction. hostilesOnly requires Hated, and otherwise every
 * reputation except Hated qualifies. When the player owns the item and gives it to the other unit,
 * the result is written to StatusConsole.
 */
using UnityEngine;

[System.Serializable]
public class OnUndock : MonoBehaviour {
	public bool giveToSlave =  true;
	public Item giveItem;
	public float chance = 1.0f;
	public bool hostilesOnly = true;
	public DamageType damageType = DamageType.None;
	
	private Item item;
	
	public virtual void Awake(){
		item = GetComponent<Item>();
		Zigfrak.Sub(ZigEvent.Undocked,gameObject);
	}
	
	public virtual void OnEvent(RegistrarEvent e){
		if(item.owner == null || e.obj1 == null || e.obj2 == null) return;
		if(e.eventName != ZigEvent.Undocked) return;
		if(Random.value > chance) return;
		if(e.obj1 != item.owner.gameObject) return;
		
		CombatUnit owner = e.obj1.GetComponent<CombatUnit>();
		CombatUnit other = e.obj2.GetComponent<CombatUnit>();
		
		Reputation rep = owner.ta.ReputationForFaction(other.ta.faction);
		if(hostilesOnly){
			if(rep != Reputation.Hated) return;
		}else{
			if(rep == Reputation.Hated) return;
		}
		
		CombatUnit giveUnit = (giveToSlave ? other : owner);
		if(giveUnit == null) return;
		
		Item i = null;
		if(giveItem.type == ItemType.Effect){
			i = giveItem.ApplyEffect(giveUnit.inventory,giveItem.timeToLive,name,damageType);
			if(giveToSlave && i != null && item.owner == Zigfrak.player){
					if(i.isDebuff) StatusConsole.Write(giveUnit.name+" is afflicted by",i);
					else StatusConsole.Write(giveUnit.name+" gains",i);
			}
		}else{
			i = Item.Spawn(giveItem.name);
			if(i != null){
				// A refused item is recycled and nothing is reported.
				if(giveUnit.inventory.AddItem(i)){
					if(giveToSlave && item.owner == Zigfrak.player) StatusConsole.Write("Gave to "+(giveUnit.name)+":",i);
				}else{
					i.Recycle();
				}
			}
		}
	}
	
	public virtual void Main(){}
}
