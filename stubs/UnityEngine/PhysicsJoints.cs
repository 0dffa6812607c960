// Stand-in for UnityEngine.Joint, ConfigurableJoint, ConfigurableJointMotion and JointProjectionMode (engine joints; the plain physics keeps their settings as data).
namespace UnityEngine
{
	public enum ConfigurableJointMotion { Locked = 0, Limited = 1, Free = 2 }

	public enum JointProjectionMode { None = 0, PositionAndRotation = 1, PositionOnly = 2 }

	/// <summary>
	/// Joint here has only connectedBody and anchor. Unity's Joint also has axis, breakForce,
	/// breakTorque and more.
	/// </summary>
	public class Joint : Component
	{
		public Rigidbody connectedBody { get; set; }
		public Vector3 anchor { get; set; }
	}

	public class ConfigurableJoint : Joint
	{
		public ConfigurableJointMotion xMotion { get; set; } = ConfigurableJointMotion.Free;
		public ConfigurableJointMotion yMotion { get; set; } = ConfigurableJointMotion.Free;
		public ConfigurableJointMotion zMotion { get; set; } = ConfigurableJointMotion.Free;
		public ConfigurableJointMotion angularXMotion { get; set; } = ConfigurableJointMotion.Free;
		public ConfigurableJointMotion angularYMotion { get; set; } = ConfigurableJointMotion.Free;
		public ConfigurableJointMotion angularZMotion { get; set; } = ConfigurableJointMotion.Free;
		public JointProjectionMode projectionMode { get; set; }
		public float projectionDistance { get; set; } = 0.1f;
		public float projectionAngle { get; set; } = 180f;
	}
}
