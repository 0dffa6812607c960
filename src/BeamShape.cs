/// <summary>
/// How a beam's segments are displaced; None for a straight beam.
/// </summary>
public enum BeamShape
{
	None,
	Sine,
	Perlin,
	DoublePerlin,
	Jagged,
	Sweep
}
