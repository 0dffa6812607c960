// Stand-in for UnityEngine.ParticleSystem, ParticleEmitter, Light, Graphics and Gizmos: data only,
// the settings are kept and nothing is drawn, but for Graphics.DrawTexture, recorded on the text screen as GUI.DrawTexture is.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		public float emissionRate { get; set; } = 10f;
	}

	public class ParticleEmitter : Component
	{
		/// <summary>Bursts asked for with Emit().</summary>
		internal int bursts;

		public bool emit { get; set; } = true;
		public float minEnergy { get; set; } = 3f;
		public float maxEnergy { get; set; } = 3f;
		public Vector3 localVelocity { get; set; }
		public Vector3 worldVelocity { get; set; }
		public void Emit() { bursts++; }
	}

	public class Light : Behaviour
	{
		public float intensity { get; set; } = 1f;
	}

	public class Graphics
	{
		public static void DrawTexture(Rect screenRect, Texture texture, Rect sourceRect, int leftBorder, int rightBorder, int topBorder, int bottomBorder) { GUI.DrawTexture(screenRect, texture); }
		public static void DrawTexture(Rect screenRect, Texture texture, Rect sourceRect, int leftBorder, int rightBorder, int topBorder, int bottomBorder, Color color) { GUI.DrawTexture(screenRect, texture); }
	}

	public class Gizmos
	{
		public static Color color { get; set; } = Color.white;
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
	}
}
