using System;
using UnityEngine;

/// <summary>
/// The names a generated body may take, one list per colour of the splat map under it.
/// </summary>
[Serializable]
public class PotentialNames : MonoBehaviour
{
	public string[] redNames;
	public string[] greenNames;
	public string[] blueNames;
	public string[] blackNames;
	public string[] suffixes;
	public string[] ordinalDescriptors;
	public string joinString;
	public bool forceSuffix;
	public bool forceColor;
	public Color useColor;
}
