/// <summary>
/// What a tractor beam may pull; None for anything.
/// </summary>
public enum TractorTarget
{
	None,
	Pickup,
	Resource,
	Interact,
	Docking,
	Hostile,
	Disabled
}
