// Stand-in for the Highlighting System asset (HighlightingSystem.Highlighter, HighlightingRenderer,
// HighlightingBlitter): components that take the highlight calls and keep the renderer settings the game sets.
// Nothing is drawn.
using UnityEngine;

namespace HighlightingSystem
{
	/// <summary>Per-object highlight: a constant colour and/or a colour flashing between two (nothing drawn).</summary>
	public class Highlighter : MonoBehaviour
	{
		public void ConstantOn(Color color) { }

		public void ConstantOff() { }

		public void FlashingOn(Color color1, Color color2, float freq) { }

		public void ReinitMaterials() { }
	}

	/// <summary>Camera component holding the highlight buffer and blur settings.</summary>
	public class HighlightingRenderer : MonoBehaviour
	{
		public int _downsampleFactor = 4;
		public int iterations = 2;
		public float blurMinSpread = 0.65f;
		public float blurSpread = 0.25f;
		public float _blurIntensity = 0.3f;
	}

	/// <summary>Camera component that composites the highlight buffer onto the image.</summary>
	public class HighlightingBlitter : MonoBehaviour { }
}
