using System;
using UnityEngine;
using HighlightingSystem;

// Starts flashing the highlight of this object, adding a Highlighter component if it has none.

[Serializable]
public class JSHighlighterController : MonoBehaviour
{
	protected Highlighter h;

	/// <summary>
	/// Reuses an existing Highlighter so Start always has one to drive.
	/// </summary>
	public void Awake() {
		h = this.GetComponent(typeof(Highlighter)) as Highlighter;
		if ( h == null) {
			h = this.gameObject.AddComponent(typeof(Highlighter)) as Highlighter;
		}
	}

	public void Start() {
		// Fades between transparent and opaque yellow; the last argument sets the flashing speed.
		h.FlashingOn(new Color(1f, 1f, 0, 0), new Color(1f, 1f, 0, 1f), 2f);	// Turn flashing on
	}
}
