using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The galaxy scene's skill tree: a Skill for every spec and slot. Nodes the scene does not give
/// are made empty (no effect) the first time they are asked for.
/// </summary>
[Serializable]
public class Skills : MonoBehaviour
{
	[NonSerialized]
	public static Skills current;
	public Skill[] skills = new Skill[0];

	public virtual void Awake()
	{
		current = this;
		// Without a list, the Skill components under this object are the tree.
		if (skills == null || skills.Length == 0)
			skills = GetComponentsInChildren<Skill>(true);
	}

	/// <summary>
	/// The skill of spec in slot (None: the spec's own action skill).
	/// </summary>
	public static Skill GetSkill(SkillType skillType, SkillSlot requireSkillSlot)
	{
		if (!current)
			return null;
		foreach (Skill skill in current.skills)
			if (skill && skill.spec == skillType && skill.slot == requireSkillSlot)
				return skill;
		GameObject go = new GameObject(skillType + " " + requireSkillSlot);
		go.transform.parent = current.transform;
		Skill made = go.AddComponent<Skill>();
		made.spec = skillType;
		made.slot = requireSkillSlot;
		List<Skill> list = new List<Skill>(current.skills);
		list.Add(made);
		current.skills = list.ToArray();
		return made;
	}
}
