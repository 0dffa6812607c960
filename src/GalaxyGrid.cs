/*
 * Defines the serialized data for a galaxy map. Each GalacticSector carries a name, an owning
 * faction, background and camera prefab indices, and its list of planetary bodies. GalaxyGrid
 * holds a nested list of sectors along with the prefab arrays and editing state around it. The
 * shown code has no behaviour; its fields only hold configuration and state.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public struct GalacticSector
{
	public string name;
	public Faction faction;
	public int backgroundPrefabIndex;
	public List<PlanetaryBody> bodies;
	public bool important;
	public bool useCamera;
	public int cameraPrefabIndex;
	public bool homeFactionOnly;
	/// <summary>
	/// Chaining to this() zeroes every field first, so backgroundPrefabIndex, cameraPrefabIndex and
	/// useCamera start at 0 or false. bodies gets a fresh empty list so callers can add to it
	/// without a null check, and faction defaults to Xenoid.
	/// </summary>
	public GalacticSector(string thisName) : this()
	{
		faction = Faction.Xenoid;
		name = thisName;
		bodies = new List<PlanetaryBody>();
		important = false;
		homeFactionOnly = false;
	}
	
}

[System.Serializable]
public class GalaxyGrid : MonoBehaviour 
{
	private bool working;
	private string workingString = string.Empty;
	
	public GalaxyName galaxyName;
	public Transform galaxyDecoration;
	
	public Transform sectorMarkerPrefab;
	private string basePrefabPath = "Assets/Resources/_Galaxy Prefabs/";
	private int galaxyPrefabLength = 64000;
	private int galaxyLayer = 11;
	public int gridLength = 16;
	private int gridPixelLength;
	private int squarePixelLength;
	private int squarePixelLong;
	
	/// <summary>
	/// A sector is reached by two indices, one into the outer list and one into the inner list.
	/// </summary>
	private List<List<GalacticSector>> grid;
	private int focusX;
	private int focusY;
	private bool zoomed;
	private Vector2 scrollPos;
	
	private string searchString = string.Empty;
	
	private Color[] factionColors =
	{
		Color.red,
		Color.blue,
		Color.magenta,
		Color.yellow,
		Color.green,
		Color.black,
		Color.cyan,
		Color.white
	};
	public GUISkin mySkin;
	public Texture2D importMap;
	
	/// <summary>
	/// Each public prefab array is paired with a private sorted list of the same kind.
	/// </summary>
	public Transform[] starPrefabs;
	private List<Transform> sortedStarPrefabs;
	public Transform[] anomalyPrefabs;
	private List<Transform> sortedAnomalyPrefabs;
	public Transform[] planetPrefabs;
	private List<Transform> sortedPlanetPrefabs;
	public Transform[] moonPrefabs;
	private List<Transform> sortedMoonPrefabs;
	public Transform[] asteroidPrefabs;
	private List<Transform> sortedAsteroidPrefabs;
	public Transform[] stationPrefabs;
	private List<Transform> sortedStationPrefabs;
	public Transform[] decorationPrefabs;
	private List<Transform> sortedDecorationPrefabs;
	
	public Transform[] backgroundPrefabs;
	private List<Transform> sortedBackgroundPrefabs;
	
	public Transform[] cameraPrefabs;
	
	private bool prefabChanged;
	private PlanetaryBody prefabBody;
	
	public Transform incoming;
	public Faction incomingFaction;
	
	public void Main(){}
}
