/*
 * Places one stationary unit. With a profile it spawns as soon as the object wakes; without one it
 * spawns on each EnteredArea event, using the station that the event's Nameplate names. Each spawn
 * destroys the previous unit and skips stations excluded by the player's mission history. The
 * faction comes from the profile override or the current sector, and the unit is registered as a
 * target and destroyed on the next jump.
 */
using UnityEngine;
using Boo.Lang.Runtime;

[System.Serializable]
public class StationaryUnitSpawner : MonoBehaviour {
	CombatUnit unit;
	
	public UnitProfile profile;
	public Vector3 position = new Vector3(0, 0, 25000);
	public bool isSpawnpoint;
	/// <summary>
	/// Parallel arrays: the station at index i is skipped once the mission at the same index is in
	/// the player's history.
	/// </summary>
	public string[] excludeStationNames;
	public Mission[] excludeAfterMissions;
	public virtual void Awake ()
	{
		if (profile) Spawn((Nameplate)null);
		else Zigfrak.Sub(ZigEvent.EnteredArea, gameObject);
	}

	public virtual void OnEvent (RegistrarEvent e)
	{
		if (!profile && e.eventName == ZigEvent.EnteredArea) {
			Spawn(e);
		}
	}

	public virtual void Spawn (RegistrarEvent e)
	{
		Nameplate plate = null;
		if (!profile) {
			if (!e.obj1) return;
			GameObject go = e.obj1;
			plate = go.GetComponent<Nameplate>() as Nameplate;
		}
		
		Spawn(plate);
	}
	
	void Spawn (Nameplate plate)
	{
		// A nameplate is used only when it marks a station.
		if (profile || plate && plate.type == NameplateType.Station) {
			if (unit) Object.Destroy(unit.gameObject);
		
			string prefabName = null;
			string debugName = null;
			if (profile) {
				prefabName = profile.name;
				debugName = prefabName;
			} else if (plate) {
				if (plate.notAfterMission && Zigfrak.playerKC && Zigfrak.playerKC.missionHistory.ContainsKey(plate.notAfterMission.name))
					return;
				
				int found = System.Array.IndexOf(excludeStationNames, plate.name);
				if (Zigfrak.playerKC && found != -1 && Zigfrak.playerKC.missionHistory.ContainsKey(excludeAfterMissions[found].name))
					return;
					
				prefabName = plate.spawnStation.name;
				debugName = plate.name;
			}
		
			unit = CombatUnit.Spawn(prefabName, false, 25, true);
			if (!unit) return;
		
			if (unit.profile.overrideFaction != Faction.None) unit.SetFaction((int)unit.profile.overrideFaction);
			else {
				// Without an override, the faction comes from the Sector on the current system.
				Sector sector = PositionManager.currentSystem.GetComponent<Sector>();
				unit.SetFaction((int)sector.faction);
			}
		
			unit.name = debugName;
			if (isSpawnpoint) {
				unit.transform.parent = transform;
				unit.transform.localPosition = Vector3.zero;
				unit.transform.localRotation = Quaternion.identity;
			} else unit.transform.position = position;

			TargetAcquire.AddTarget(unit.ta);
			// Only event-driven spawns make the player target the new station and turn the view to
			// it.
			if (!profile && Zigfrak.playerTA) {
				Zigfrak.playerTA.SetTarget(unit.transform);
				LookAtTarget.Look();
			}
			DestroyOnEvent.Register(unit.gameObject, ZigEvent.UsedJumpDrive, DestroyMethod.Destroy);
		}
	}
}
