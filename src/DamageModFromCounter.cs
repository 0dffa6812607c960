/*
 * Grants damage, crit chance, crit damage and bonus modifiers for one damage type in proportion to
 * the size of the CounterManager counter named by key, and shows that size as the item's stack
 * index. A coroutine started in OnEnable polls every 0.25 seconds once ApplyToUnit has set the
 * unit, and the unit must also have a pet controller. Each poll recomputes the modifiers by
 * removing the previous running values and applying new ones. Using an action skill of the same
 * damage type opens a window lasting that skill effect's timeToLive, and after it ends polling
 * changes nothing.
 */
using UnityEngine;
using System.Collections;

public class DamageModFromCounter : MonoBehaviour {

  public string key;
  public DamageType damageType;
  public double amount = 0.05f;
  public double critChanceAmount = 0;
  public double critDamageAmount = 0;
  public double bonusAmount = 0;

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
    // Only skills used by this unit count, and obj2 carries the skill's object.
    if(@event.obj1 == unit.gameObject && @event.obj2 != null && @event.eventName == ZigEvent.UsedActionSkill) {
      Skill skill = @event.obj2.GetComponent<Skill>();
      if(skill == null || skill.effect.GetDamageType() != damageType) return;
      this.count = 0;
      this.stopTime = Time.time + skill.effect.timeToLive;
    }
  }

  /// <summary>
  /// Subtracting the old running values before adding new ones keeps td's totals in step: with
  /// amount 0.05 and a count of 3, 0.15 is applied, and a later count of 1 first removes 0.15 and
  /// then adds 0.05.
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
    if(unit.petController == null) return;
    // A stopTime of zero means no skill has opened a window yet, so polling is unrestricted until
    // the first matching skill is used.
    if(stopTime != 0 && Time.time > stopTime) return;
    int cnt = 0;
    if(CounterManager.counters != null && CounterManager.counters.ContainsKey(key))
      cnt = CounterManager.counters[key].Count;
    item.hidden = cnt == 0;
    item.stackIndex = count = cnt;
    UpdateDamageModifier();
  }

}
