/// <summary>
/// What an Interactable turns into when used.
/// </summary>
public enum ReplacementObjectType
{
	Prefab,
	Pickup,
	CombatUnit
}
