// Stand-in for the Highlighting System asset (HighlightingSystem.Highlighter, HighlightingRenderer,
// HighlightingBlitter): components that keep the highlight state and the renderer settings the game sets.
// Nothing is drawn.
using UnityEngine;

namespace HighlightingSystem
{
	/// <summary>Per-object highlight: a constant colour and/or a colour flashing between two.</summary>
	public class Highlighter : MonoBehaviour
	{
		public bool constantly;
		public Color constantColor;
		public bool flashing;
		public Color flashingColorMin;
		public Color flashingColorMax;
		public float flashingFreq;
		/// <summary>Set when the object's materials must be collected again (after they changed).</summary>
		public bool materialsDirty = true;

		public void ConstantOn(Color color) { constantColor = color; constantly = true; }

		public void ConstantOff() { constantly = false; }

		public void FlashingOn(Color color1, Color color2, float freq) { flashingColorMin = color1; flashingColorMax = color2; flashingFreq = freq; flashing = true; }

		public void ReinitMaterials() { materialsDirty = true; }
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
