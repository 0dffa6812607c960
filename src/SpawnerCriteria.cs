/// <summary>
/// What the player must lack for an AreaPickupSpawner to spawn; None for always.
/// </summary>
public enum SpawnerCriteria
{
	None,
	NeedHealth,
	NeedArmor,
	NeedAmmo,
	NeedPowerup
}
