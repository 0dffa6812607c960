/// <summary>
/// A Roshambo hand. Each beats the next and the last beats the first (Roshambo.Judge), in the order
/// of Roshambo's nouns.
/// </summary>
public enum RoshamboChoice
{
	Rock,
	Scissors,
	Paper
}
