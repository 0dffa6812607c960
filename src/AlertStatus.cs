/// <summary>
/// Threat level around the player (TargetAcquire.alertStatus); Green, the default, is calm.
/// </summary>
public enum AlertStatus
{
	Green,
	Yellow,
	Red
}
