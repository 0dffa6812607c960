/// <summary>
/// An item's quality; the value 0 (Trash) to 7 (Nightmare) indexes Item's eight-entry tables, and
/// None (-1, a filter for any) indexes none.
/// </summary>
public enum ItemQuality
{
	None = -1,
	Trash = 0,
	Budget,
	Standard,
	Superior,
	Epic,
	Legendary,
	Opulent,
	Nightmare
}
