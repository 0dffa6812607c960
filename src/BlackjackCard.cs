/// <summary>
/// A card's rank, from card % 13: 0 is the Ace, 10 to 12 the face cards (Blackjack.HandValue).
/// </summary>
public enum BlackjackCard
{
	Ace,
	Two,
	Three,
	Four,
	Five,
	Six,
	Seven,
	Eight,
	Nine,
	Ten,
	Jack,
	Queen,
	King
}
