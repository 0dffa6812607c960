/// <summary>
/// A unit's docking progress; None when free.
/// </summary>
public enum DockingState
{
	None,
	Initiating,
	Confirming,
	Docking,
	Docked,
	Undocking,
	Symbiosis
}
