/// <summary>
/// Which pools a hit takes from (TakeDamage.ResolveDamage); None means no rescope.
/// </summary>
public enum DamageScope
{
	None,
	Health,
	Shield,
	HealthAndShield,
	HealthIfShieldDown
}
