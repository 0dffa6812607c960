/// <summary>
/// The device the player last used.
/// </summary>
public enum InputSource
{
	KeyboardAndMouse,
	Gamepad
}
