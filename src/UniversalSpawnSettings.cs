using UnityEngine;
using Vectrosity;

[System.Serializable]
public class UniversalSpawnSettings : MonoBehaviour
{

    /// <summary>
    /// Shared spawn radii in world units; Range falls back to maxDistance when no mission scenario
    /// is active.
    /// </summary>
    [System.NonSerialized] public static float minDistance = 25000.0f;
    [System.NonSerialized] public static float maxDistance = 100000.0f;

    // check if we are in the right area for things to be spawned
    public static bool InRequiredArea(string[] requireAreas)
    {
        // An empty or null area list means no restriction, so everything counts as in the required
        // area.
        bool inRequiredArea = true;
        if (requireAreas != null && requireAreas.Length > 0)
        {
            inRequiredArea = false;
            string loc = null;
            // While jumping the player is in no area. The last positioned target wins over the saved
            // "location" preference; if neither exists loc stays null and no area matches.
            if (PositionManager.current.IsJumping()) return false;
            if (PositionManager.current.lastTarget) loc = PositionManager.current.lastTarget.name;
            else if (GhettoPrefs.HasKey("location")) loc = GhettoPrefs.GetString("location");
            foreach (string requireArea in requireAreas)
            {
                if (requireArea == loc)
                {
                    inRequiredArea = true;
                    break;
                }
            }
        }
        return inRequiredArea;
    }

    /// <summary>
    /// Reuses an existing container of that name before creating one, so repeated calls never
    /// duplicate it; returns null outside the game, outside the required area, or when no "System"
    /// object exists.
    /// </summary>
    public static GameObject MakeChildContainer(string containerName, string[] requireAreas, bool addDespawner)
    {
        if (!Zigfrak.game || !PositionManager.currentSystem) return null;

        if (InRequiredArea(requireAreas))
        {
            GameObject container = GameObject.Find(containerName);
            if (container) return container;

            GameObject systemObj = GameObject.Find("System");
            if (systemObj == null) return null;

            container = new GameObject();
            container.name = containerName;
            container.transform.parent = systemObj.transform;
            if (addDespawner) container.AddComponent<OrphanedUnitDespawner>();

            return container;
        }
        return null;
    }

    // use this if we ever try to use a position again!
    public static Vector3 QuantizePosition(Vector3 position, float radius)
    {
        // Float % keeps the sign of x, so negative coordinates snap toward zero, not downward:
        // with radius 10, 23 becomes 20 and -23 becomes -20.
        return new Vector3(position.x - (position.x % radius), position.y - (position.y % radius), position.z - (position.z % radius));
    }

    /// <summary>
    /// Assumes pm.lastTarget is set and carries a Nameplate; otherwise this throws.
    /// </summary>
    public static Quaternion OrbitalRotation(Vector3 position)
    {
        PositionManager pm = Zigfrak.game.positionManager;
        Nameplate lnp = pm.lastTarget.GetComponent<Nameplate>();
        Vector3 lookRotation;
        Quaternion rotation;
        if (lnp.type == NameplateType.Station)
        {
            GameObject tStation = GameObject.Find(pm.lastTarget.name);
            if (tStation) rotation = tStation.transform.rotation;
            else rotation = Quaternion.identity;
        }
        else
        {
            lookRotation = pm.galaxyCamera.position - pm.lastTarget.position;
            rotation = Quaternion.LookRotation(lookRotation);
            Vector3 euler = rotation.eulerAngles;
            // Tilts the look rotation by 90 degrees about x so the object's up axis, not its
            // forward axis, points at the camera.
            euler.x = euler.x - 90;
            rotation.eulerAngles = euler;
        }
        return rotation;
    }

    public static Vector3 RandomPosition()
    {
        Transform center = GetCenter();
        Vector3 pos = Vector3.zero;
        if (center) pos = GetCenterPosition(center);
        // Radius runs from minDistance to 87.5% of Range; with no scenario that is 25000 to 87500.
        // If Range*0.875 falls below minDistance, Random.Range returns values between the two
        // bounds anyway.
        Vector3 randomPosition = Random.insideUnitSphere*(Random.Range(minDistance, Range() * 0.875f));
        return randomPosition + pos;
    }
	
	public static Vector3 RandomPlanarPosition()
    {
        Vector3 orig = Origin();
        // Same radius rule as RandomPosition, but the circle's y is mapped onto world z so the
        // point stays in the origin's plane.
        Vector3 random2dPosition = Random.insideUnitCircle*(Random.Range(minDistance, Range() * 0.875f));
        orig.x = orig.x + random2dPosition.x;
        orig.z = orig.z + random2dPosition.y;
        return orig;
    }

    public static bool CanSpawnHere(Vector3 position, float radius)
    {
        Transform center = GetCenter();
        return (center) ? CanSpawnHere(position, radius, center) : false;
    }

    // used to make sure we dont waste performance trying to spawn objects on top of each other
    public static bool CanSpawnHere(Vector3 position, float radius, Transform center)
    {

        // early quit while jumping
        if (Zigfrak.game != null && Zigfrak.game.positionManager != null && Zigfrak.game.positionManager.IsJumping()) return false;

        // make sure we don't spawn when not in starmap view
        if (CameraController.DeckGradientForPosition(position) < 0.45f) return false;

        // early quit if beyond the spawn range
        Vector3 c = (center != null) ? GetCenterPosition(center) : Origin();
        // Allowing radius beyond Range lets an object whose edge overlaps the range boundary still
        // spawn.
        if (Vector3.Distance(c, position) > Range() + radius) return false;

        // Only colliders on layers the main camera renders block a spawn; the center transform
        // itself is ignored, and any other hit rejects the spot.
        Collider[] hitColliders = Physics.OverlapSphere(position, radius, Zigfrak.game.mainCamera.cullingMask);
        foreach (Collider collider in hitColliders)
        {
            if (center != null && collider.transform == center) {
                continue;
            }
            return false;
        }
        return true;
    }

    public static bool ShouldDespawn(Vector3 position)
    {
        // Nothing despawns during a cut scene, even while jumping.
        if (CutScene.current != null) return false;
        // if the positionManager is jumping, despawn it
        if (Zigfrak.game != null && Zigfrak.game.positionManager.IsJumping()) return true;
        Transform center = GetCenter();
        if (!center) return true;
        // Anything with positive view-space z is in front of the camera and kept regardless of
        // distance.
        if (Zigfrak.game.mainCamera.WorldToScreenPoint(position).z > 0) return false;
        // Beyond 125% of Range from the center it despawns; the margin over the spawn range stops
        // objects spawned near the edge from vanishing at once.
        return (Vector3.Distance(GetCenterPosition(center), position) <= Range()*1.25f) ? false : true;
    }

    public static bool ExcludeDueToMission(Mission mission)
    {
        // Excluded when a non-repeatable mission is already in history, or when an item named
        // after the mission is held, whether or not it is repeatable.
        return (mission != null && ((!mission.isRepeatable && Zigfrak.playerKC.missionHistory.ContainsKey(mission.name)) || Zigfrak.playerInventory.GetItem(mission.name) != null)) ? true : false;
    }

    // get the position of whatever we want to center things on
    public static Transform GetCenter()
    {
        Transform center = Zigfrak.player;
        if (center == null)
        {
            if (!Zigfrak.game) return null;
            center = Zigfrak.game.mainCamera.transform;
        }
        return (center) ? center : null;
    }

    // check if we're still in range of the target
    public static bool InRange()
    {
        return (Vector3.Distance(Zigfrak.player.position, Origin()) <= Range()) ? true : false;
    }

    // get the range of the target we're spawning around
    public static float Range()
    {
        return (Mission.scenario != null) ? Mission.scenario.range : maxDistance;
    }

    // get the origin of the target we're spawning around
    public static Vector3 Origin()
    {
        return (Mission.scenario != null) ? PositionManager.origin + Mission.scenario.origin : PositionManager.origin;
    }

    public static Vector3 GetCenterPosition(Transform t)
    {
        // Without a scenario the center is half the transform's position, pulling it toward the
        // world origin: a player at (1000,0,0) centers spawns at (500,0,0).
        return (Mission.scenario != null) ? Origin() : t.position*0.5f;
    }
}
