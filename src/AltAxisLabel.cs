/// <summary>
/// Which alternate axis label a key-binding dialog is waiting for; None when none.
/// </summary>
public enum AltAxisLabel
{
	None
}
