using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SiegeSpawner : MonoBehaviour
{
    public Mission enforcerScenario;
    public Mission xenoidScenario;

    /// <summary>
    /// Times are in seconds. At the default, the first offer is due after 1800 s and checks run
    /// every 300 s.
    /// </summary>
    public float interval = 2400.0f;

    public float nextOffering = 0.0f;

    [NonSerialized]
    public static Mission currentOffering;

    // The player must complete this mission before they are assaulted by either Enforcer or Xenoids.
    public Mission requireMissionInHistory;

    public void OnEnable()
    {
        StartCoroutine(SlowUpdate());

        // Every OnEnable resets the timer, so re-enabling postpones the next offer.
        nextOffering = Time.time + (interval * 0.75f);
    }

    private IEnumerator SlowUpdate()
    {
        while (true)
        {
            yield return new WaitForSeconds(interval * 0.125f); // We don't need to check every frame
            _SlowUpdate();
        }
    }

    private void _SlowUpdate()
    {
        // Not in Nautilus!
        if (Zigfrak.currentGalaxy != GalaxyName.Nautilus)
            return;

        // Timer
        if (!(Time.time >= nextOffering))
            return;

        // Not seeded yet
        if (!Zigfrak.playerKC || currentOffering != null || PositionManager.currentSystem == null)
            return;

        // Player is set to receive assaults, but hasn't done the minimum mission requirements.
        if (requireMissionInHistory)
        {
            if (!Zigfrak.playerKC.missionHistory.ContainsKey(requireMissionInHistory.name))
                return;
        }

        // Skip while jumping, or while a mission is pending or a scenario is running.
        if (Zigfrak.game.positionManager.IsJumping() ||
                InventoryUI.GetPendingMission() != null ||
                Mission.scenario != null)
            return;

        // A coin flip picks defend or liberate. If no sector fits, nothing is offered and
        // nextOffering stays due, so the next check flips again.
        bool toSiege = UnityEngine.Random.value < 0.5f;

        // Pick a Freerunner
        Sector s = null;
        List<Sector> candidates = new List<Sector>();
        foreach (Sector sector in FindObjectsOfType(typeof(Sector)))
        {
            s = sector;

            // Don't attack the sector we are in!
            if (s.name == PositionManager.currentSystem.name)
                continue;

            if (toSiege)
            {
                // We are attacking someone, so only a Freerunner sector will do
                if (s.faction != Faction.Freerunner)
                    continue;
            }
            else
            {
                // We'll settle for Enforcer or Xenoid
                if (s.faction != Faction.Enforcer && s.faction != Faction.Xenoid)
                    continue;
            }

            candidates.Add(s);
        }
        if (candidates.Count == 0)
            return;
        s = candidates[UnityEngine.Random.Range(0, candidates.Count)];

        candidates.Clear();
        candidates = null;

        Faction faction;
        Mission orig;
        string text = null;
        string description = null;

        if (toSiege)
        {
            // Enforcer or Xenoid
            faction = (UnityEngine.Random.value >= 0.333f ? Faction.Enforcer : Faction.Xenoid);
            text = "The " + faction + " fleet is attempting to gain control of " + s.name +
                ". Defeat their forces before the sector is lost!";
            description = "Priority message from Freerunner Command:\n\n\"" + s.name + " is under heavy assault by " + faction +
                " forces.\"\n\n\"All available pilots are ordered to join the defense fleet immediately.\"\n\n" +
                "\"Failure to drive the enemy back will result in loss of the sector!\"";

            // Flash
            StatusConsole.Write(s.name + " is under heavy " + faction + " attack!", Zigfrak.game.red);
        }
        else
        {
            // Freerunner
            faction = s.faction;
            text = "Assist the Freerunner fleet in liberating " + s.name + " from " + faction + " control.";

            description = "Priority message from Freerunner Command:\n\n\"We're taking the fight to the " + faction +
                "s at " + s.name + ".\"\n\n" + "\"All able pilots are ordered to join up with our attack fleet.\"\n\n" +
                "\"If successful, we will gain control of the sector and deal a crushing blow to the enemy!\"";

            // Flash
            StatusConsole.Write("The Freerunner fleet is attempting to liberate " + s.name + ".", Zigfrak.game.green);
        }

        // Depending on Faction, pick a Mission to offer
        if (faction == Faction.Enforcer)
            orig = enforcerScenario;
        else
            orig = xenoidScenario;

        // Get a Mission we can use
        Mission mission = Instantiate(orig);
        mission.name = orig.name;
        mission.flavorText = description;

        // Hijack the Mission to a Siege assignment
        Item mi = mission.ItemReference();
        mi.description = text;

        // The waypoint and every spawner are pinned to the target sector by name.
        mission.waypointNames = new string[] { s.name };

        // Set the mission specifics
        foreach (UnitSpawner us in mission.GetComponents<UnitSpawner>())
            us.requireAreas = new string[] { s.name };
        foreach (AreaPrefabSpawner sa in mission.GetComponents<AreaPrefabSpawner>())
            sa.requireAreas = new string[] { s.name };
        foreach (AreaPickupSpawner pi in mission.GetComponents<AreaPickupSpawner>())
            pi.requireAreas = new string[] { s.name };

        // Tell PositionManager to add the waypoint to this one, so it can be added/removed upon instantiation
        PositionManager.updateWaypoints = true;
        // Success gives the sector to Freerunner. Failure gives it to faction: the attacker in a
        // siege, the current owner in a liberation. A same-owner flip only shows messages and
        // saves nothing.
        mission.flipSectorName = s.name;
        mission.flipSectorToFaction = Faction.Freerunner;
        mission.flipSectorToFactionOnFail = faction; // Flip it back

        // On failure, currentOffering and nextOffering are left untouched, so the next check tries
        // again.
        if (!Zigfrak.playerInventory.AddItem(mi))
        {
            Debug.LogWarning("Unable to add " + mi.name + " to player inventory.");

            // Remove it from the scene
            Destroy(mi.gameObject);
        }
        else
        {
            // Make sure we don't try to spawn it again soon
            currentOffering = mission;
            // This triggers a save, too
            InventoryUI.SetInspectMission(mission);

            nextOffering = Time.time + interval;
        }
    }
}
