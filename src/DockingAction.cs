/// <summary>
/// What the docking key would do now; None when nothing.
/// </summary>
public enum DockingAction
{
	None,
	Dock,
	Undock,
	Abort
}
