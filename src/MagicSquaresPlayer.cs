/// <summary>
/// Whose turn it is in Magic Squares; None before the game starts.
/// </summary>
public enum MagicSquaresPlayer
{
	None,
	Human,
	Computer
}
