/// <summary>
/// An engine's fuel; None for none.
/// </summary>
public enum FuelType
{
	None,
	Ion,
	Fusion,
	Fission,
	Exotic
}
