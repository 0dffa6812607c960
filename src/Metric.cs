/// <summary>
/// A kill-count statistic; saved by name ("metric." + metric).
/// </summary>
public enum Metric
{
	None,
	Level,
	Experience,
	Score,
	Kills,
	Hits,
	SkillPoint,
	SpecPoint,
	HumanResearch,
	XenoidResearch,
	GuardianResearch,
	MineralResource,
	EnergyResource,
	NuclearResource,
	ExoticResource
}
