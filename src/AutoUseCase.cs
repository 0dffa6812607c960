/// <summary>
/// The condition under which an AutoUseItem fires its item.
/// </summary>
public enum AutoUseCase
{
	Health,
	Shield,
	HealthAndShield,
	InCombat,
	OutOfCombat,
	TakingDamage,
	NotTakingDamage,
	Docking,
	Random
}
