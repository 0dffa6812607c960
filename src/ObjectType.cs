/// <summary>
/// The kind of object nearest the crosshairs; None for nothing.
/// </summary>
public enum ObjectType
{
	None,
	Target,
	Pickup,
	Interactable
}
