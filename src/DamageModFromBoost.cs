/*
 * Converts the unit's thrust overheat into a temporary damage modifier for one damage type. A
 * coroutine started in OnEnable polls every 0.125 seconds, but only once ApplyToUnit has set the
 * unit. runningAmount holds the value currently applied, so each tick subtracts it before adding
 * the new one, and OnDisable withdraws it.
 */
using UnityEngine;
using System.Collections;

public class DamageModFromBoost : MonoBehaviour {

  public DamageType damageType;
  public double maxAmount = 1.25;
  public ParticleSystem particles;

  private double runningAmount = 0;
  private CombatUnit unit;
  private bool wasDisabled;
  private Item item;
  private float nextDisable = 0;

  public void Awake() {
    item = GetComponent<Item>();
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
    var v = unit.thrust;
    if(particles != null) {
      // Emission only starts above 25% overheat: an overheatAmount of 0.75 gives (0.75 - 0.25) *
      // 500 = 250.
      particles.emissionRate = Mathf.Clamp01(v.overheatAmount-0.25f)*500;
    }
    // While the overheat timer runs, td is disabled for 5 seconds, at most once every 10 seconds,
    // and this branch returns before the modifier is touched.
    if(v.overheatTimer != 0 && Time.time > nextDisable) {
      nextDisable = Time.time + 10f;
      unit.td.Disable(5f);
      item.hidden = true;
      item.isDebuff = false;
      return;
    }
    if(v.overheatAmount > 0.25f && v.overheatTimer == 0) {
      // With the default maxAmount, an overheat of 0.8 gives 0.8 * 1.25 = 1.0.
      double amount = v.overheatAmount*maxAmount;
      unit.td.ApplyDamageModifier(damageType, -runningAmount);
      unit.td.ApplyDamageModifier(damageType, amount);
      runningAmount = amount;
      item.hidden = false;
      item.isDebuff = false;
    }else {
      if(runningAmount != 0) {
        unit.td.ApplyDamageModifier(damageType, -runningAmount);
        runningAmount = 0;
      }
      item.hidden = true;
      item.isDebuff = false;
    }
  }

  public void ApplyToUnit(CombatUnit _unit) {
    wasDisabled = false;
    unit = _unit;
  }

  public void OnDisable() {
    // wasDisabled stops the modifier being subtracted twice; ApplyToUnit and OnEnable clear it.
    if(wasDisabled || unit == null || unit.td == null) return;
    wasDisabled = true;
    unit.td.ApplyDamageModifier(damageType, -runningAmount);
    runningAmount = 0;
    item.hidden = true;
  }

}
