/// <summary>
/// How one faction regards another; the value is the sign of the faction table's cell
/// (TargetAcquire.ReputationForFaction).
/// </summary>
public enum Reputation
{
	Hated = -1,
	Neutral = 0,
	Friendly = 1
}
