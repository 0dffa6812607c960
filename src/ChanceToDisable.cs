/// <summary>
/// Acts once on its first Update. After the chance roll it disables the hit target, or the item
/// owner's unit if no target was recorded. The disable lasts one to two times the item's lifetime,
/// scaled by npcMultiplier for anyone but the player. A player disable of one second or more also
/// gets a visible debuff effect.
/// </summary>
[System.Serializable]
public class ChanceToDisable : UnityEngine.MonoBehaviour
{
	private Item item;
	private TakeDamage targetTD;
	private float duration;
	public float chance;
	public float npcMultiplier;
	public ChanceToDisable()
	{
		this.chance = 1.0f;
		this.npcMultiplier = 1.0f;
	}
	public virtual void Awake()
	{
		this.item = ((Item)this.transform.GetComponent(typeof(Item)));
		// The base duration is read once here, before the item is used.
		this.duration = this.item.timeToLive;
	}
	public virtual void Update()
	{
		if (!(UnityEngine.Random.value <= chance))
		{
			this.item.Recycle();
			return;
		}
		DamageHitInfo hitInfo = ((DamageHitInfo)this.GetComponent(typeof(DamageHitInfo)));
		TakeDamage targetTD = hitInfo.targetTD;
		if (targetTD == null && this.item.ownerInventory != null && this.item.ownerInventory.combatUnit != null) targetTD = this.item.ownerInventory.combatUnit.td;
		// Returns without recycling, so the whole check runs again on the next frame.
		if (targetTD == null) return;
		// Sure-fire disables (chance exactly 1) ignore RecentlyDisabled; chance-based ones skip
		// units that were just disabled.
		if (chance != 1.0f && targetTD.RecentlyDisabled())
		{
			this.item.Recycle();
			return;
		}
		// Random duration in [duration, 2 * duration]: a base of 2 gives 2 to 4 seconds.
		float realDuration = duration + UnityEngine.Random.value * duration;
		if (targetTD != Zigfrak.playerTD) realDuration *= npcMultiplier;
		targetTD.Disable(realDuration);
		if (targetTD == Zigfrak.playerTD && realDuration >= 1.0)
		{
			Item item = Zigfrak.game.genericEffect.ApplyEffect(Zigfrak.playerInventory, realDuration, this.name);
			item.description = this.item.description;
			item.timeToLive = realDuration;
			item.isDebuff = true;
			item.image = this.item.image;
		}
		this.item.Recycle();
	}
}
