/// <summary>
/// What the use key does with an item; None and Ignore show no prompt.
/// </summary>
public enum DefaultUseAction
{
	None,
	Ignore
}
