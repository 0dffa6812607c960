/// <summary>
/// A galaxy; its name is the galaxy scene's name (GalaxyLoader), and it is saved by value
/// ("galaxy"). None means the current one.
/// </summary>
public enum GalaxyName
{
	None = 0,
	Nautilus = 1
}
