/// <summary>
/// Whose turn it is in Codebreaker; None before the game starts.
/// </summary>
public enum CodeBreakerPlayer
{
	None,
	Human,
	Computer
}
