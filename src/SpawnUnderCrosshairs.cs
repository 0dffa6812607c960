/*
 * Spawns a prefab once at the crosshair position on the next Update, optionally recycling it after
 * recycleTime seconds.
 */
using UnityEngine;

[System.Serializable]
public class SpawnUnderCrosshairs : MonoBehaviour
{
	public Transform spawnPrefab;
	public float recycleTime;
	
	private bool didSpawn;
	private Item item;
	private CombatUnit unit;
	
	public virtual void Awake ()
	{
		item = GetComponent<Item>();
	}
	
	public virtual void ApplyToUnit(CombatUnit _unit)
	{
		// Re-arms the one-shot spawn for each unit applied.
		didSpawn = false;
		unit = _unit;
	}
	
	public virtual void Update ()
	{
		if (didSpawn) return;
		Transform spawn = Recycler.Activate(spawnPrefab, TargetAcquireUI.xhairPosition, Quaternion.identity);
		// Zero or less leaves the spawn active.
		if (recycleTime > 0)
		{
			Recycler.Deactivate(spawn.gameObject, recycleTime);
		}
		didSpawn = true;
	}
}
