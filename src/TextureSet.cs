using System;
using UnityEngine;

/// <summary>
/// The textures a unit profile skins its ship with.
/// </summary>
[Serializable]
public class TextureSet
{
	public Texture[] textures;
}
