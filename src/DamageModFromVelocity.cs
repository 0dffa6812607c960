/*
 * Builds a damage bonus while the unit's rigidbody moves fast and a penalty while it is slow. It
 * tracks this as a stack index in -100..100, checked once per second. The item shows the index as
 * stacks and is flagged as a debuff when the index is negative.
 */
using UnityScript.Lang;
using UnityEngine;


[System.Serializable]
public class DamageModFromVelocity : MonoBehaviour
{
	public float penaltySpeed;

	public float bonusSpeed;

	public DamageType damageType;

	public double maxAmount;

	public double minAmount;

	private double runningAmount;

	public ParticleSystem particles;

	public DamageModFromVelocity() 
	{
		
		penaltySpeed = 2500f;
		bonusSpeed = 7500f;
		maxAmount = 1.25f;
		minAmount = -0.5f;
	}

	private CombatUnit unit;

	private bool wasDisabled;

	private Item item;

	private float nextDisable;

	private int index;

	public virtual void Awake()
	{
		item = GetComponent<Item>();

		return;
	}

	public virtual void ApplyToUnit(CombatUnit _unit)
	{
		index = 0;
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
		runningAmount = 0f;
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
			yield return new WaitForSeconds(1f);
			_SlowUpdate();
		}
	}

	public virtual void _SlowUpdate()
	{
		if (unit == null)
		{
			return;
		}
		var magnitude = unit.GetComponent<Rigidbody>().velocity.magnitude;

		// At or above penaltySpeed, a negative index snaps to 0; otherwise it grows by whole
		// multiples of bonusSpeed. A speed of 8000 adds 1 per second, while 5000 adds nothing.
		// Below penaltySpeed the index drops by 10 each second.
		if (magnitude >= penaltySpeed)
		{
			if (index < 0)
			{
				index = 0;
			}
			else
			{
				index += (int) (magnitude / bonusSpeed);
			}
		}
		else
		{
			index -= 10;
		}
		index = Mathf.Clamp(index, -100, 100);
		if (index == 0)
		{
			item.stackIndex = index;
			item.hidden = true;
			item.isDebuff = false;
		}
		else if (index < 0)
		{
			item.stackIndex = -index;
			item.hidden = false;
			item.isDebuff = true;
		}
		else if (index > 0)
		{
			item.stackIndex = index;
			item.hidden = false;
			item.isDebuff = false;
		}
		// Treats stacks as a percentage of the range. +100 stacks gives 100 * 1.25 * 0.01 = 1.25,
		// and -100 gives 100 * -0.5 * 0.01 = -0.5.
		var amount = !item.isDebuff ? item.stackIndex * maxAmount * 0.01f : item.stackIndex * minAmount * 0.01f;

		// Always swaps old for new, so the total follows the index, including back to zero.
		unit.td.ApplyDamageModifier(damageType, -runningAmount);
		unit.td.ApplyDamageModifier(damageType, amount);
		runningAmount = amount;
		return;
	}
}
