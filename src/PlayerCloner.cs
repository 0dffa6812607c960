/*
 * Makes the unit owning this item look and rank like the player. OnEnable starts Deploy, which
 * copies the player's looks, mass and name onto that unit, publishes it in a static field and
 * shortly after sets its stats. It also starts a 2.5-second loop that switches the unit's faction
 * once, when the running scenario matches a chosen mission.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class PlayerCloner : MonoBehaviour
{
	public string prefix;
	
	private Item item;
	private CombatUnit unit;
	
	/// <summary>
	/// Static, so each Deploy by any instance overwrites it.
	/// </summary>
	[System.NonSerialized]
	public static CombatUnit currentClone;
	
	public Mission flipFactionOnScenario;
	public Faction flipFaction;
	private bool flipped;
	
	public virtual void ResetStates ()
	{
		// Lets the faction switch in _SlowUpdate fire again.
		flipped = false;
	}
	
	public virtual void OnEnable()
	{
		item = transform.GetComponent<Item>();
		
		StartCoroutine(Deploy());
		
		StartCoroutine(SlowUpdate());
	}
	
	IEnumerator SlowUpdate()
	{
		while (true)
		{
			yield return new WaitForSeconds(2.5f);
			_SlowUpdate();
		}
	}
	
	void _SlowUpdate ()
	{
		if (unit && flipFactionOnScenario)
		{
			if (!flipped)
			{
				if (flipFactionOnScenario.name == Mission.scenario.name)
				{
					unit.SetFaction((int)flipFaction);
					
					flipped = true;
				}
			}
		}
	}

	public virtual IEnumerator Deploy()
	{
		yield return null;
		// Reads the owner one frame after enabling; without one, unit stays unset and _SlowUpdate
		// does nothing.
		if (!item.owner) yield break;
		
		unit = item.owner.GetComponent<CombatUnit>();
		
		unit.thumbnail = Zigfrak.playerUnit.thumbnail;
		
		unit.GetComponent<Rigidbody>().mass = Zigfrak.player.GetComponent<Rigidbody>().mass;
		
		MeshFilter playerMeshFilter = Zigfrak.player.GetComponent<MeshFilter>();
		MeshFilter myMeshFilter = item.owner.GetComponent<MeshFilter>();
		myMeshFilter.mesh = playerMeshFilter.mesh;
		
		item.owner.localScale = Zigfrak.player.localScale;
		
		MeshRenderer[] mrs = item.owner.GetComponentsInChildren<MeshRenderer>();
		for (int i = 0, j = mrs.Length; i < j; i++) mrs[i].materials = Zigfrak.player.GetComponent<Renderer>().materials;

		if (!string.IsNullOrEmpty(prefix) && prefix != string.Empty)
			unit.name = prefix + " " + Zigfrak.playerName;
		else
			unit.name = Zigfrak.playerName;
		
		currentClone = unit;
		
		yield return new WaitForSeconds(0.125f);
		
		TakeDamage td = unit.td;
		
		// Twice the player's base values, e.g. 400 base health gives 800.
		td.baseHealth = Zigfrak.playerTD.baseHealth * 2f;
		td.baseShield = Zigfrak.playerTD.baseShield * 2f;
		
		unit.SetLevel(Zigfrak.playerKC.GetMetric(Metric.Level));
		
		unit.kc.SetMetric(Metric.Experience, Zigfrak.playerKC.GetMetric(Metric.Experience));
	}
}
