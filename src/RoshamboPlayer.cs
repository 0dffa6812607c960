/// <summary>
/// A side in Roshambo; None for a tie or no winner.
/// </summary>
public enum RoshamboPlayer
{
	None,
	Human,
	Computer
}
