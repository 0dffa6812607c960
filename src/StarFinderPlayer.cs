/// <summary>
/// Whose turn it is in Star Finder; None before the game starts.
/// </summary>
public enum StarFinderPlayer
{
	None,
	Human,
	Computer
}
