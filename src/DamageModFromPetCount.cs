/*
 * Scales damage, crit and bonus modifiers for one damage type by the number of active pets the
 * owning unit has. Every 0.25 seconds _SlowUpdate reads the pet count and shows it as the item's
 * stack. UpdateDamageModifier then swaps the previously applied totals for count times each
 * per-pet amount. When the unit uses a skill of the same damage type, OnEvent sets stopTime to the
 * end of that skill's lifetime, after which polling stops changing the modifiers.
 */
using UnityScript.Lang;
using UnityEngine;


[System.Serializable]
public class DamageModFromPetCount : MonoBehaviour
{
	public DamageType damageType;
	public double amount;

	public double critChanceAmount;
	public double critDamageAmount;

	public double bonusAmount;

	private double runningAmount;

	private double runningCritChanceAmount;

	private double runningCritDamageAmount;

	private double runningBonusAmount;

	private int count;

	public DamageModFromPetCount()  
	{
		
		amount = 0.05f;
	}

	private CombatUnit unit;

	private bool wasDisabled;

	private Item item;

	public virtual void Awake()
	{
		item = GetComponent<Item>();

		// Registers this object for UsedActionSkill events; OnEvent drops any not raised by the
		// bound unit or lacking a skill object.
		Zigfrak.Sub(ZigEvent.UsedActionSkill, gameObject);

		return;
	}

	public virtual void OnEvent(RegistrarEvent @event)
	{
		if (unit == null)
		{
			return;
		}
		if (@event.obj1 != unit.gameObject || @event.obj2 == null || @event.eventName != ZigEvent.UsedActionSkill)
		{
			return;
		}
		var action = @event.obj2.GetComponent<Skill>();

		if (action == null || action.effect.GetDamageType() != damageType)
		{
			return;
		}

		// The next poll inside the window overwrites this count from activePets.
		count = 0;
		stopTime = Time.time + action.effect.timeToLive;

		return;
	}

	private float stopTime;

	/// <summary>
	/// Removes the old totals before adding the new ones, so the change is net. For example, 3 pets
	/// at 0.05 apply 0.15; dropping to 1 pet subtracts 0.15 and adds 0.05.
	/// </summary>
	public virtual void UpdateDamageModifier()
	{
		unit.td.ApplyDamageModifier(damageType, -runningAmount);
		unit.td.ApplyCritChanceModifier(damageType, -runningCritChanceAmount);
		unit.td.ApplyCritDamageModifier(damageType, -runningCritDamageAmount);
		unit.td.ApplyBonusDamageModifier(damageType, -runningBonusAmount);
		runningAmount = count * amount;
		runningCritChanceAmount = count * critChanceAmount;
		runningCritDamageAmount = count * critDamageAmount;
		runningBonusAmount = count * bonusAmount;
		unit.td.ApplyDamageModifier(damageType, runningAmount);
		unit.td.ApplyCritChanceModifier(damageType, runningCritChanceAmount);
		unit.td.ApplyCritDamageModifier(damageType, runningCritDamageAmount);
		unit.td.ApplyBonusDamageModifier(damageType, runningBonusAmount);
		return;
	}

	public virtual void ApplyToUnit(CombatUnit _unit)
	{
		wasDisabled = false;
		unit = _unit;
		return;
	}

	public virtual void OnDisable()
	{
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
			yield return new WaitForSeconds(0.25f);
			_SlowUpdate();
		}
	}

	public virtual void _SlowUpdate()
	{
		if (unit == null)
		{
			return;
		}
		if (unit.petController == null)
		{
			return;
		}
		// Polling proceeds while stopTime is 0, meaning no matching skill yet, or while Time.time
		// has not passed stopTime. After that, the last applied totals stay until disable.
		if (stopTime != 0 && !(Time.time <= stopTime))
		{
			return;
		}
		count = unit.petController.activePets.Count;
		item.hidden = count == 0;
		item.stackIndex = count;
		UpdateDamageModifier();
		return;
	}
}
