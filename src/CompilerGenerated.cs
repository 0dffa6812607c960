/// <summary>
/// Delegate types the UnityScript compiler made for closures.
/// </summary>
public static class CompilerGenerated
{
	/// <summary>A closure returning bool (EquipJumpDrive.cs).</summary>
	public delegate bool mq();
}
