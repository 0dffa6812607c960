/*
 * Subscribes on Start to mission-objective completion; when a scenario mission finishes, unequips
 * this weapon if a port holds it, restores that port's previous item, and destroys the object.
 */
using UnityEngine;
using System;

[System.Serializable]
public class TemporaryMissionWeapon : MonoBehaviour
{
	private Item item;

	public virtual void Start ()
	{
		item = GetComponent<Item>();
		Zigfrak.Sub(ZigEvent.CompletedMissionObjectives, gameObject);
	}
	
	public virtual void OnEvent(RegistrarEvent @event)
	{
		if (@event.eventName != ZigEvent.CompletedMissionObjectives)
			return;
		
		Mission mission = @event.obj1.GetComponent<Mission>();
		// Non-scenario missions leave the weapon in place.
		if (!mission || !mission.isScenario)
			return;
		
		if (item.inUseByPort)
		{
			WeaponPort port = item.inUseByPort.GetComponent<WeaponPort>();
			Zigfrak.playerInventory.Unequip(item);
			port.RevertToPreviousItem();
		}
		Destroy(gameObject);
	}
}
