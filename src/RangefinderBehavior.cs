/// <summary>
/// How the rangefinder shows an interactable; None to hide it.
/// </summary>
public enum RangefinderBehavior
{
	None,
	Tracking,
	InRange,
	OutOfRange
}
