/// <summary>
/// A research field; None is the default (Inventory.ResearchTypeForTechType).
/// </summary>
public enum ResearchType
{
	None,
	Human,
	Xenoid,
	Guardian
}
