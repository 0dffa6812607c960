/*
 * Recycles the item on any applied-effect event when the owner's combat unit lacks the skill slot
 * given to Require. While the spec is still None, the component does nothing.
 */
using UnityEngine;

[System.Serializable]
public class RequireSpec : MonoBehaviour {

	SkillType spec;
	SkillSlot slot;
	Item item;

	public virtual void Awake() {
		spec = SkillType.None;
		slot = SkillSlot.None;
		item = GetComponent<Item>();
		Zigfrak.Sub(ZigEvent.EffectApplied, gameObject);
	}
	public virtual void Require(SkillType _spec, SkillSlot _slot) {
		spec = _spec;
		slot = _slot;
	}
	public virtual void OnEvent(RegistrarEvent e) {
		if (e.eventName != ZigEvent.EffectApplied) return;
		if (spec == SkillType.None) return;
		if (item.ownerInventory == null) return;
		if (item.ownerInventory.combatUnit.HasSkillSlot(spec, slot)) return;
		item.Recycle();
	}
}
