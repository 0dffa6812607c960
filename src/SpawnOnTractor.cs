/*
 * Spawns a prefab at a pickup when the subscribed event, by default engaging a tractor, comes from
 * an item owned by the unit given to ApplyToUnit and names that pickup, limited by a chance roll
 * and a cooldown.
 */
using UnityEngine;

[System.Serializable]
public class SpawnOnTractor : MonoBehaviour
{
	public Transform spawnPrefab;
	public float chance = 1f;
	public float time = 20f;
	public ZigEvent subscribeToEvent = ZigEvent.EngagedTractor;
	
	private Item item;
	private CombatUnit unit;
	
	private float nextEvent;
	
	public virtual void Awake ()
	{
		item = GetComponent<Item>();
		Zigfrak.Sub(subscribeToEvent, gameObject);
	}
	
	public virtual void ApplyToUnit(CombatUnit _unit)
	{
		unit = _unit;
	}
	
	public virtual void OnEvent(RegistrarEvent _event)
	{
		if (Time.time >= nextEvent)
		{
			if (_event.obj1 == null || _event.obj2 == null) return;
			
			if (_event.eventName == subscribeToEvent)
			{
				if (Random.value <= chance)
				{
					Item fromItem = _event.obj1.GetComponent<Item>();
					// Any failed check returns before nextEvent is set, so the cooldown is not
					// spent.
					if (fromItem == null) return;
					if (unit == null) return;
					if (fromItem.owner != unit.transform) return;
					
					Pickup pickup = _event.obj2.GetComponent<Pickup>();
					if (pickup == null) return;
					
					Transform spawn = Recycler.Activate(spawnPrefab, pickup.transform.position, Quaternion.identity);
					nextEvent = Time.time + time;
				}
			}
		}
	}
}
