/// <summary>
/// The ship colour being painted.
/// </summary>
public enum SkinnableColor
{
	Main,
	Highlight,
	Reflection
}
