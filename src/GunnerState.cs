/// <summary>
/// How a gun is fired; Player, the default, is manual (read as not siege).
/// </summary>
public enum GunnerState
{
	Player,
	Single,
	Siege
}
