/*
 * Tracks which faction controls a sector object, shows a map marker for it, and stores the owner
 * in GhettoPrefs under a key made from the current galaxy and the object's name. Start loads any
 * saved faction and passes it to SetFaction, which replaces the marker. The static flip methods
 * find a sector, report the outcome in the subtitle console and a new LocationText, and save and
 * refresh fleets only when the owner actually changes. Save relies on Start having built the key.
 */
using UnityEngine;
using System;

[Serializable]
public class Sector : MonoBehaviour
{
    public Faction faction;
    public Transform markerPrefab;
    public int scale;
    public Transform cameraPrefab;

    public bool discovered = false;
    public bool homeFactionOnly;

    private Transform marker;
    private string key;

    public void Start()
    {
        // Without a PositionManager the key stays unset and no marker is built, since SetFaction
        // reads its marker lists.
        if (!PositionManager.current)
            return;

        key = Zigfrak.currentGalaxy + "." + name;

        if (GhettoPrefs.HasKey(key))
            faction = (Faction)GhettoPrefs.GetInt(key);
        SetFaction(faction);
    }

    public void SetFaction(Faction newFaction)
    {
        faction = newFaction;

        if (marker)
            Destroy(marker.gameObject);

        Transform target = null;

        if (discovered == false)
        {
            target = PositionManager.current.undiscoveredMarker;
        }
        else
        {
            // A faction value past the end of sectorMarkers falls back to markerPrefab; with three
            // markers, faction value 3 uses markerPrefab.
            if ((int)faction < PositionManager.current.sectorMarkers.Length)
                target = PositionManager.current.sectorMarkers[(int)faction];
            else
                target = markerPrefab;
        }

        marker = Instantiate(target);
        marker.parent = transform;
        marker.localPosition = Vector3.zero;

        // Scale it to be big enough to see
        marker.localScale = Vector3.one * scale * 0.1f;
        // Depth ends up 4/3 of the uniform size: a scale of 30 gives 3 on x and y and about 4 on
        // z.
        float lerpedY = marker.localScale.z * 1.3333334f;
        Vector3 temp = marker.localScale;
        temp.z = lerpedY;
        marker.localScale = temp;
    }

    public void Save()
    {
        GhettoPrefs.SetInt(key, (int)faction);
    }

    public static void FlipNamedSector(string sectorName, Faction f)
    {
        foreach (Sector sector in FindObjectsOfType(typeof(Sector)))
        {
            // Not our guy!
            if (sector.name != sectorName)
                continue;

            // Found it! Flip it!
            FlipSector(sector, f);
            // Only the first sector with a matching name is flipped.
            break;
        }
    }

    public static void FlipCurrentSector(Faction f)
    {
        Sector sector = PositionManager.currentSystem.GetComponent<Sector>();
        FlipSector(sector, f);
    }

    public static void FlipSector(Sector sector, Faction f)
    {
        // A LocationText object is created on every call, even when the faction does not change.
        GameObject go = new GameObject();
        LocationText lt = null;
        lt = go.AddComponent<LocationText>();

        if (f == Faction.Freerunner)
        {
            if (f == sector.faction)
            {
                SubtitleConsole.Write("You have successfully defended " + sector.name + ".", Zigfrak.game.green);
                lt.text = "Sector Defended!";
            }
            else
            {
                SubtitleConsole.Write("You have gained control of " + sector.name + ".", Zigfrak.game.green);
                lt.text = "Sector Control Gained!";
            }
        }
        else
        {
            if (f == sector.faction)
            {
                SubtitleConsole.Write("The " + f + " fleet retains control of " + sector.name + ".");
                lt.text = "Sector Takeover Failed!";
            }
            else
            {
                SubtitleConsole.Write("The " + f + " fleet now controls " + sector.name + ".");
                lt.text = "Sector Lost!";
            }
        }

        // When the faction is unchanged, only the messages appear; nothing is saved and fleets are
        // not refreshed.
        if (sector.faction != f)
        {
            // Make the flip permanent
            sector.SetFaction(f);
            sector.Save();

            // Refresh fleets
            SkirmishSpawner.current.StartCoroutine(SkirmishSpawner.current.Refresh());
        }
    }
}
