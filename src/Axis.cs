/// <summary>
/// An input axis; key bindings are saved by name ("keybind.keys." + axis).
/// </summary>
public enum Axis
{
	None,
	ForwardVector,
	SideVector,
	TwistAxis,
	HorizontalAxis,
	VerticalAxis,
	Shift,
	MouseHorizontal,
	MouseVertical,
	MouseScrollwheel,
	LeftMouseClick
}
