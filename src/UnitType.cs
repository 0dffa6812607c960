/// <summary>
/// A unit's size class; None for none.
/// </summary>
public enum UnitType
{
	None,
	Small,
	Large,
	Station
}
