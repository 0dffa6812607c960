/// <summary>
/// What the context key would do now; None when nothing.
/// </summary>
public enum InteractContext
{
	None,
	Accept,
	Tractor,
	Interact,
	Dock,
	Target,
	Use,
	Mine
}
