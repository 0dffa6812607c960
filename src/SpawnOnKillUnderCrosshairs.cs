/*
 * Spawns a prefab at the position of the event's object when a subscribed event, by default a
 * destroyed target, names the current combat target of the unit given to ApplyToUnit, limited by a
 * chance roll and a cooldown.
 */
using UnityEngine;

[System.Serializable]
public class SpawnOnKillUnderCrosshairs : MonoBehaviour
{
	public Transform spawnPrefab;
	public float chance = 1f;
	public float time = 20f;
	public ZigEvent subscribeToEvent = ZigEvent.DestroyedTarget;
	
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
			if (_event.eventName == subscribeToEvent)
			{
				if (Random.value <= chance)
				{
					if (_event.obj1 != null && unit != null && unit.ta.combatTarget != null)
					{
						if (_event.obj1 == unit.ta.combatTarget.gameObject)
						{
							Transform spawn = Recycler.Activate(spawnPrefab, _event.obj1.transform.position, Quaternion.identity);
							// The cooldown starts only after a spawn, e.g. time 20 blocks further
							// spawns for 20 seconds.
							nextEvent = Time.time + time;
						}
					}
				}
			}
		}
	}
}
