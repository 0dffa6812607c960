/// <summary>
/// The autopilot's steering pattern toward its target; None to hold.
/// </summary>
public enum InterceptFunction
{
	None,
	Intercept,
	MatchVelocity,
	TooClose
}
