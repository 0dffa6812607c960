/// <summary>
/// The kind of object a DockingControl docks with; only stored.
/// </summary>
public enum DockingTargetType
{
}
