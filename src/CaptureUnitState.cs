/// <summary>
/// The result of adding a captured ship to the shipyard.
/// </summary>
public enum CaptureUnitState
{
	None,
	Success,
	AlreadyHave,
	ShipyardFull
}
