/// <summary>
/// The window a ShowInventory command opens.
/// </summary>
public enum ShowInventoryType
{
	Player,
	Equipped,
	Templates,
	Stats
}
