/// <summary>
/// Which damage-modifier table TakeDamage.Modifiers returns.
/// </summary>
public enum ModifierType
{
	Damage,
	CritChance,
	CritDamage,
	BonusDamage
}
