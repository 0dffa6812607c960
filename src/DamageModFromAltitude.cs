/// <summary>
/// Every 0.125 s it applies four damage modifiers to the unit while the unit's combat target counts
/// as underground, meaning the camera's deck gradient is above the gradient at the target's
/// position. Otherwise it removes them. The running fields record what is currently applied, so
/// each modifier is added once and later subtracted by exactly that value. OnDisable removes
/// whatever is still applied. The item is shown only while the bonus is active. The ticks do
/// nothing until ApplyToUnit sets the unit.
/// </summary>
[System.Serializable]
public class DamageModFromAltitude : UnityEngine.MonoBehaviour
{
	public DamageType damageType;
	public double amount;
	public double critChanceAmount;
	public double critDamageAmount;
	public double bonusAmount;
	/// <summary>
	/// A running value of zero means that modifier is not currently applied.
	/// </summary>
	private double runningAmount;
	private double runningCritChanceAmount;
	private double runningCritDamageAmount;
	private double runningBonusAmount;
	private CombatUnit unit;
	/// <summary>
	/// Stops OnDisable from removing modifiers twice; reset again by ApplyToUnit and OnEnable.
	/// </summary>
	private bool wasDisabled;
	private Item item;
	public DamageModFromAltitude()
	{
		// Default strength of each modifier.
		amount = 1.5f;
		critChanceAmount = 1.5f;
		critDamageAmount = 1.5f;
		bonusAmount = 1.5f;
	}
	public virtual void Awake() => this.item = ((Item)this.transform.GetComponent(typeof(Item)));
	public virtual void ApplyToUnit(CombatUnit _unit)
	{
		wasDisabled = false;
		unit = _unit;
	}
	public virtual void OnDisable()
	{
		if (wasDisabled || unit == null || unit.td == null) return;
		wasDisabled = true;
		unit.td.ApplyDamageModifier(damageType, -runningAmount);
		unit.td.ApplyCritChanceModifier(damageType, -runningCritChanceAmount);
		unit.td.ApplyCritDamageModifier(damageType, -runningCritDamageAmount);
		unit.td.ApplyBonusDamageModifier(damageType, -runningBonusAmount);
		runningAmount = 0;
		runningCritChanceAmount = 0;
		runningCritDamageAmount = 0;
		runningBonusAmount = 0;
		// Hidden, so an inactive bonus is not displayed.
		item.hidden = true;
	}
	public virtual void OnEnable()
	{
		wasDisabled = false;
		StartCoroutine(this.SlowUpdate());
	}
	public virtual System.Collections.IEnumerator SlowUpdate()
	{
		while (true)
		{
			yield return new UnityEngine.WaitForSeconds(0.125f);
			this._SlowUpdate();
		}
	}
	public virtual void _SlowUpdate()
	{
		if (unit == null) return;
		bool isUnderground = false;
		// A gradient of exactly 1, or having no combat target, counts as not underground and
		// removes the bonus.
		if (CameraController.deckGradient != 1 && unit.ta.combatTarget != null)
			isUnderground = CameraController.deckGradient > CameraController.DeckGradientForPosition(this.unit.ta.combatTarget.position);
		if (isUnderground)
		{
			// Each modifier is added only on the change into the underground state, not on every
			// tick.
			if (runningAmount == 0)
			{
				unit.td.ApplyDamageModifier(damageType, amount);
				runningAmount = amount;
			}
			if (runningCritChanceAmount == 0)
			{
				unit.td.ApplyCritChanceModifier(damageType, critChanceAmount);
				runningCritChanceAmount = critChanceAmount;
			}
			if (runningCritDamageAmount == 0)
			{
				unit.td.ApplyCritDamageModifier(damageType, critDamageAmount);
				runningCritDamageAmount = critDamageAmount;
			}
			if (runningBonusAmount == 0)
			{
				unit.td.ApplyBonusDamageModifier(damageType, bonusAmount);
				runningBonusAmount = bonusAmount;
			}
			this.item.hidden = false;
		}
		else
		{
			if (runningAmount != 0)
			{
				// Subtracts the recorded value rather than the field, so a change to amount while
				// applied still cancels out.
				this.unit.td.ApplyDamageModifier(this.damageType, -runningAmount);
				runningAmount = 0;
			}
			if (runningCritChanceAmount != 0)
			{
				this.unit.td.ApplyCritChanceModifier(this.damageType, -runningCritChanceAmount);
				runningCritChanceAmount = 0;
			}
			if (runningCritDamageAmount != 0)
			{
				this.unit.td.ApplyCritDamageModifier(this.damageType, -runningCritDamageAmount);
				runningCritDamageAmount = 0;
			}
			if (runningBonusAmount != 0)
			{
				this.unit.td.ApplyBonusDamageModifier(this.damageType, -runningBonusAmount);
				runningBonusAmount = 0;
			}
			this.item.hidden = true;
		}
	}
}
