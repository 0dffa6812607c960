using UnityEngine;

using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Keeps per-name lists of inactive units parented under this object, hands them out on request and
/// tops them up one spawn per frame while refilling.
/// </summary>
public class UnitPrespawner : MonoBehaviour 
{
	[System.NonSerialized] public static UnitPrespawner current;
	public Dictionary<string,List<CombatUnit>> units;
	
	private int refillSize = 2;
	private List<string> mostRecentNames;
	private int maxUnitTypes = 12;
	
	[System.NonSerialized] public static bool refilling;
	
	public float refillInterval = 60;	// will use with Time.time to determine when refill should take place
	private float lastRefillTime;
	public float nextRefillTime;
	
	[System.NonSerialized] public static int maxListSize = 4;
	private Dictionary<string,bool> refillNames;
	private int refillMax;
	
	// utility vars
	public GUISkin mySkin;
	private string currentName = string.Empty;
	
	public bool debug;

	public virtual void OnEnable()
	{
		StartCoroutine(SlowUpdate());	
	}
	
	IEnumerator SlowUpdate()
	{
		while (true)
		{
			 yield return new WaitForSeconds(5);
			 yield return StartCoroutine(_SlowUpdate());
		}	
	}
	
	/// <summary>
	/// Snapshots the children before deactivating them, since units can leave the pool or be
	/// destroyed during the waits between steps.
	/// </summary>
	IEnumerator _SlowUpdate()
	{
		// cycle through units in the pool and deactivate what we can
		List<Transform> allUnits = new List<Transform>();
		Transform t = null;
		foreach (Transform t_ in transform)
		{
			t = t_;
			allUnits.Add(t);
		}
		
		yield return new WaitForSeconds(.5f);
		foreach (Transform t_ in allUnits)
		{
			t = t_;
			if (t == null) 
			{
				continue;
			}
			
			// A unit handed out in the meantime has been unparented, so checking the parent keeps
			// live units active.
			if (t.gameObject.activeInHierarchy && t.parent == transform)
			{
				t.gameObject.SetActive(false);
			}
			
			yield return new WaitForSeconds(.125f);
		}
		
		allUnits.Clear();
		allUnits = null;
	}
	
	/// <summary>
	/// Returns whether the name was already queued; either way it is queued for the next refill.
	/// </summary>
	public virtual bool Preorder(string unitName)
	{
		// makes sure that we prepopulate for units actually used in this session when refilling
			
		bool ret = refillNames.ContainsKey(unitName);
		refillNames[unitName] = true;
		return ret; 
	}

	public virtual void Awake() 
	{
		units = new Dictionary<string, List<CombatUnit>>();
		mostRecentNames = new List<string>();
		refillNames = new Dictionary<string, bool>();
		current = this;
	}
	
	CombatUnit Spawn (string unitName, bool withItems)
	{
		return CombatUnit.Spawn(unitName, false, 1, withItems);
	}
	
	public virtual CombatUnit Activate(string unitName, bool withItems)
	{
		CombatUnit unit = null;
		
		if (units.ContainsKey(unitName))
		{
			units[unitName].RemoveAll(u => u == null);
			if ( units[unitName].Count > 0 )
			{
				unit = units[unitName][0];
			}
			
			if (unit)
			{	
				unit.gameObject.SetActive(true);
				unit.BroadcastMessage("ResetStates");
				
				// Unparenting marks the unit as handed out, so the slow update no longer
				// deactivates it.
				unit.transform.parent = null;	// remove from pool
				units[unitName].RemoveAt(0);	// remove from prespawner pool	
			}
			
			// Empty lists are dropped so a missing key always means none are pooled.
			if (units[unitName].Count == 0) 
			{
				units[unitName] = null;
				units.Remove(unitName);
			}
		}
		
		if (!unit)
		{
			// no good, 
			// spawn it ourselves
			unit = Spawn (unitName, withItems);
			refillNames[unitName] = true;
			
			// Pulls the refill no further out than 2.5 seconds; it never pushes an earlier time
			// later.
			if (nextRefillTime > Time.time + 2.5f)
			{
				// ensure that we don't refill in the middle of frame-control spawning stuff
				nextRefillTime = Time.time + 2.5f;
			}
		}
		
		return unit;
	}
	
	void SetMostRecent(string unitName)
	{
		int index = mostRecentNames.IndexOf(unitName);
		if (index != -1) mostRecentNames.RemoveAt(index);
		mostRecentNames.Insert (0, unitName);
		
		// With 12 types kept, a 13th insert leaves diff at 1, so the oldest name is evicted and
		// its pooled units destroyed.
		if (mostRecentNames.Count > maxUnitTypes)
		{
			// find index to remove beyond
			int diff = mostRecentNames.Count - maxUnitTypes;
			
			foreach (string s in mostRecentNames.GetRange(maxUnitTypes, diff))
			{
				// no more units of this type
				if (!units.ContainsKey(s)) 
				{
					continue;
				}
				
				// explicit cleanup
				foreach (CombatUnit unit in units[s])
				{
					// hello no, why you empty!?
					if (unit == null)
					{
						// don't throw an error
						continue;
					}
					
					Debug.LogWarning("Wasting unit during MRU cleanup: "+unit);
					unit.SaferDestroy();
				}
				
				units[s].Clear();
				units.Remove(s);
			}
			
			// now remove full names extending beyond max number of unit types
			mostRecentNames.RemoveRange(maxUnitTypes, diff);
		}
	}
	
	public virtual void LateUpdate()
	{
		// Once started, a refill continues even while the map shows; a new one only starts with
		// the map hidden.
		if (refilling || (!refilling && !PositionManager.current.showMap))
		{
			if (refilling || (Time.time >= nextRefillTime)) 
			{
				Refill ();
			}	
		}	
	}
	
	public virtual List<CombatUnit> AddUnit(CombatUnit unit)
	{
		// shopping, bay unload, destroy
		if (unit == null) 
		{
			// no deal
			return null;
		}
		
		SetMostRecent(unit.originalName);
		
		if (!units.ContainsKey(unit.originalName))
		{
			units[unit.originalName] = new List<CombatUnit>();
		}
		
		List<CombatUnit> list = units[unit.originalName];
		// Parented and deactivated before the capacity check, so even a unit about to be destroyed
		// leaves the scene first.
		unit.transform.parent = transform;
		unit.gameObject.SetActive(false);
		
		// ensure we don't have this one, and it's not full
		if (!list.Contains(unit))
		{
			// A list holds at most 4 units by default; extras are destroyed.
			if (list.Count < maxListSize)
			{
				list.Add (unit);
			}
			else
			{
				Debug.LogWarning("Wasting unit during add: "+unit);
				unit.SaferDestroy();
			}	
		}
		return list;	// whether added or not
		
	}
	
	void Refill()
	{
		if (refillNames.Count > 0)
		{
			PlaceboLoadingBar.Show();
			if (!refilling)
			{
				refilling = true;
				// mark entire pool
				foreach (string pooledUnitName in units.Keys)
				{
					// Only names below refillSize are added, so a list holding 2 or more is left
					// as it is.
					if (units[pooledUnitName].Count >= refillSize) continue;
					refillNames[pooledUnitName] = true;	// add pooled names to refill names
				}
				// Counted once when the refill starts.
				refillMax = refillNames.Count;
			}
			
			// if we have no current name OR the current name is no longer needed get a new one
			if (currentName == string.Empty || !refillNames.ContainsKey(currentName))
			{
				// get a new currentName
				foreach (string s in refillNames.Keys)
				{
					currentName = s;	// refilling with this type of unit
					break;				// get 1 member !?
				}
			}
			
			
			// grab a unit without items
			CombatUnit unit = Spawn (currentName, false);	
			// A name that fails to spawn is dropped so the refill does not retry it forever.
			if (unit == null) 
			{
				refillNames.Remove(currentName);
				currentName = string.Empty;
				return;
			}
			
			unit.wasRecycled = true;
			List<CombatUnit> list = AddUnit(unit);
			if (list != null)
			{
				if (list.Count >= refillSize)
				{
					// enough prespawned
					// start with new batch
					refillNames.Remove(currentName);
					currentName = string.Empty;
				}
			}
			else 
			{
				Debug.LogWarning("Failed to pre-spawn "+currentName);	
			}
		}
		else 
		{
			//finish refilling
			refilling = false;
			PlaceboLoadingBar.Hide();
		}
		
		// set next refill interval
		nextRefillTime = Time.time + refillInterval;
		
	}

	public virtual void Main(){}
}
