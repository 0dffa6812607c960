/// <summary>
/// Target lock progress; None when unlocked.
/// </summary>
public enum LockStatus
{
	None,
	Acquiring,
	Acquired
}
