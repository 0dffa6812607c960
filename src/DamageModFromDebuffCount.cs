/*
 * Scales damage, crit chance, crit damage and bonus modifiers for one damage type by how many
 * timed effects sit on this item's owner, counting debuffs or buffs according to the debuffs flag.
 * OnEvent adds effects applied to the owner and removes expired ones, and a HashSet keeps each
 * effect counted once. Every change recalculates the modifiers through UpdateDamageModifier. A
 * 0.25-second coroutine prunes effects destroyed or deactivated without an expiry event and shows
 * the count as the stack index.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DamageModFromDebuffCount : MonoBehaviour {

  public DamageType damageType;
  public double amount = 0.05f;
  public double critChanceAmount = 0;
  public double critDamageAmount = 0;
  public double bonusAmount = 0;
  public bool debuffs = true;

  private double runningAmount = 0;
  private double runningCritChanceAmount = 0;
  private double runningCritDamageAmount = 0;
  private double runningBonusAmount = 0;
  private HashSet<Item> activeEffects = new HashSet<Item>();

  private CombatUnit unit;
  private bool wasDisabled;
  private Item item;

  public void Awake() {
    item = GetComponent<Item>();

    Zigfrak.Sub(ZigEvent.EffectApplied, gameObject);
    Zigfrak.Sub(ZigEvent.EffectExpired, gameObject);
  }

  public void OnEvent(RegistrarEvent @event) {
    if(unit == null) return;

    if(@event.obj1 != null && (@event.eventName == ZigEvent.EffectApplied || @event.eventName == ZigEvent.EffectExpired)) {
      Item other = @event.obj1.GetComponent<Item>();
      if(other == null) return;
      if(@event.eventName == ZigEvent.EffectApplied) {
        // Make sure it's a valid effect
        if(@event.obj2 == null || this.item.owner == null) return;
        // obj2 is the effect's target, and only effects landing on the transform that owns this
        // item count.
        if(@event.obj2.transform != this.item.owner) return;
        AddEffect(other);
      }else RemoveEffect(other);
    }
  }

  public void UpdateDamageModifier() {
    unit.td.ApplyDamageModifier(damageType, -runningAmount);
    unit.td.ApplyCritChanceModifier(damageType, -runningCritChanceAmount);
    unit.td.ApplyCritDamageModifier(damageType, -runningCritDamageAmount);
    unit.td.ApplyBonusDamageModifier(damageType, -runningBonusAmount);
    // Values scale linearly with the set size: three tracked effects at amount 0.05 give 0.15.
    runningAmount = activeEffects.Count*amount;
    runningCritChanceAmount = activeEffects.Count*critChanceAmount;
    runningCritDamageAmount = activeEffects.Count*critDamageAmount;
    runningBonusAmount = activeEffects.Count*bonusAmount;
    unit.td.ApplyDamageModifier(damageType, runningAmount);
    unit.td.ApplyCritChanceModifier(damageType, runningCritChanceAmount);
    unit.td.ApplyCritDamageModifier(damageType, runningCritDamageAmount);
    unit.td.ApplyBonusDamageModifier(damageType, runningBonusAmount);
  }

  public void AddEffect(Item effect) {
    // Effects of the other kind, and untimed effects with a timeToLive of zero, are not counted.
    if(effect.isDebuff != debuffs || effect.timeToLive == 0) return;
    if(!activeEffects.Contains(effect)) {
      activeEffects.Add(effect);
      UpdateDamageModifier();
    }
  }
  /// <summary>
  /// Removing an untracked effect, such as one expiring on another unit, changes nothing, which is
  /// why expiry events need no owner check.
  /// </summary>
  public void RemoveEffect(Item effect) {
    if(activeEffects.Contains(effect)) {
      activeEffects.Remove(effect);
      UpdateDamageModifier();
    }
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
    // After clearing, effects that are still active are counted again only when new applied events
    // arrive.
    activeEffects.Clear();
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
    // Removals are collected first because a HashSet cannot be modified while it is being
    // enumerated.
    HashSet<Item> toRemove = new HashSet<Item>();
    foreach(Item effect in activeEffects) {
      // A destroyed Unity object compares equal to null, so this also catches effects that
      // vanished without an expiry event.
      if(effect != null && effect.gameObject.activeInHierarchy) {
        continue;
      }
      toRemove.Add(effect);
    }
    foreach(Item effect in toRemove) {
      RemoveEffect(effect);
    }
    int cnt = activeEffects.Count;
    item.hidden = cnt == 0;
    item.stackIndex = cnt;
  }

}
