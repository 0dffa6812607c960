/// <summary>
/// What the autopilot is doing; None when it only flies to its target.
/// </summary>
public enum AutopilotBehavior
{
	None,
	Crosshairs,
	Docking,
	Berserk,
	Pet,
	Idle
}
