/// <summary>
/// An item's or port's technology; None is compatible with all (Item.IsTechCompat).
/// </summary>
public enum TechType
{
	None,
	Human,
	Xenoid,
	Hybrid,
	Artifact
}
