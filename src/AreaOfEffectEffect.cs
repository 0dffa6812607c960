/// <summary>
/// On its first Update, splits the damage recorded in DamageHitInfo evenly among every active unit
/// within radius that the dealer hates, applies the effect item to each of them, and then recycles
/// itself. A failed chance roll, missing hit info or no targets recycles it with no effect.
/// </summary>
[System.Serializable]
public class AreaOfEffectEffect : UnityEngine.MonoBehaviour
{
	private Item item;
	public float radius;
	public Item effect;
	public float chance;
	public DamageType damageType;
	public AreaOfEffectEffect()
	{
		this.radius = 25000f;
		this.chance = 1f;
		this.damageType = DamageType.None;
	}
	public virtual void Awake() => this.item = ((Item)this.transform.GetComponent(typeof(Item)));
	public virtual void Update()
	{
		if (!(UnityEngine.Random.value <= chance))
		{
			this.item.Recycle();
			return;
		}
		DamageHitInfo hitInfo = ((DamageHitInfo)this.GetComponent(typeof(DamageHitInfo)));
		if (null == hitInfo)
		{
			this.item.Recycle();
			return;
		}
		float damage = hitInfo.amount;
		TakeDamage sourceTD = hitInfo.dealerTD;
		TargetAcquire sourceTA = sourceTD.ta;
		CombatUnit unit = null;
		System.Collections.Generic.List<CombatUnit> targets = new System.Collections.Generic.List<CombatUnit>();
		// The main camera's culling mask is used as the physics layer mask for the sphere query.
		foreach (UnityEngine.Collider x in UnityEngine.Physics.OverlapSphere(this.transform.position, radius, Zigfrak.game.mainCamera.cullingMask))
		{
			unit = x.GetComponent<CombatUnit>();
			if (null == unit || !unit.gameObject.activeInHierarchy)
			{
				continue;
			}
			// Only units whose faction the dealer rates as Hated are hit.
			if (sourceTA.ReputationForFaction(unit.ta.faction) != Reputation.Hated)
			{
				continue;
			}
			targets.Add(unit);
		}
		if (targets.Count == 0)
		{
			targets = null;
			this.item.Recycle();
			return;
		}
		// The damage is divided rather than copied: 90 damage over 4 targets gives 22.5 each,
		// truncated to 22 when stored.
		float damageEach = damage / (targets.Count * 1f);
		foreach (CombatUnit cu in targets)
		{
			Item effectInstance = this.effect.ApplyEffect(cu.inventory, this.effect.timeToLive, this.damageType);
			if (effectInstance)
			{
				effectInstance.SetEffectInfo((int)damageEach, sourceTD, cu.td);
			}
		}
		this.item.Recycle();
	}
}
