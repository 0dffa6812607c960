/// <summary>
/// The kind of damage; None is untyped.
/// </summary>
public enum DamageType
{
	None,
	Kinetic,
	Thermal,
	Electro,
	Nuclear,
	Strange
}
