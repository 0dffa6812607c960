/// <summary>
/// Where a Submerge object's owner is; Emerged, the default, is visible.
/// </summary>
public enum SubmergeState
{
	Emerged,
	Submerging,
	Submerged,
	Emerging
}
