/// <summary>
/// The inventory page shown.
/// </summary>
public enum InventoryContext
{
	Inventory,
	Templates,
	Stats
}
