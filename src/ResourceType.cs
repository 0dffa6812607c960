/// <summary>
/// A raw resource; None for none.
/// </summary>
public enum ResourceType
{
	None,
	Mineral,
	Energy,
	Nuclear,
	Exotic
}
