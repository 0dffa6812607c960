/// <summary>
/// The equipped-items page shown.
/// </summary>
public enum EquippedContext
{
	Weapons
}
