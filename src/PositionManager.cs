using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's place in the galaxy (on the camera rig of the galaxy scene). A place is a galaxy
/// map object with a Nameplate; its system is its top ancestor with a Nameplate (the star). The
/// flight world is centred on the current place: the player arrives at origin. Jumps, the star
/// map and its zoom, and the background cameras are run from here.
/// </summary>
[Serializable]
public class PositionManager : MonoBehaviour
{
	[NonSerialized] public static PositionManager current;
	/// <summary>Place name to place, for the galaxy loaded now; built on first lookup.</summary>
	[NonSerialized] public static Dictionary<string, Transform> areaIndex;
	[NonSerialized] public static Transform currentSystem;
	[NonSerialized] public static Nameplate currentLocationNameplate;
	/// <summary>The faction of the current system's Sector (None without one).</summary>
	[NonSerialized] public static Faction areaFaction;
	/// <summary>The centre of the flight world around the current place (ResetOrigin moves it).</summary>
	[NonSerialized] public static Vector3 origin;
	/// <summary>The player's offset from origin, the position the planet views are measured from.</summary>
	[NonSerialized] public static Vector3 actualSystemPos;
	/// <summary>Flight-world units to one system unit (a place's local position).</summary>
	[NonSerialized] public static float galaxyScale = 1000;
	[NonSerialized] public static Color gridColor = new Color(0.25f, 0.75f, 1, 1);
	/// <summary>The star map camera's orthographic size at each zoom level.</summary>
	[NonSerialized] public static float[] orthoSizes = { 32000, 16000, 8000, 4000, 1000, 250, 50 };
	[NonSerialized] public static bool loadingMap;
	[NonSerialized] public static bool madeFirstJump;
	/// <summary>Set to have the missions refresh their waypoints on the next frame.</summary>
	[NonSerialized] public static bool updateWaypoints;

	public Transform systemCamera;
	public Transform galaxyCamera;
	public Transform galaxyMapCamera;
	public Transform systemMapCamera;
	public Transform tacticalGrid;
	public Transform undiscoveredMarker;
	public Transform[] sectorMarkers = new Transform[0];

	/// <summary>The place the player is at (or last left, while jumping).</summary>
	public Transform lastTarget;
	/// <summary>The current system's position in the galaxy map.</summary>
	public Vector3 galaxySector;
	public bool showMap;
	public int zoomLevel;
	/// <summary>The equipped drive's range, in galaxy map units between systems.</summary>
	public int jumpRange;
	/// <summary>Set by the Jump command: jump to JumpTarget() on the next frame.</summary>
	public bool doJump;
	public bool doRefreshTargets;

	[NonSerialized] private Transform jumpTarget;
	[NonSerialized] private List<Transform> jumpTargets = new List<Transform>();
	[NonSerialized] private bool jumping, mapShown;
	[NonSerialized] private float jumpEndTime = -100, zoomStartSize, zoomStartTime;
	[NonSerialized] private int indexFrame = -1;
	private const float jumpTime = 2.5f, recentJumpTime = 5;

	public virtual void Awake()
	{
		// A new galaxy scene starts with no place and no index.
		current = this;
		madeFirstJump = false;
		updateWaypoints = false;
		areaIndex = null;
		currentSystem = null;
		currentLocationNameplate = null;
		areaFaction = Faction.None;
		origin = Vector3.zero;
	}

	public virtual bool IsJumping()
	{
		return jumping;
	}

	/// <summary>
	/// True while jumping and for five seconds after arriving.
	/// </summary>
	public virtual bool WasRecentlyJumping()
	{
		return jumping || Time.time < jumpEndTime + recentJumpTime;
	}

	public virtual Transform JumpTarget()
	{
		return jumpTarget ? jumpTarget : null;
	}

	public virtual void SetJumpTarget(Transform target)
	{
		jumpTarget = target;
		Zigfrak.Throw(ZigEvent.SetJumpTarget, target ? target.gameObject : null, null);
	}

	/// <summary>
	/// The place of that name in the loaded galaxy, or null. A miss rebuilds the index once a frame,
	/// so places loaded since are found.
	/// </summary>
	public virtual Transform LookupJumpTarget(string handinWaypointName)
	{
		if (string.IsNullOrEmpty(handinWaypointName))
			return null;
		Transform t;
		if (areaIndex != null && areaIndex.TryGetValue(handinWaypointName, out t) && t)
			return t;
		if (indexFrame == Time.frameCount && areaIndex != null)
			return null;
		BuildIndex();
		return areaIndex.TryGetValue(handinWaypointName, out t) ? t : null;
	}

	private void BuildIndex()
	{
		indexFrame = Time.frameCount;
		areaIndex = new Dictionary<string, Transform>();
		foreach (Nameplate plate in FindObjectsOfType(typeof(Nameplate)))
			if (!areaIndex.ContainsKey(plate.name))
				areaIndex[plate.name] = plate.transform;
	}

	/// <summary>
	/// Whether the running scenario forbids jumping to that place (it names the places it permits);
	/// the player is told why.
	/// </summary>
	public static bool BlockedByScenario(string targetName)
	{
		Mission scenario = Mission.scenario;
		if (!scenario || scenario.permitJumpTargets == null || scenario.permitJumpTargets.Length == 0)
			return false;
		if (Array.IndexOf(scenario.permitJumpTargets, targetName) >= 0)
			return false;
		StatusConsole.Write("Jump failed: " + targetName + " is off limits during \"" + scenario.name + "\"");
		return true;
	}

	/// <summary>
	/// Jumps the player to the named place, loading its galaxy first when it is another (None: this
	/// one); ignored while a jump runs. The first jump of a galaxy scene (loading a pilot) arrives
	/// at once; later ones travel.
	/// </summary>
	public static void JumpToTarget(GalaxyName galaxyName, string targetName)
	{
		PositionManager pm = current;
		if (!pm || pm.jumping || BlockedByScenario(targetName))
			return;
		if (galaxyName != GalaxyName.None && galaxyName != Zigfrak.currentGalaxy)
		{
			pm.StartCoroutine(pm.ChangeGalaxy(galaxyName, targetName));
			return;
		}
		Transform target = pm.LookupJumpTarget(targetName);
		if (!target)
		{
			Debug.LogWarning("Jump target \"" + targetName + "\" not found in " + Zigfrak.currentGalaxy);
			return;
		}
		pm.StartJump(target);
	}

	private IEnumerator ChangeGalaxy(GalaxyName galaxyName, string targetName)
	{
		loadingMap = true;
		if (GalaxyLoader.galaxyInstance)
			Destroy(GalaxyLoader.galaxyInstance);
		areaIndex = null;
		Zigfrak.currentGalaxy = galaxyName;
		GhettoPrefs.SetInt("galaxy", (int)galaxyName);
		yield return StartCoroutine(GalaxyLoader.LoadGalaxy(galaxyName.ToString()));
		loadingMap = false;
		Zigfrak.Throw(ZigEvent.ChangedGalaxy, gameObject, null);
		JumpToTarget(galaxyName, targetName);
	}

	/// <summary>
	/// Leaves the current place (the spawned world is cleared on UsedJumpDrive), then arrives after
	/// the jump time, or at once on a galaxy scene's first jump.
	/// </summary>
	private void StartJump(Transform target)
	{
		showMap = false;
		if (!madeFirstJump)
		{
			Arrive(target);
			return;
		}
		jumping = true;
		if (lastTarget)
			Zigfrak.Throw(ZigEvent.ExitedArea, lastTarget.gameObject, null);
		if (currentSystem && SystemOf(target) != currentSystem)
			Zigfrak.Throw(ZigEvent.ExitedSystem, currentSystem.gameObject, null);
		Zigfrak.Throw(ZigEvent.UsedJumpDrive, Zigfrak.player ? Zigfrak.player.gameObject : null, target.gameObject);
		StartCoroutine(Travel(target));
	}

	private IEnumerator Travel(Transform target)
	{
		yield return new WaitForSeconds(jumpTime);
		if (target)
			Arrive(target);
		else
			jumping = false;
	}

	/// <summary>
	/// Makes target the current place: the player is put at origin, the area counts as visited,
	/// and EnteredSystem (for a new system) and EnteredArea are thrown with the system and place.
	/// </summary>
	private void Arrive(Transform target)
	{
		Transform system = SystemOf(target);
		bool newSystem = system != currentSystem;
		lastTarget = target;
		currentSystem = system;
		currentLocationNameplate = target.GetComponent<Nameplate>();
		galaxySector = system.position;
		Sector sector = system.GetComponent<Sector>();
		areaFaction = sector ? sector.faction : Faction.None;
		jumpTarget = null;
		UnmaskArea(target);
		KillCount kc = Zigfrak.playerKC;
		if (kc)
		{
			string key = Zigfrak.currentGalaxy + "/" + target.name;
			int visits;
			kc.discoveredAreas.TryGetValue(key, out visits);
			kc.discoveredAreas[key] = visits + 1;
		}
		if (Zigfrak.player)
		{
			Zigfrak.player.position = origin;
			Zigfrak.player.rotation = Quaternion.identity;
			Rigidbody body = Zigfrak.player.GetComponent<Rigidbody>();
			if (body)
				body.velocity = Vector3.zero;
		}
		madeFirstJump = true;
		jumping = false;
		jumpEndTime = Time.time;
		if (newSystem)
			Zigfrak.Throw(ZigEvent.EnteredSystem, system.gameObject, null);
		Zigfrak.Throw(ZigEvent.EnteredArea, target.gameObject, null);
		updateWaypoints = true;
		if (Zigfrak.game)
			new GameObject("Location Text").AddComponent<LocationText>().text = target.name;
	}

	/// <summary>
	/// The system a place lies in: its top ancestor that has a Nameplate.
	/// </summary>
	private static Transform SystemOf(Transform place)
	{
		Transform t = place;
		while (t.parent && t.parent.GetComponent<Nameplate>())
			t = t.parent;
		return t;
	}

	/// <summary>
	/// Galaxy map distance from the current system to the place's system.
	/// </summary>
	private float JumpDistance(Transform place)
	{
		return currentSystem ? Vector3.Distance(currentSystem.localPosition, SystemOf(place).localPosition) : 0;
	}

	/// <summary>
	/// Marks the area's system discovered, so its Sector shows its owner's marker.
	/// </summary>
	public virtual void UnmaskArea(Transform area)
	{
		if (!area)
			return;
		Sector sector = SystemOf(area).GetComponent<Sector>();
		if (!sector || sector.discovered)
			return;
		sector.discovered = true;
		sector.SetFaction(sector.faction);
	}

	/// <summary>
	/// Every other place, nearest first, for the star map.
	/// </summary>
	public virtual void UpdateJumpTargets()
	{
		if (areaIndex == null)
			BuildIndex();
		jumpTargets.Clear();
		foreach (Transform t in areaIndex.Values)
			if (t && t != lastTarget)
				jumpTargets.Add(t);
		jumpTargets.Sort((a, b) => JumpDistance(a).CompareTo(JumpDistance(b)));
	}

	/// <summary>
	/// Centres the star map on the jump target, else the current place, and starts the zoom from
	/// where the map camera is.
	/// </summary>
	public virtual void SetMapPosition()
	{
		Transform focus = JumpTarget() ? JumpTarget() : lastTarget;
		if (focus && galaxyMapCamera && galaxyMapCamera.parent)
		{
			Vector3 p = galaxyMapCamera.parent.position;
			p.x = focus.position.x;
			p.z = focus.position.z;
			galaxyMapCamera.parent.position = p;
		}
		if (focus && systemMapCamera)
		{
			Vector3 p = systemMapCamera.position;
			p.x = focus.localPosition.x * 1000;
			p.z = focus.localPosition.z * 1000;
			systemMapCamera.position = p;
		}
		SaveStartVars();
	}

	/// <summary>
	/// Takes the map camera's size now as the start of the half-second zoom to zoomLevel.
	/// </summary>
	public virtual void SaveStartVars()
	{
		Camera cam = galaxyMapCamera ? galaxyMapCamera.GetComponent<Camera>() : null;
		zoomStartSize = cam ? cam.orthographicSize : orthoSizes[0];
		zoomStartTime = Time.time;
	}

	/// <summary>
	/// Places the background cameras again once the frame is drawn, for the environment they show.
	/// </summary>
	public virtual IEnumerator UpdateCubemap()
	{
		yield return new WaitForEndOfFrame();
		FollowPlayer();
	}

	public virtual void Update()
	{
		if (showMap != mapShown)
		{
			mapShown = showMap;
			if (galaxyMapCamera) galaxyMapCamera.gameObject.SetActive(showMap);
			if (systemMapCamera) systemMapCamera.gameObject.SetActive(showMap);
			if (showMap)
			{
				UpdateJumpTargets();
				SaveStartVars();
			}
		}
		if (showMap && galaxyMapCamera && galaxyMapCamera.GetComponent<Camera>())
			galaxyMapCamera.GetComponent<Camera>().orthographicSize = Mathf.Lerp(zoomStartSize, orthoSizes[Mathf.Clamp(zoomLevel, 0, orthoSizes.Length - 1)], (Time.time - zoomStartTime) * 2);
		if (doRefreshTargets)
		{
			doRefreshTargets = false;
			UpdateJumpTargets();
		}
		if (updateWaypoints)
		{
			updateWaypoints = false;
			Zigfrak.Throw(ZigEvent.ShouldUpdateWaypoints, null, null);
		}
		if (doJump)
		{
			doJump = false;
			Transform target = JumpTarget();
			if (!target || jumping || !madeFirstJump)
				return;
			if (JumpDistance(target) > jumpRange)
			{
				StatusConsole.Write("Jump failed: " + target.name + " is out of range (" + Mathf.RoundToInt(JumpDistance(target)) + " > " + jumpRange + ")");
				return;
			}
			JumpDrivePort port = Zigfrak.player ? Zigfrak.player.GetComponent<JumpDrivePort>() : null;
			if (port && port.item)
				port.item.SetLastUsedTime();
			StartJump(target);
		}
	}

	public virtual void LateUpdate()
	{
		FollowPlayer();
	}

	/// <summary>
	/// The system camera sits at the place in system units plus the player's offset; the galaxy
	/// camera at the place on the galaxy map. Both look the way the main camera does.
	/// </summary>
	private void FollowPlayer()
	{
		if (!lastTarget || !Zigfrak.player)
			return;
		actualSystemPos = Zigfrak.player.position - origin;
		Quaternion look = Zigfrak.game && Zigfrak.game.mainCamera ? Zigfrak.game.mainCamera.transform.rotation : Quaternion.identity;
		if (systemCamera)
		{
			systemCamera.position = lastTarget.localPosition * 1000 + actualSystemPos / galaxyScale;
			systemCamera.rotation = look;
		}
		if (galaxyCamera)
		{
			galaxyCamera.position = lastTarget.position;
			galaxyCamera.rotation = look;
		}
	}

	/// <summary>
	/// The star map: the current place and its sector's owner, then a button for each place in view
	/// at this zoom level (a nameplate shows from its zoomLevel on, within the level's orthoSize),
	/// with its distance, whether it is out of range, and for a system its owner once discovered; a
	/// click makes it the jump target.
	/// </summary>
	public virtual void OnGUI()
	{
		if (!showMap || Zigfrak.hideGUI)
			return;
		Zigfrak.UpdateGUIMatrix();
		GUILayout.BeginArea(new Rect(20, 20, 400, Zigfrak.guiHeight - 40));
		GUILayout.Label("Star Map: " + (lastTarget ? lastTarget.name : "?") + (currentSystem ? " in " + currentSystem.name + " (" + areaFaction + ")" : string.Empty) + ", zoom " + zoomLevel + ", jump range " + jumpRange);
		foreach (Transform t in jumpTargets)
		{
			if (!t)
				continue;
			Nameplate plate = t.GetComponent<Nameplate>();
			float distance = JumpDistance(t);
			if (t != jumpTarget && ((plate && plate.zoomLevel > zoomLevel) || distance > orthoSizes[Mathf.Clamp(zoomLevel, 0, orthoSizes.Length - 1)]))
				continue;
			Sector sector = t.GetComponent<Sector>();
			if (GUILayout.Button((t == jumpTarget ? "> " : string.Empty) + t.name + " (" + Mathf.RoundToInt(distance) + (distance > jumpRange ? ", out of range)" : ")") + (sector ? " " + (sector.discovered ? sector.faction.ToString() : "unexplored") : string.Empty)))
			{
				SetJumpTarget(t);
				SetMapPosition();
			}
		}
		GUILayout.EndArea();
	}
}
