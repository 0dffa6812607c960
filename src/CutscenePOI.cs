using System;
using UnityEngine;

/// <summary>
/// A point of interest the camera watches while a cut scene runs; the last one enabled wins.
/// </summary>
[Serializable]
public class CutscenePOI : MonoBehaviour
{
	[NonSerialized]
	private static CutscenePOI latest;

	public virtual void OnEnable()
	{
		latest = this;
	}

	public virtual void OnDisable()
	{
		if (latest == this)
			latest = null;
	}

	/// <summary>
	/// The point to watch, or null when no cut scene runs or no point is enabled.
	/// </summary>
	public static Transform Current()
	{
		return CutScene.current && latest ? latest.transform : null;
	}
}
