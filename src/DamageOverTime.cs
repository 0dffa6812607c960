/*
 * Applies a periodic hit to the target named by the DamageHitInfo on the same object, as damage,
 * healing or life-steal. It continues until the item expires or the target is gone. OnEnable
 * starts SlowUpdate, which waits one frame, fixes the tick interval and lifetime, then calls Tick
 * in a loop. Tick recomputes the per-tick amount and recycles the item when it should end;
 * otherwise it updates the description and deals the hit.
 */
using UnityScript.Lang;
using UnityEngine;


[System.Serializable]
public class DamageOverTime : MonoBehaviour
{
	private Item item;

	private DamageHitInfo damageHitInfo;

	private TakeDamage targetTD;

	private TakeDamage dealerTD;

	private float amount;

	private Color color;

	public float multiplier;

	public bool heal;
	
	public DamageScope damageScope;

	public bool vampiric;

	public bool @volatile;

	private float ttl;

	private float sleepTime;

	public DamageOverTime() 
	{
		
		multiplier = 0.5f;
		damageScope = DamageScope.Health;
	}

	public virtual void Awake()
	{
		item = GetComponent<Item>();
	}

	public virtual void OnEnable()
	{
		var _tmp1 = this;

		item.SetLastUsedTime();
		StartCoroutine(_tmp1.SlowUpdate());

		return;
	}

	private System.Collections.IEnumerator SlowUpdate()
	{
		item.description = "Computing...";
		// Waits one frame before reading the item's cooldown and the hit info.
		yield return null;

		if (!Zigfrak.game)
		{
			yield break;
		}
		// The tick interval is the item's cooldown, at least 0.125 seconds; ttl is at least 1
		// second.
		sleepTime = item.Cooldown();
		if (!(sleepTime > 0.125f))
		{
			sleepTime = 0.125f;
		}
		ttl = item.timeToLive;
		if (!(ttl >= 1f))
		{
			ttl = 1f;
		}
		color = !heal ? Zigfrak.game.red : Zigfrak.game.green;
		damageHitInfo = GetComponent<DamageHitInfo>();
		dealerTD = damageHitInfo.dealerTD;
		targetTD = damageHitInfo.targetTD;
		if (!(amount >= 1))
		{
			amount = 1f;
		}
		if (heal)
		{
			amount *= -1;
		}

		while (true)
		{
			Tick();
			// Sleeping slightly less than the interval makes ticks land a little early.
			yield return new WaitForSeconds(sleepTime * 0.95f);
		}
	}

	private void Tick()
	{
		// Spreads multiplier times the hit over ttl / sleepTime ticks. A 200 hit with multiplier
		// 0.5, ttl 10 and interval 1 gives 100 / 10 = 10 per tick.
		amount = damageHitInfo.amount * multiplier / (ttl / sleepTime);
		// Also recycles when the per-tick amount lies strictly between 0 and 1, which the int cast
		// would truncate to 0.
		if (!targetTD || !targetTD.gameObject.activeInHierarchy || Time.time > item.ExpireTime() || !(amount <= 0) && !(amount >= 1))
		{
			item.Recycle();
		}
		else if (targetTD.health == 0)
		{
			item.Recycle();
		}
		else
		{
			var combatUnit = dealerTD.GetCombatUnit();

			if (combatUnit)
			{
				amount *= combatUnit.GetDamageMultiplier();
			}
			var scope = default(DamageScope);

			if (dealerTD != null)
			{
				scope = dealerTD.ScopeModifier(damageScope);
			}
			else
			{
				scope = damageScope;
			}
			// Inserts a space before each inner capital and lowercases the result, so FooBar reads
			// "foo bar".
			var scopeString = System.Text.RegularExpressions.Regex.Replace(scope.ToString(), @"(\B[A-Z])", " $1").ToLower();

			if (heal)
			{
				item.description = "Renegerating around " + Mathf.Floor(amount) + " " + scopeString + " every " + string.Format("{0:.0}", sleepTime) + " seconds.";
				// Healing reaches TakeDamageLite as a negative amount.
				amount *= -1;
			}
			else if (vampiric)
			{
				item.description = "Stealing around " + Mathf.Floor(amount) + " of your " + scopeString + " every " + string.Format("{0:.0}", sleepTime) + " seconds.";
			}
			else
			{
				item.description = "Suffering around " + Mathf.Floor(amount) + " damage to " + scopeString + " every " + string.Format("{0:.0}", sleepTime) + " seconds.";
			}
			// Volatile hits are scaled by a random factor from 0.5 to 8.
			var volatility = !@volatile ? 1f : UnityEngine.Random.Range(0.5f, 8f);
			
			targetTD.TakeDamageLite((int) (amount * volatility), scope, name, color);
			if (vampiric && dealerTD && dealerTD.gameObject.activeInHierarchy)
			{
				dealerTD.TakeDamageLite((int) (amount * volatility * -1), scope, name, Zigfrak.game.green);
			}
			if (@volatile)
			{
				item.description = item.description + " This damage is highly volatile.";
			}
		}
	}
}
