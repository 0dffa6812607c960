/// <summary>
/// A side in Blackjack; None for no turn or no winner.
/// </summary>
public enum BlackjackPlayer
{
	None,
	Player,
	Dealer
}
