/// <summary>
/// The main camera's view.
/// </summary>
public enum CameraMode
{
	Player,
	Weapon,
	Tactical,
	Cinema,
	Attract
}
