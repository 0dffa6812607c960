/*
 * Counts the live targets of one faction every 0.25 seconds and turns that count into modifiers.
 * stopTime starts at zero, so nothing is counted until this unit uses an action skill of the
 * matching damage type. That skill opens a window lasting the skill effect's timeToLive. Each
 * recount replaces the previously applied running values through UpdateDamageModifier, and
 * OnDisable withdraws them.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Scales damage, crit and bonus modifiers by the number of units of a faction, shown as the item's
/// stack index.
/// </summary>
public class DamageModFromFactionCount : MonoBehaviour {

  public DamageType damageType;
  public Faction faction;
  public bool ignoreProjectiles = true;
  public double amount = 0.05f;
  public double critChanceAmount = 0;
  public double critDamageAmount = 0;
  public double bonusAmount = 0;
  public bool debuffs = true;

  private double runningAmount = 0;
  private double runningCritChanceAmount = 0;
  private double runningCritDamageAmount = 0;
  private double runningBonusAmount = 0;
  private int count;
  private CombatUnit unit;
  private bool wasDisabled;
  private Item item;
  private float stopTime;

  public void Awake() {
    item = GetComponent<Item>();
    Zigfrak.Sub(ZigEvent.UsedActionSkill, gameObject);
  }

  public void OnEvent(RegistrarEvent @event) {
    if(unit == null) return;
    if(@event.obj1 == unit.gameObject && @event.obj2 != null && @event.eventName == ZigEvent.UsedActionSkill) {
      Skill skill = @event.obj2.GetComponent<Skill>();
      if(skill == null || skill.effect.GetDamageType() != damageType) return;
      // The next poll inside the window recounts, so this reset lasts at most one tick.
      this.count = 0;
      this.stopTime = Time.time + skill.effect.timeToLive;
    }
  }

  /// <summary>
  /// With a count of 4 and amount 0.05, td gets 0.2 after the previous running value is subtracted,
  /// so the old value is not left on td.
  /// </summary>
  public void UpdateDamageModifier() {
    unit.td.ApplyDamageModifier(damageType, -runningAmount);
    unit.td.ApplyCritChanceModifier(damageType, -runningCritChanceAmount);
    unit.td.ApplyCritDamageModifier(damageType, -runningCritDamageAmount);
    unit.td.ApplyBonusDamageModifier(damageType, -runningBonusAmount);
    runningAmount = count*amount;
    runningCritChanceAmount = count*critChanceAmount;
    runningCritDamageAmount = count*critDamageAmount;
    runningBonusAmount = count*bonusAmount;
    unit.td.ApplyDamageModifier(damageType, runningAmount);
    unit.td.ApplyCritChanceModifier(damageType, runningCritChanceAmount);
    unit.td.ApplyCritDamageModifier(damageType, runningCritDamageAmount);
    unit.td.ApplyBonusDamageModifier(damageType, runningBonusAmount);
  }

  public void ApplyToUnit(CombatUnit _unit) {
    wasDisabled = false;
    unit = _unit;
  }

  public void OnDisable() {
    if(wasDisabled || unit == null || unit.td == null) return;
    wasDisabled = true;
    unit.td.ApplyDamageModifier(damageType, -runningAmount);
    unit.td.ApplyCritChanceModifier(damageType, -runningCritChanceAmount);
    unit.td.ApplyCritDamageModifier(damageType, -runningCritDamageAmount);
    unit.td.ApplyBonusDamageModifier(damageType, -runningBonusAmount);
    runningAmount = 0;
    runningCritChanceAmount = 0;
    runningCritDamageAmount = 0;
    runningBonusAmount = 0;
    item.hidden = true;
  }

  public void OnEnable() {
    wasDisabled = false;
    StartCoroutine(SlowUpdate());
  }
  
  public IEnumerator SlowUpdate() {
    while(true) {
      yield return new WaitForSeconds(0.25f);
      _SlowUpdate();
    }
  }

  public void _SlowUpdate() {
    if(unit == null) return;
    // Once the window ends, polling stops and the last applied values stay on the unit until the
    // next window or OnDisable.
    if(Time.time > stopTime) return;
    this.count = 0;
    foreach(TargetAcquire ta in TargetAcquire.allTargets) {
      if(ta == null) continue;
      if(ta.faction != faction) continue;
      // When ignoreProjectiles is set, objects parented under the projectiles container are
      // skipped.
      if(ignoreProjectiles && ta.transform.parent == Gunner.projectiles) continue;
      this.count++;
    }
    item.hidden = count == 0;
    item.stackIndex = count;
    UpdateDamageModifier();
  }

}
