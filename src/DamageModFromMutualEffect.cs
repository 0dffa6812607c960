/*
 * Grants the owning unit extra damage, crit chance, crit damage and bonus damage for one damage
 * type. The bonus applies only while both the unit and its current combat target carry an effect
 * of that type. ApplyToUnit binds the unit, and OnEnable starts a coroutine that calls _SlowUpdate
 * every 0.125 seconds to add or remove the four modifiers on the unit's td. The running fields
 * hold what is currently applied, so OnDisable and the off branch can subtract exactly that back
 * out. The item is shown only while the bonus is active.
 */
using UnityScript.Lang;
using UnityEngine;


[System.Serializable]
public class DamageModFromMutualEffect : MonoBehaviour
{
	public DamageType damageType;
	public double amount;

	public double critChanceAmount;
	public double critDamageAmount;

	public double bonusAmount;

	/// <summary>
	/// Amount currently added to td for this type; zero means nothing is applied. The other running
	/// fields follow the same rule.
	/// </summary>
	private double runningAmount;

	private double runningCritChanceAmount;

	private double runningCritDamageAmount;

	private double runningBonusAmount;

	public ParticleSystem particles;

	public Item ignoreEffect;

	public bool debuffsOnly;

	public DamageModFromMutualEffect() 
	{

		amount = 1.5f;

		critChanceAmount = 1.5f;
		critDamageAmount = 1.5f;

		bonusAmount = 1.5f;
	}

	private Item item;

	public virtual void Awake()
	{
		item = GetComponent<Item>();
	}

	private CombatUnit unit;

	private bool wasDisabled;

	public virtual void ApplyToUnit(CombatUnit _unit)
	{
		wasDisabled = false;
		unit = _unit;
		return;
	}

	public virtual void OnDisable()
	{
		// wasDisabled stops a second OnDisable from subtracting twice. ApplyToUnit and OnEnable
		// clear it again.
		if (wasDisabled || unit == null || unit.td == null)
		{
			return;
		}
		wasDisabled = true;
		unit.td.ApplyDamageModifier(damageType, -runningAmount);
		unit.td.ApplyCritChanceModifier(damageType, -runningCritChanceAmount);
		unit.td.ApplyCritDamageModifier(damageType, -runningCritDamageAmount);
		unit.td.ApplyBonusDamageModifier(damageType, -runningBonusAmount);
		runningAmount = 0f;
		runningCritChanceAmount = 0f;
		runningCritDamageAmount = 0f;
		runningBonusAmount = 0f;
		item.hidden = true;
		return;
	}

	public virtual void OnEnable()
	{
		wasDisabled = false;
		StartCoroutine(SlowUpdate());
	}

	public virtual System.Collections.IEnumerator SlowUpdate()
	{
		while (true)
		{
			yield return new WaitForSeconds(0.125f);
			_SlowUpdate();
		}
	}

	public virtual void _SlowUpdate()
	{
		if (unit == null)
		{
			return;
		}
		// The target is checked only when the owner already has the effect. ignoreEffect and
		// debuffsOnly are passed the same way to both checks.
		var mutualUnitHasIt = unit.HaveEffectOfType(damageType, ignoreEffect, debuffsOnly);
		var currentTarget = false;

		if (mutualUnitHasIt)
		{
			var targetTransform = unit.ta.combatTarget;

			if (targetTransform != null)
			{
				var targetUnit = targetTransform.GetComponent<CombatUnit>();

				if (targetUnit != null)
				{
					currentTarget = targetUnit.HaveEffectOfType(damageType, ignoreEffect, debuffsOnly);
				}
			}
		}

		if (mutualUnitHasIt && currentTarget)
		{


			// Each modifier is added only while its running value is zero, so repeated ticks in
			// the active state do not stack.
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

			item.hidden = false;
		}
		else
		{
			// Subtracting the running value rather than the configured one keeps td balanced even
			// if an amount changed while active.
			if (runningAmount != 0)
			{
				unit.td.ApplyDamageModifier(damageType, -runningAmount);
				runningAmount = 0f;
			}

			if (runningCritChanceAmount != 0)
			{
				unit.td.ApplyCritChanceModifier(damageType, -runningCritChanceAmount);
				runningCritChanceAmount = 0f;
			}

			if (runningCritDamageAmount != 0)
			{
				unit.td.ApplyCritDamageModifier(damageType, -runningCritDamageAmount);
				runningCritDamageAmount = 0f;
			}

			if (runningBonusAmount != 0)
			{
				unit.td.ApplyBonusDamageModifier(damageType, -runningBonusAmount);
				runningBonusAmount = 0f;
			}

			item.hidden = true;
		}
		return;
	}
}
