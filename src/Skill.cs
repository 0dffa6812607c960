using System;
using UnityEngine;

/// <summary>
/// One node of a spec's skill tree: the spec, its slot, and the effect it grants (applied at once
/// when it has no cooldown, otherwise fired as an action skill).
/// </summary>
[Serializable]
public class Skill : MonoBehaviour
{
	public SkillType spec;
	public SkillSlot slot;
	public Item effect;
	/// <summary>Neither learned nor learnable now (CombatUnit.RecomputeLockedSkills).</summary>
	public bool locked;

	/// <summary>
	/// Applies the effect to the unit: a passive one (no cooldown) until it is removed, an action
	/// one for its time to live. Null without an effect.
	/// </summary>
	public virtual Item ApplyEffect(CombatUnit unit)
	{
		if (effect == null || unit == null || unit.inventory == null)
			return null;
		return effect.ApplyEffect(unit.inventory, effect.Cooldown() == 0 ? 0 : effect.timeToLive);
	}

	/// <summary>
	/// Skill points the spec must hold before this slot can be learned: none in tier 1 or for the
	/// spec itself, then two more for each tier (tier 4 needs 6).
	/// </summary>
	public virtual int RequiresSkillPoints()
	{
		return Math.Max(Tier(slot) - 1, 0) * 2;
	}

	/// <summary>
	/// The tier of a slot, read from its name ("Tier2_1" is 2); 0 for the spec itself.
	/// </summary>
	private static int Tier(SkillSlot slot)
	{
		string s = slot.ToString();
		return s.StartsWith("Tier") && s.Length > 4 && char.IsDigit(s[4]) ? s[4] - '0' : 0;
	}

	/// <summary>
	/// The skill's title: its effect's name, else its own.
	/// </summary>
	public virtual string Name()
	{
		return effect != null ? effect.name : name;
	}

	/// <summary>
	/// The colour a spec's messages are written in.
	/// </summary>
	public static Color ColorForSpec(SkillType spec)
	{
		switch (spec)
		{
			case SkillType.Specialist: return Color.yellow;
			case SkillType.Electrocutioner: return Color.cyan;
			case SkillType.Defiler: return Color.green;
			case SkillType.Cultist: return Color.magenta;
			default: return Color.white;
		}
	}
}
