/// <summary>
/// A mining laser's progress; None when idle.
/// </summary>
public enum LaserState
{
	None,
	Engaging,
	Engaged
}
