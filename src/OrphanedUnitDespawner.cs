using System;
using UnityEngine;

/// <summary>
/// Marks a spawner's child container with the spawner's mission settings.
/// </summary>
[Serializable]
public class OrphanedUnitDespawner : MonoBehaviour
{
	public bool persistAcrossMissions;
	public Mission despawnAfterMission;
}
