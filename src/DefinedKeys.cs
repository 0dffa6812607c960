/// <summary>
/// Which key set a key-binding dialog is waiting for; None when none.
/// </summary>
public enum DefinedKeys
{
	None
}
