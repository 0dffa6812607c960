/// <summary>
/// A mission's progress; None before it is accepted.
/// </summary>
public enum MissionState
{
	None,
	Accepted,
	InProgress,
	Completed,
	Failed
}
