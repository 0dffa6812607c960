/// <summary>
/// Whom a unit targets; Hostile is the default.
/// </summary>
public enum TargetType
{
	Hostile,
	Friendly
}
