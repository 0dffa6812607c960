/// <summary>
/// The way a Zoom command zooms the map.
/// </summary>
public enum ZoomDirection
{
	In,
	Out
}
