/*
 * On a key press, applies the effect of each skill in the player unit's skill slots that has one,
 * raising a used-skill event for each, then puts the hosting item on a cooldown equal to the
 * longest effect cooldown among them.
 */
using UnityEngine;

[System.Serializable]
public class ActionSkills : MonoBehaviour {
	Item item;
	[System.NonSerialized]
	public static ActionSkills current;
	
	public virtual void Awake () {
		// Only the first instance to wake becomes current; later instances return here and never
		// cache their item.
		if (current != null) return;
		current = this;
		item = GetComponent<Item>();
	}

	public virtual void OnKeypress () {
		if (!item.IsCooldownOver()) return;
		
		float longestCooldown = 0;
		foreach (SkillType skillType in Zigfrak.playerUnit.skillSlots.Keys) {
			Skill skill = Skills.GetSkill(skillType, SkillSlot.None);
			if (skill.effect == null) continue;
			if (skill.effect.cooldown > longestCooldown) longestCooldown = skill.effect.cooldown;
			Zigfrak.Throw(ZigEvent.UsedActionSkill, Zigfrak.playerUnit.gameObject, skill.gameObject);
			skill.ApplyEffect(Zigfrak.playerUnit);
		}
		// If no applied effect has a positive cooldown, the item's cooldown and last-used time
		// stay as they were.
		if (longestCooldown != 0) {
			item.cooldown = longestCooldown;
			item.SetLastUsedTime();
		}
	}
	
	public virtual Item GetItem () { return item; }
}
