/// <summary>
/// The kind of ammunition a weapon uses; saved by name ("ammo." + type).
/// </summary>
public enum AmmoType
{
	None,
	Ballistic,
	Beam,
	Pulse,
	Rail,
	Photonic,
	Rocket,
	Grenade,
	Mine,
	Drone,
	Spreader,
	Singularity,
	Potato
}
