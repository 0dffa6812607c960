/// <summary>
/// The verdict on a Star Finder board; Inconclusive, the default, means play on.
/// </summary>
public enum StarFinderState
{
	Inconclusive,
	Success,
	Fail
}
