/// <summary>
/// A skill spec. Learned slots are saved under the numeric value ("spec." + value, SaveGame.cs),
/// so the values are fixed.
/// </summary>
public enum SkillType
{
	None = 0,
	Specialist = 1,
	Electrocutioner = 2,
	Defiler = 3,
	Cultist = 4
}
