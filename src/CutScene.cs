using System;
using UnityEngine;

/// <summary>
/// A running cut scene: while its object is active and it is enabled, it is current, the camera
/// stays in cinema mode and player commands hold back. It ends when its object goes away.
/// </summary>
[Serializable]
public class CutScene : MonoBehaviour
{
	[NonSerialized]
	public static CutScene current;

	public virtual void OnEnable()
	{
		current = this;
	}

	public virtual void OnDisable()
	{
		if (current == this)
			current = null;
	}
}
