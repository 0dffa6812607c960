/// <summary>
/// A skill's place in a spec's tree, as a bit flag: a spec's learned slots are one saved mask
/// (CombatUnit.skillSlots). None (0) is the spec itself. Tier t, column c is bit 3(t-1)+c.
/// </summary>
[System.Flags]
public enum SkillSlot
{
	None = 0,
	Tier1_0 = 1 << 0,
	Tier1_2 = 1 << 2,
	Tier2_1 = 1 << 4,
	Tier2_2 = 1 << 5,
	Tier4 = 1 << 9
}
