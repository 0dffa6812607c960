/*
 * Deals or heals a percentage of the holder's health, shield or both, spread evenly over the
 * item's lifetime. On enable, the coroutine waits until the item is in an inventory. It then
 * computes a fixed per-tick amount once, from current or maximum values, and ticks forever,
 * rewriting the item description on each tick.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

[System.Serializable]
public class PercentDamageOverTime : MonoBehaviour {
	private Item item;
	private TakeDamage targetTD;
	private Color color;
	public float tickTime = 2.5f;
	private float amount;
	public float percent = 0.5f;
	public bool heal;
	public DamageScope damageScope = DamageScope.Health;
	public bool @volatile;
	public bool percentOfCurrent;
	private float ttl;
	private float sleepTime;
	
	private string originalDescription;
	
	public virtual void Awake(){
		item = GetComponent<Item>();
		originalDescription = item.description;
	}
	
	public virtual void OnEnable(){
		item.SetLastUsedTime();
		StartCoroutine(SlowUpdate());
	}
	
	private IEnumerator SlowUpdate(){
		if(!Zigfrak.game) yield break;
		sleepTime = tickTime;
		// This clamp keeps ticks from being shorter than 0.125 seconds.
		if(sleepTime < 0.125f) sleepTime = 0.125f;
		
		while(item.ownerInventory == null) yield return new WaitForSeconds(sleepTime);
		
		
		ttl = item.timeToLive;
		if(ttl < 1) ttl = 1;
		
		color = (heal ? Zigfrak.game.green : Zigfrak.game.red);
		
		targetTD = item.ownerInventory.combatUnit.td;
		
		percent = Mathf.Abs(percent);
		if(percent < 0.001f) percent = 0.001f;
		
		switch(damageScope){
			case DamageScope.Shield:
				if(percentOfCurrent) amount = targetTD.shield*percent;
				else amount = targetTD.maxShield*percent;
			break;
			case DamageScope.HealthAndShield:
				if(percentOfCurrent) amount = (targetTD.shield+targetTD.health)*percent;
				else amount = (targetTD.maxShield+targetTD.maxHealth)*percent;
			break;
			default:
				if(percentOfCurrent) amount = targetTD.health*percent;
				else amount = targetTD.maxHealth*percent;
			break;
		}
		// Divides the total by the number of ticks: 1000 max health at percent 0.5, over a 10
		// second life with 2.5 second ticks, gives 500/4 = 125 per tick.
		amount /= ttl/sleepTime;
		
		while(true){
			Tick();
			yield return new WaitForSeconds(sleepTime*0.95f);
		}
	}
	
	
	private void Tick(){
		if(!targetTD || !targetTD.gameObject.activeInHierarchy) return;
		
		if(targetTD.health == 0) return;
		
		// Inserts a space before each inner capital of the scope name and lowercases it, so
		// HealthAndShield becomes "health and shield".
		string s = Regex.Replace(damageScope.ToString(),@"(\B[A-Z])"," $1").ToLower();
		
		float multiplier = 1.0f;
		if(heal)
		{
			item.description = "Renegerating ~"+Mathf.Floor(amount)+" "+s+" every "+(string.Format("{0:.0}",sleepTime))+"s. "+originalDescription;
			// Healing passes a negative amount to TakeDamageLite.
			multiplier = -1.0f;
		}else{
			item.description = "Suffering ~"+Mathf.Floor(amount)+" damage to "+s+" every "+(string.Format("{0:.0}",sleepTime))+"s. "+originalDescription;
		}
		
		// Volatile ticks scale the amount by a random factor between 0.5 and 8.
		float multiplier2 = (@volatile ? Random.Range(0.5f,8.0f) : 1.0f);			
		targetTD.TakeDamageLite((int)(amount*multiplier2*multiplier),damageScope,name,color);
		
		if(@volatile) item.description+=" This damage is highly volatile.";
	}
	
	public virtual void Main(){}
}
