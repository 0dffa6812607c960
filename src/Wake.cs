/*
 * Every second, while the unit's engine burns fission fuel, sets particle emission from speed.
 * Above speed 5000 it also records the position in a five-slot ring and damages hostile units
 * found near trail points.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class Wake : MonoBehaviour
{
	public float amount;
	public ParticleSystem particles;
	public DamageType damageType;
	
	private CombatUnit unit;
	private Vector3[] points = new Vector3[] {Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero};
	private int pointIndex;
	
	private Item item;
	
	public virtual void Awake ()
	{
		item = GetComponent<Item>();
	}
	
	
	public virtual void ApplyToUnit(CombatUnit _unit)
	{
		unit = _unit;
	}
	
	public virtual void OnEnable ()
	{
		StartCoroutine(SlowUpdate());
	}

	public virtual IEnumerator SlowUpdate()
	{
		while(true)
		{
			yield return new WaitForSeconds(1.0f);
			_SlowUpdate();
		}
	}
	
	public virtual void _SlowUpdate ()
	{
		if (unit == null) return;
		
		Item engine = unit.inventory.engine.itemInstance;
		
		if (engine == null || engine.fuelType != FuelType.Fission)
		{
			if (particles != null) particles.emissionRate = 0;
			return;
		}
		
		float vel = unit.GetComponent<Rigidbody>().velocity.magnitude;
		
		if (particles != null)
		{
			// Scales from 0 at speed 5000 to 500 at 20000, e.g. 12500 gives 250.
			particles.emissionRate = Mathf.Clamp01((vel - 5000f) / 15000f) * 500f;
		}
		
		if (vel > 5000)
		{
			points[pointIndex] = transform.position;
			pointIndex++;
			if (pointIndex >= points.Length) pointIndex = 0;
		}
		else return;
		
		CombatUnit c = null;
		
		// The set damages each unit once per tick even if several spheres find it.
		HashSet<CombatUnit> effected = new HashSet<CombatUnit>();
		
		Vector3 lastVector = points[pointIndex];
		
		// Only offsets 1 and 2 are visited: after writing slot 2, pointIndex is 3, so spheres are
		// centred on points[4] and points[0], each sized by the distance from the point before it.
		for (int i = 1; i < points.Length - 2; i++)
		{
			Vector3 thisVector = points[(pointIndex + i) % points.Length];
			// Skips repeated points, such as slots still at zero.
			if (thisVector == lastVector) continue;
			
			float dist = Vector3.Distance(lastVector, thisVector);
			
			foreach (Collider cc in Physics.OverlapSphere(thisVector, dist, Zigfrak.game.mainCamera.cullingMask))
			{
				c = cc.GetComponent<CombatUnit>();
				if (c == null) continue;
				if (c.ta.ReputationForFaction(unit.ta.faction) != Reputation.Hated) continue;
				
				effected.Add(c);
			}
			
			lastVector = thisVector;
		}
		
		foreach (CombatUnit cu in effected)
		{
			c = (CombatUnit)cu;
			// E.g. amount 0.01 with 800 max health and 200 max shield gives up to 10, scaled by a
			// random value and truncated.
			float amt = amount * (c.td.maxHealth + c.td.maxShield) * Random.value;
			c.td.TakeDamageLite((int)amt, DamageScope.HealthAndShield, name, TakeDamage.DamageColor(damageType));
		}
	}
}
