/// <summary>
/// A weapon port's class; None matches every port.
/// </summary>
public enum WeaponPortClass
{
	None,
	Primary,
	Grenade,
	Drone
}
