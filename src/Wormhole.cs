using System;
using UnityEngine;

/// <summary>
/// A wormhole: the player flying into it (its trigger collider) jumps to one of its destinations
/// in galaxyName (None: this galaxy).
/// </summary>
[Serializable]
public class Wormhole : MonoBehaviour
{
	public GalaxyName galaxyName;
	public string[] destinationNames = new string[0];

	public virtual void OnTriggerEnter(Collider other)
	{
		if (destinationNames == null || destinationNames.Length == 0)
			return;
		if (!Zigfrak.player || other.transform != Zigfrak.player)
			return;
		PositionManager pm = PositionManager.current;
		if (!pm || pm.IsJumping() || PositionManager.loadingMap)
			return;
		PositionManager.JumpToTarget(galaxyName, destinationNames[UnityEngine.Random.Range(0, destinationNames.Length)]);
	}
}
