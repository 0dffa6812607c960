/// <summary>
/// Listens for Crit events. When a crit lands on this item's owner while the owner's shield is
/// full, it partly restores the shield and deals damage equal to the owner's max shield back to the
/// attacker. At most one attempt is made per 2.5 seconds.
/// </summary>
[System.Serializable]
public class Amp : UnityEngine.MonoBehaviour
{
	public float chance;
	public DamageType damageType;
	public UnityEngine.AudioClip clip;
	private Item item;
	private float nextCrit;
	public Amp()
	{
		this.chance = 1.0f;
		this.damageType = DamageType.None;
	}
	public virtual void Awake()
	{
		this.item = ((Item)this.GetComponent(typeof(Item)));
		Zigfrak.Sub(ZigEvent.Crit, this.gameObject);
	}
	public virtual void OnEvent(RegistrarEvent @event)
	{
		if (!(UnityEngine.Time.time >= nextCrit)) return;
		if (null == item.owner || null == @event.obj1 || null == @event.obj2) return;
		if (@event.eventName != ZigEvent.Crit) return;
		// Only crits received by the owner count, with obj2 as the victim and obj1 as the
		// attacker.
		if (@event.obj2 != item.owner.gameObject) return;
		CombatUnit target = @event.obj2.GetComponent<CombatUnit>();
		if (target.td.shield != target.td.maxShield) return;
		CombatUnit source = @event.obj1.GetComponent<CombatUnit>();
		if (source == null) return;
		if (this.damageType != DamageType.None && this.damageType != source.td.LastHitDamageType()) return;
		// The window starts before the chance roll, so a failed roll still uses up the 2.5 s.
		this.nextCrit = UnityEngine.Time.time + 2.5f; // amps per 2.5 seconds
		if (!(UnityEngine.Random.value <= chance)) return;
		UnityEngine.Color color = TakeDamage.DamageColor(this.damageType);
		target.td.SetLastHit();
		// Sets the shield to between 12.5% and 25% of its maximum; max 400 gives a value from 50
		// to 100.
		target.td.shield = target.td.maxShield * UnityEngine.Random.value * 0.125f + target.td.maxShield * 0.125f;
		source.td.TakeDamageLite((int)target.td.maxShield, DamageScope.HealthAndShield, this.name, color);
		CombatConsole.Write("Amp!", color, target.transform, TakeDamage.criticalHitStyle);
		if (clip != null) Zigfrak.PlayClip(clip);
		Zigfrak.Bloom();
	}
}
