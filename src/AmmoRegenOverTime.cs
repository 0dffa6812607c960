/// <summary>
/// Tops up the player's ammo in regular ticks while this item lives, and recycles the item once it
/// expires, stops being owned by the player, or finds nothing to refill. OnEnable stamps the item's
/// last-used time and starts a coroutine. The coroutine waits one frame, then uses the item's
/// cooldown as the tick interval and calls _SlowUpdate on each tick. With ammoType None, each tick
/// refills whichever equipped weapon's ammo type is proportionally emptiest.
/// </summary>
[System.Serializable]
public class AmmoRegenOverTime : UnityEngine.MonoBehaviour
{
	private Item item;
	public float totalPct;
	public AmmoType ammoType;
	private float sleepTime;
	public AmmoRegenOverTime() => this.totalPct = 1f;
	public virtual void Awake() => this.item = ((Item)this.transform.GetComponent(typeof(Item)));
	public virtual void OnEnable()
	{
		this.item.SetLastUsedTime();
		StartCoroutine(this.SlowUpdate());
	}
	private System.Collections.IEnumerator SlowUpdate()
	{
		this.item.description = "Computing...";
		yield return null;
		this.sleepTime = this.item.Cooldown();
		// Floors the interval at 0.125 s, so a zero or negative cooldown can never produce a
		// zero-length wait loop.
		if (!(sleepTime > 0.125f)) this.sleepTime = 0.125f;
		while (true)
		{
			yield return new UnityEngine.WaitForSeconds(sleepTime);
			this._SlowUpdate();
		}
	}
	private void _SlowUpdate()
	{
		if (!this.item.owner || this.item.owner != Zigfrak.player)
		{
			this.item.Recycle();
			return;
		}
		if (!(UnityEngine.Time.time <= this.item.ExpireTime()))
		{
			this.item.Recycle();
			return;
		}
		AmmoType ammoType = this.ammoType;
		int count = 0;
		int limit = 0;
		if (ammoType == AmmoType.None)
		{
			System.Collections.Generic.Dictionary<AmmoType, bool> storedAmmo = new System.Collections.Generic.Dictionary<AmmoType, bool>();
			float lowestRatio = 0f;
			foreach (WeaponPort p in Zigfrak.playerInventory.weaponPorts)
			{
				if (!p.item)
				{
					continue;
				}
				AmmoType a = p.item.ammoType;
				// Several ports can share one ammo type, so each type is measured only once.
				if (storedAmmo.ContainsKey(a))
				{
					continue;
				}
				storedAmmo[a] = true;
				count = Inventory.AmmoCount(a);
				limit = Inventory.AmmoLimit(a);
				float ratio = count * 1f / limit * 1f;
				// The first type seen is always taken, because the None check wins before any
				// ratio comparison; later types replace it only with a strictly lower count/limit
				// ratio.
				if (ammoType == AmmoType.None || ratio < lowestRatio)
				{
					ammoType = a;
					lowestRatio = ratio;
				}
			}
		}
		if (ammoType == AmmoType.None)
		{
			this.item.Recycle();
			return;
		}
		count = Inventory.AmmoCount(ammoType);
		limit = Inventory.AmmoLimit(ammoType);
		if (count >= limit)
		{
			this.item.Recycle();
			return;
		}
		float maxRegenAmount = limit * this.totalPct;
		// The share per tick is cooldown over lifetime, so about totalPct of the limit arrives
		// across all ticks: limit 200, totalPct 1, cooldown 2, timeToLive 20 gives 200 * 0.1 = 20
		// per tick.
		int newAmount = (int)(maxRegenAmount * (this.item.Cooldown() / this.item.timeToLive));
		if (newAmount == 0) newAmount = 1;
		// Rounds up to at least 1, then clamps so the total never passes the limit: count 195 of
		// 200 with 20 computed gives 5.
		if (count + newAmount > limit) newAmount = limit - count;
		this.item.image = Item.ItemForAmmoType(ammoType).image;
		this.item.description = "Regenerating around " + newAmount + " " + ammoType + " ammo every " + string.Format("{0:.0}", this.sleepTime) + " seconds.";
		CombatConsole.Write("+" + newAmount + "\n" + ammoType, UnityEngine.Color.green, this.transform, "Lesser Hit");
		Inventory.AddAmmo(newAmount, ammoType);
	}
}
