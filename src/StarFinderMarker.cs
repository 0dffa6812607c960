/// <summary>
/// A Star Finder cell's mark, or the click mode; None for an unmarked cell.
/// </summary>
public enum StarFinderMarker
{
	None,
	Uncover,
	Flag
}
