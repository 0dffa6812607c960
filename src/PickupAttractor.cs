/*
 * Pulls nearby loose pickups toward this object on each physics step by applying a negative
 * explosion force. Every 1.25 seconds it rescans a sphere and keeps only colliders that match
 * `pickupName` (if set), have a non-kinematic rigidbody and carry a tractorable `Pickup`. Mission
 * loot is kept only when this object is the player and the player is on that mission. Between
 * rescans it reuses the cached array.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class PickupAttractor : MonoBehaviour
{
	public float gravity = 5000F;
	public float radius = 5000F;
	private Collider[] colliders;
	private float rescanTime;
	public string pickupName = String.Empty;

	public virtual void FixedUpdate()
	{
		// When this transform is the player delegate and its stealth is engaged, nothing is
		// scanned or pulled.
		if ((Zigfrak.IsPlayerDelegate(transform) && Zigfrak.playerDelegate.thrust.stealth != null && Zigfrak.playerDelegate.thrust.stealth.engaged) == true)			return;

		if (Time.time > rescanTime && Zigfrak.game)
		{
			var list = new List<Collider>(Physics.OverlapSphere(transform.position, radius, Zigfrak.game.mainCamera.cullingMask));

			// Loops over a copy from `GetRange` because rejected colliders are removed from `list`
			// inside the loop.
			foreach (Collider collider in list.GetRange(0, list.Count))
			{
				if (pickupName     != String.Empty &&
					collider.name  != pickupName)					{ list.Remove(collider); continue; }

				if (!collider.GetComponent<Rigidbody>() ||
					 collider.GetComponent<Rigidbody>().isKinematic) 	{ list.Remove(collider); continue; }

				var pickup = collider.GetComponent<Pickup>();

				if (!pickup || !pickup.tractorable) 			{ list.Remove(collider); continue; }

				var mission = pickup.isLootForMission;

				if (mission != null && (transform != Zigfrak.player || !Inventory.IsPlayerOnMission(mission)))
				{						list.Remove(collider); continue; }
			}

			colliders = list.ToArray();

			rescanTime = Time.time + 1.5F - 0.25F;

		}

		if (colliders == null || colliders.Length == 0) { return; }

		foreach (Collider collider in colliders)
		{
			if (!collider || !collider.gameObject.activeInHierarchy) continue;

			if (!collider.GetComponent<Rigidbody>())				 continue;

			// The negated force pulls toward this position instead of pushing away, weakening
			// toward `radius`.
			collider.GetComponent<Rigidbody>().AddExplosionForce(gravity * -1, transform.position, radius);
		}

	}
}
