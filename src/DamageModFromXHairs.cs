/*
 * Gives the owning unit damage, crit chance and crit damage modifiers for one damage type. The
 * bonus applies while the unit that TargetAcquireUI reports as lowestCenterTarget carries an
 * effect of that type. OnEnable starts a coroutine that checks every 0.125 seconds. The running
 * fields record what is applied, so the off branch and OnDisable subtract exactly that.
 */
using UnityScript.Lang;
using UnityEngine;


[System.Serializable]
public class DamageModFromXHairs : MonoBehaviour
{
	public DamageType damageType;
	public double amount;

	public double critChanceAmount;
	public double critDamageAmount;

	private double runningAmount;

	private double runningCritChanceAmount;

	private double runningCritDamageAmount;

	public ParticleSystem particles;

	/// <summary>
	/// No defaults are set, so all amounts start at 0 unless configured on the component.
	/// </summary>
	public DamageModFromXHairs() 
	{
	}

	private CombatUnit unit;

	private bool wasDisabled;

	private Item item;

	public virtual void Awake()
	{
		item = GetComponent<Item>();
	}

	public virtual void ApplyToUnit(CombatUnit _unit)
	{
		wasDisabled = false;
		unit = _unit;
		return;
	}

	public virtual void OnDisable()
	{
		// An early return here leaves the running values and wasDisabled untouched, so a later
		// disable with a bound unit and td still removes them.
		if (wasDisabled || unit == null || unit.td == null)
		{
			return;
		}
		wasDisabled = true;
		unit.td.ApplyDamageModifier(damageType, -runningAmount);
		unit.td.ApplyCritChanceModifier(damageType, -runningCritChanceAmount);
		unit.td.ApplyCritDamageModifier(damageType, -runningCritDamageAmount);
		runningAmount = 0f;
		runningCritChanceAmount = 0f;
		runningCritDamageAmount = 0f;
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
		var isXHair = false;

		// Only this shared UI target is examined, not the owner's combat target.
		var lowestCenter = TargetAcquireUI.lowestCenterTarget;

		if (lowestCenter != null)
		{
			var lowestUnit = lowestCenter.GetComponent<CombatUnit>();

			if (lowestUnit != null)
			{
				isXHair = lowestUnit.HaveEffectOfType(damageType);
			}
		}

		if (isXHair)
		{

			// Each modifier is added once per activation; the zero check prevents stacking across
			// ticks.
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

			item.hidden = false;
		}
		else
		{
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

			item.hidden = true;
		}
		return;
	}
}
