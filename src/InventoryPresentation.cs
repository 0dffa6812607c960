/// <summary>
/// How an inventory presents its items; only stored.
/// </summary>
public enum InventoryPresentation
{
}
