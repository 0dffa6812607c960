/*
 * Adds a damage modifier for one type, scaled by the unit's shield or health fraction and
 * recomputed every 0.25 seconds. The running amount is swapped out on each tick and removed on
 * disable.
 */
using UnityScript.Lang;
using UnityEngine;


[System.Serializable]
public class DamageModFromStat : MonoBehaviour
{
	public bool useShield;

	public bool useDepletion;

	public DamageType damageType;

	public double maxAmount;

	private double runningAmount;

	public ParticleSystem particles;

	public float threshold;

	public DamageModFromStat() 
	{
		
		useShield = true;
		useDepletion = true;
		maxAmount = 0.25f;
		threshold = 0.5f;
	}

	private CombatUnit unit;

	private bool wasDisabled;

	private Item item;

	private float nextDisable;

	public virtual void Awake()
	{
		item = GetComponent<Item>();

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
		float health;

		health = default(float);
		// Yields a 0..1 fraction of shield or health; a zero maxShield gives 0 instead of dividing
		// by zero.
		if (useShield)
			if (unit.td.maxShield == 0)
				health = 0;
			else
				health = unit.td.shield / unit.td.maxShield;
		else
			health = unit.td.health / unit.td.maxHealth;
		// With useDepletion the bonus grows as the fraction falls. At threshold 0.5 and 30%
		// shield, 0.3 becomes 0.7, so the modifier is 0.7 * 0.25 = 0.175. Without useDepletion,
		// the raw fraction counts only at or above threshold.
		if (useDepletion)
			if (health <= threshold)
				health = 1f - health;
			else
				health = 0;
		else if (!(health >= threshold))
			health = 0;

		if (particles != null)
		{
			// Emission scales up to 500 at full strength.
			particles.emissionRate = Mathf.Clamp01(health) * 500f;
		}
		if (health != 0)
		{
			// The old value is removed before the new one is added, so the total tracks the latest
			// fraction instead of accumulating.
			unit.td.ApplyDamageModifier(damageType, -runningAmount);
			var amount = health * maxAmount;
			unit.td.ApplyDamageModifier(damageType, amount);
			runningAmount = amount;
			item.hidden = false;
		}
		else
		{
			if (runningAmount != 0)
			{
				unit.td.ApplyDamageModifier(damageType, -runningAmount);
				runningAmount = 0f;
			}

			item.hidden = true;
		}

		return;
	}
}
