using System;
using UnityEngine;

/// <summary>
/// A powerup effect that multiplies its unit's weapon damage (and with berserk, makes it berserk)
/// for the effect's time to live (SmartPowerup applies it). Only one weapon powerup stays active on
/// a unit.
/// </summary>
[Serializable]
public class WeaponPowerup : MonoBehaviour
{
	public float multiplier = 1;
	public bool berserk;
}
