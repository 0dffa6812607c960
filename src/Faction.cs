/// <summary>
/// A side. The value is saved ("faction") and indexes TargetAcquire's reputation tables, the
/// sector markers and SkirmishSpawner.spawnerPrefabs; None (0) indexes none. The values follow the
/// table rows: Freerunner (the player's side) and Xenoid are at war, Enforcer turns on Freerunner
/// in the endgame, Guardian opposes Xenoid, and Symbioid is hostile to all.
/// </summary>
public enum Faction
{
	None = 0,
	Freerunner = 1,
	Xenoid = 2,
	Enforcer = 3,
	Guardian = 4,
	Symbioid = 5
}
