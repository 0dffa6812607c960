/// <summary>
/// How a unit orders its targets; None leaves the order alone.
/// </summary>
public enum TargetPref
{
	None,
	Angle,
	Distance,
	Velocity,
	Health,
	HealthPct,
	Name,
	Hated,
	Player,
	Smart
}
