/// <summary>
/// Which item to pick first when replacing one; None to leave it.
/// </summary>
public enum ItemSearchOrder
{
	None,
	Best,
	NextBest,
	NextWorst,
	Worst
}
