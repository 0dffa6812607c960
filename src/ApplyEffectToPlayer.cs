/*
 * Applies one aid item's effect to a combat unit on a key press. The unit is the player for
 * command items and the inventory owner otherwise. Before that, optional checks must pass: a
 * required skill, low health, a worn equipped item, or a missile aimed at the unit. Afterwards a
 * cooldown starts, either as a visible debuff effect or through the hosting item's last-used time,
 * and nextUse blocks presses until it ends.
 */
using UnityEngine;

[System.Serializable]
public class ApplyEffectToPlayer : MonoBehaviour {
	public Item[] effects;
	public bool requireLowHealth;
	public bool requireLowDurability;
	public bool requireIncomingMissiles;
	public SkillType requireSkillType;
	public SkillSlot requireSkillSlot;
	
	float nextRescan;

	public bool createCooldownEffect;
	Item cooldownEffect;
	public float cooldown;
	
	Item item;
	float nextUse;
	
	public ApplyEffectToPlayer () {
		requireSkillType = SkillType.None;
		requireSkillSlot = SkillSlot.None;
	}
	
	public virtual void Awake () {
		item = GetComponent<Item>();
	}
	
	public virtual void OnKeypress () {
		if (Time.time < nextUse) return;

		CombatUnit kcUnit = null;
		if (item.type == ItemType.Command) kcUnit = Zigfrak.playerUnit; else kcUnit = item.ownerInventory.combatUnit;
		
		if (kcUnit == null || kcUnit.kc == null) return;
		
		if (requireSkillType != SkillType.None) {
			Skill skill = Skills.GetSkill(requireSkillType, requireSkillSlot);
			if (skill && !kcUnit.HasSkill(skill)) {
				StatusConsole.Write(name + " requires skill: " + skill.name);
				return;
			}
		}
		
		// Passes when LastChance holds or health is at most half of max: 40 of 100 passes, 60 of
		// 100 does not.
		if (requireLowHealth) if (!(kcUnit.td.LastChance() || (kcUnit.td.health <= kcUnit.td.maxHealth * 0.5f))) return;
		
		if (requireLowDurability) {
			bool found = false;
			foreach (Item equipped in kcUnit.inventory.equippedInventory.slots) {
				// One equipped item under 62.5% of its max durability is enough, e.g. 60 of 100.
				if ((equipped.durability < (equipped.maxDurability * 0.625f))) found = true;
			}
			if (!found) return;
		}

		if (requireIncomingMissiles) {
			// The physics scan runs at most once every 5 seconds; presses in between return
			// without applying anything.
			if (!(Time.time >= nextRescan)) return;
			nextRescan = Time.time + 5;
			bool incoming = false;
			Collider[] colliders = Physics.OverlapSphere(kcUnit.transform.position, 50000, Zigfrak.game.mainCamera.cullingMask);
			Collider[] array = colliders;
			for (int i = 0; i < array.Length; i++) {
				if (!array[i] || !array[i].gameObject.activeInHierarchy) continue;
				if (array[i].transform.parent != Gunner.projectiles) continue;
				TargetAcquire ta = array[i].GetComponent<TargetAcquire>();
				if (!ta) continue;
				if (ta.combatTarget != kcUnit.transform) continue;
				incoming = true;
				break;
			}
			if (!incoming) return;
		}
		
		int playerLevel = kcUnit.kc.GetMetric(Metric.Level);
		
		Item bestAid = null;
		foreach (Item aid in effects) {
			if (aid == null) continue;
			if (aid.requireLevel > playerLevel) continue;
			// Aids more than 15 levels below the unit are skipped unless their requirement is 0:
			// at level 20 a requirement of 4 is skipped, while 5 and 0 stay eligible.
			if (aid.requireLevel != 0 && aid.requireLevel < (playerLevel - 15)) continue;
			// A later aid replaces the pick only when both its level requirement and its quality
			// are higher.
			if (bestAid == null || (aid.requireLevel > bestAid.requireLevel && aid.quality > bestAid.quality)) bestAid = aid;
		}
		
		if (bestAid == null) return;
		
		bestAid.ApplyEffect(kcUnit.inventory, bestAid.timeToLive);
		
		if (createCooldownEffect) {
			float cd = cooldown != 0 ? cooldown : item.Cooldown();
			nextUse = Time.time + cd;
			cooldownEffect = Zigfrak.game.genericEffect.ApplyEffect(kcUnit.inventory, cd, "Cooldown: " + bestAid.name);
			if (cooldownEffect != null) {
				cooldownEffect.isDebuff = true;
				cooldownEffect.image = bestAid.image;
			}
		} else {
			nextUse = Time.time + item.Cooldown();
			item.SetLastUsedTime();
		}
	}
}
