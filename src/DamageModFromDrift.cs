/*
 * When the unit moves at a speed of 7500 or more and its velocity points away from its facing,
 * this grants damage, crit chance and crit damage modifiers for one damage type that grow with a
 * gradient between 0 and 1. A 0.125-second coroutine started in OnEnable recomputes them once
 * ApplyToUnit has set the unit, replacing the running values applied before. ClearAmounts
 * withdraws them whenever either condition fails.
 */
using UnityEngine;
using System.Collections;

public class DamageModFromDrift : MonoBehaviour {

  public DamageType damageType;
  public double maxAmount;
  public double maxCritChanceAmount;
  public double maxCritDamageAmount;
  public ParticleSystem particles;

  private double runningAmount = 0;
  private double runningCritChanceAmount = 0;
  private double runningCritDamageAmount = 0;
  private CombatUnit unit;
  private bool wasDisabled;
  private Item item;
  private float gradient;

  public void Awake() {
    item = GetComponent<Item>();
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
    runningAmount = 0;
    runningCritChanceAmount = 0;
    runningCritDamageAmount = 0;
    item.hidden = true;
  }

  public void OnEnable() {
    wasDisabled = false;
    StartCoroutine(SlowUpdate());
  }
  
  public IEnumerator SlowUpdate() {
    while(true) {
      yield return new WaitForSeconds(0.125f);
      _SlowUpdate();
    }
  }

  public void _SlowUpdate() {
    if(unit == null) return;
    if(particles != null) {
      // The emission uses the gradient from the previous tick, since it is set before the new
      // gradient is computed.
      particles.emissionRate = gradient*500;
    }
    float magnitude = unit.GetComponent<Rigidbody>().velocity.magnitude;
    if(magnitude < 7500) {
      ClearAmounts();
      return;
    }
    Vector3 vn0 = unit.GetComponent<Rigidbody>().velocity.normalized;
    Vector3 vn1 = unit.transform.forward;
    float dot = Vector3.Dot(vn0,vn1);
    // A dot product below 0.1 means the velocity is roughly sideways or backwards relative to the
    // facing.
    if(dot < 0.1f) {
      // gr0 measures direction and gr1 measures speed: with a dot of 0 and a speed of 11250, gr0 =
      // 0.5 and gr1 = 0.5, so the gradient is 0.5 and each modifier gets half its maximum.
      float gr0 = Mathf.Clamp01(1f-(dot+1f)/2f);
      float gr1 = Mathf.Clamp01((magnitude-7500f)/7500f);
      gradient = (gr0+gr1)/2f;
      float amount = (float)(maxAmount*gradient);
      unit.td.ApplyDamageModifier(damageType, -runningAmount);
      unit.td.ApplyDamageModifier(damageType, amount);
      runningAmount = amount;

      float amount2 = (float)(maxCritChanceAmount*gradient);
      unit.td.ApplyCritChanceModifier(damageType, -runningCritChanceAmount);
      unit.td.ApplyCritChanceModifier(damageType, amount2);
      runningCritChanceAmount = amount2;

      float amount3 = (float)(maxCritDamageAmount*gradient);
      unit.td.ApplyCritDamageModifier(damageType, -runningCritDamageAmount);
      unit.td.ApplyCritDamageModifier(damageType, amount3);
      runningCritDamageAmount = amount3;

      item.hidden = false;
    }else ClearAmounts();
  }

  /// <summary>
  /// Only nonzero running values are subtracted, so repeated calls below the speed threshold do
  /// nothing beyond resetting the gradient and hiding the item.
  /// </summary>
  public void ClearAmounts() {
    gradient = 0;
    if(runningAmount != 0) {
      unit.td.ApplyDamageModifier(damageType, -runningAmount);
      runningAmount = 0;
    }
    if(runningCritChanceAmount != 0) {
      unit.td.ApplyCritChanceModifier(damageType, -runningCritChanceAmount);
      runningCritChanceAmount = 0;
    }
    if(runningCritDamageAmount != 0) {
      unit.td.ApplyCritDamageModifier(damageType, -runningCritDamageAmount);
      runningCritDamageAmount = 0;
    }
    item.hidden = true;
  }

}
