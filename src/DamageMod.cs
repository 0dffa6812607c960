/// <summary>
/// Adds fixed damage modifiers to a unit's TakeDamage while enabled and subtracts the same values
/// when disabled. The isEnabled flag pairs each addition with exactly one removal. ApplyToUnit sets
/// the unit and applies. OnEnable reapplies on reuse only once a unit is set.
/// </summary>
[System.Serializable]
public class DamageMod : UnityEngine.MonoBehaviour
{
	public DamageType damageType;
	public double amount;
	public double critChanceAmount;
	public double critDamageAmount;
	public double bonusAmount;
	public double collisionAmount;
	public DamageScope rescope;
	private CombatUnit unit;
	private bool isEnabled;
	private Item item;
	public DamageMod() => this.rescope = DamageScope.None;
	public virtual void Awake() => this.item = ((Item)this.GetComponent(typeof(Item)));
	public virtual void ApplyToUnit(CombatUnit _unit)
	{
		unit = _unit;
		Enable();
	}
	public virtual void OnEnable() => Enable();
	public virtual void Enable()
	{
		// Guards against adding twice when OnEnable and ApplyToUnit both run.
		if (isEnabled || unit == null) return;
		this.isEnabled = true;
		// Zero-valued fields are skipped in both directions.
		if (amount != 0) unit.td.ApplyDamageModifier(damageType, amount);
		if (critChanceAmount != 0) unit.td.ApplyCritChanceModifier(damageType, critChanceAmount);
		if (critDamageAmount != 0) unit.td.ApplyCritDamageModifier(damageType, critDamageAmount);
		if (bonusAmount != 0) unit.td.ApplyBonusDamageModifier(damageType, bonusAmount);
		if (collisionAmount != 0) unit.td.ApplyCollisionDamageModifier(collisionAmount);
		// Replaces the scope that the damage type would normally hit with rescope.
		if (rescope != DamageScope.None) unit.td.ApplyScopeModifier(this.OldScope(), rescope);
	}
	public virtual void OnDisable()
	{
		// Removal mirrors Enable field for field, so the fields and damageType must not change
		// while enabled or the subtraction will not cancel the addition.
		if (!isEnabled || unit == null) return;
		this.isEnabled = false;
		if (amount != 0) unit.td.ApplyDamageModifier(damageType, -amount);
		if (critChanceAmount != 0) unit.td.ApplyCritChanceModifier(damageType, -critChanceAmount);
		if (critDamageAmount != 0) unit.td.ApplyCritDamageModifier(damageType, -critDamageAmount);
		if (bonusAmount != 0) unit.td.ApplyBonusDamageModifier(damageType, -bonusAmount);
		if (collisionAmount != 0) unit.td.ApplyCollisionDamageModifier(-collisionAmount);
		if (rescope != DamageScope.None) unit.td.RemoveScopeModifier(this.OldScope());
	}
	public virtual DamageScope OldScope()
	{
		DamageScope result = default(DamageScope);
		switch (this.damageType)
		{
			case DamageType.Thermal: result = DamageScope.Health; break;
			case DamageType.Electro: result = DamageScope.Shield; break;
			default: result = DamageScope.HealthAndShield; break;
		}
		return result;
	}
}
