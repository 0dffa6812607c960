/// <summary>
/// The vendor window shown while docked.
/// </summary>
public enum DockingContext
{
	Missions
}
