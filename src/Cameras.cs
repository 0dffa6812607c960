/// <summary>
/// The camera a StickToCamera object follows.
/// </summary>
public enum Cameras
{
	Player,
	System,
	Galaxy,
	Transition
}
