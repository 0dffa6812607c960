using System;
using UnityEngine;

/// <summary>
/// A full-screen colour over the view: set solid, faded in to a colour, faded out to clear, or
/// flashed (shown at once, then faded out). Fades run in real time, so they work while paused.
/// </summary>
[Serializable]
public class Fader : MonoBehaviour
{
	[NonSerialized]
	public static Fader current;
	Color color = Color.clear;
	Color from = Color.clear;
	Color to = Color.clear;
	float start;
	const float fadeSeconds = 1f;

	public virtual void Awake()
	{
		current = this;
	}

	public virtual void SetSolid(Color color)
	{
		this.color = from = to = color;
	}

	/// <summary>Fades from the present colour to fadeColor; asking again for the same colour keeps the fade going.</summary>
	public virtual void SetFadeIn(Color fadeColor)
	{
		if (to == fadeColor) return;
		from = color;
		to = fadeColor;
		start = Time.realtimeSinceStartup;
	}

	public virtual void SetFadeOut()
	{
		SetFadeIn(Color.clear);
	}

	public virtual void FlashColor(Color color)
	{
		SetSolid(color);
		SetFadeOut();
	}

	public virtual void Update()
	{
		color = Color.Lerp(from, to, (Time.realtimeSinceStartup - start) / fadeSeconds);
	}

	public virtual void OnGUI()
	{
		if (color.a <= 0) return;
		GUI.color = color;
		GUI.Box(new Rect(0, 0, Screen.width, Screen.height), "Fader " + Mathf.RoundToInt(color.a * 100) + "%");
		GUI.color = Color.white;
	}
}
