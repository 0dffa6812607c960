using System;
using UnityEngine;

/// <summary>
/// A named place on the map: what it is, the level it loads, and what it spawns.
/// </summary>
[Serializable]
public class Nameplate : MonoBehaviour
{
	public NameplateType type;
	public string loadLevelName;
	public int zoomLevel;
	public int level;
	public Nameplate parentPlate;
	public Mission notAfterMission;
	public Transform spawnPrefab;
	public Transform spawnStation;
	public Transform spawnDecoration;
	public Color[] colors;
	public Vector3 position;
	/// <summary>The body's radius in system units; the camera divides by it (CameraController).</summary>
	public float scale = 1f;
}
