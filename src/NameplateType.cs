/// <summary>
/// What a nameplate names; None for a plain place.
/// </summary>
public enum NameplateType
{
	None,
	Star,
	Planet,
	Moon,
	Station
}
