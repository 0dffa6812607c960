using System;
using UnityEngine;

/// <summary>
/// A powerup effect that multiplies its unit's weapon damage (and with berserk, makes it berserk)
/// for the effect's time to live. Only one weapon powerup stays active on a unit.
/// </summary>
[Serializable]
public class WeaponPowerup : MonoBehaviour
{
	public float multiplier = 1;
	public bool berserk;

	/// <summary>
	/// Sent by Item.ApplyEffect when the effect lands on a unit.
	/// </summary>
	public virtual void ApplyToUnit(CombatUnit unit)
	{
		Item effect = GetComponent<Item>();
		if (unit && effect)
			unit.SetDamageMultiplier(multiplier, effect.timeToLive, berserk, effect);
	}
}
