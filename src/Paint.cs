/*
 * Builds a crit bonus while the unit's combat target is also TargetAcquireUI.lowestCenterTarget,
 * and spends that bonus on the owner's next crit. A 0.05 second loop raises item.stackIndex each
 * tick, applies the crit chance bonus once, and recomputes the crit damage bonus from the stack;
 * losing the target clears both bonuses. A Crit event whose second object is the owner announces
 * the bonus, clears it and starts the cooldown, during which no stacking happens. The running
 * amounts record what was applied to the unit's TakeDamage so the same amounts can be subtracted
 * later.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class Paint : MonoBehaviour {
	private Beam beam;
	private double runningCritChanceAmount;
	private double runningCritDamageAmount;
	public DamageType damageType;
	public float chance;
	public double critChanceAmount;
	public double critDamageAmount;
	public Beam beamPrefab;
	public float cooldown = 2.5f;
	private float nextCrit;
	
	private CombatUnit unit;
	private bool wasDisabled;

	private Item item;
	
	public virtual void Awake(){
		item = GetComponent<Item>();
		Zigfrak.Sub(ZigEvent.Crit,gameObject);
		
		if(beamPrefab != null){
			beam = ((Beam)Instantiate(beamPrefab));
			beam.transform.parent = transform;
			beam.transform.localPosition = Vector3.zero;
			beam.transform.localRotation = Quaternion.identity;
		}
	}
	
	public virtual void OnEvent(RegistrarEvent e){
		if(Time.time < nextCrit) return;
		if(runningCritDamageAmount == 0) return;
		if(item.owner == null || e.obj1 == null || e.obj2 == null) return;
		if(e.eventName != ZigEvent.Crit) return;
		if(Random.value > chance) return;
		if(e.obj2 != item.owner.gameObject) return;
		
		CombatUnit u = e.obj1.GetComponent<CombatUnit>();
		if(u == null) return;
		if(damageType != DamageType.None && damageType != u.td.LastHitDamageType()) return;
		
		Color c = TakeDamage.DamageColor(damageType);
		CombatConsole.Write("Amp "+TargetAcquireUI.ShortNumber((float)(runningCritDamageAmount*100))+"%!",c,transform,TakeDamage.criticalHitStyle);
	
		ClearEffect();
		nextCrit = Time.time+cooldown;
	}
	
	public virtual void ApplyToUnit(CombatUnit _unit){
		wasDisabled = false;
		unit = _unit;
	}
	
	/// <summary>
	/// Removes any applied bonus and hides the item; wasDisabled stops a second disable from
	/// subtracting again until ApplyToUnit or OnEnable resets it.
	/// </summary>
	public virtual void OnDisable(){
		if(wasDisabled || unit == null || unit.td == null) return;
		wasDisabled = true;
		unit.td.ApplyCritChanceModifier(damageType,-runningCritChanceAmount);
		unit.td.ApplyCritDamageModifier(damageType,-runningCritDamageAmount);
		runningCritChanceAmount = 0;
		runningCritDamageAmount = 0;
		
		item.hidden = true;
		item.stackIndex = 0;
	}
	
	public virtual void OnEnable(){
		wasDisabled = false;
		StartCoroutine(SlowUpdate());
	}
	
	public virtual IEnumerator SlowUpdate () {
		while(true){
			yield return new WaitForSeconds(0.05f);
			_SlowUpdate();
		}
	}
	
	public virtual void _SlowUpdate(){
		if(unit == null) return;
		if(Time.time < nextCrit) return;
		
		Transform lct = TargetAcquireUI.lowestCenterTarget;
		if(lct != null && lct == unit.ta.combatTarget){
			// Each tick switches the beam target between the target and null.
			if(beam != null) beam.target = (beam.target != null ? null : lct);
			item.stackIndex++;
			if(item.stackIndex > 999) item.stackIndex = 999;
			if(runningCritChanceAmount == 0){
				unit.td.ApplyCritChanceModifier(damageType,critChanceAmount);
				runningCritChanceAmount = critChanceAmount;
			}
			
			// The previous crit damage bonus is removed before the new one is added, so only the
			// latest value stays applied; for example, critDamageAmount 5 with 20 stacks gives
			// 5*20*0.01 = 1.0.
			unit.td.ApplyCritDamageModifier(damageType,-runningCritDamageAmount);
			runningCritDamageAmount = critDamageAmount*item.stackIndex*.01f;
			unit.td.ApplyCritDamageModifier(damageType,runningCritDamageAmount);
			item.hidden = false;
		}else{
			ClearEffect();
		}
	}
	
	public virtual void ClearEffect(){
		if(beam != null) beam.target = null;
		item.stackIndex = 0;
		if(runningCritChanceAmount != 0){
			unit.td.ApplyCritChanceModifier(damageType,-runningCritChanceAmount);
			runningCritChanceAmount = 0;
		}
		
		if(runningCritDamageAmount != 0){
			unit.td.ApplyCritDamageModifier(damageType,-runningCritDamageAmount);
			runningCritDamageAmount = 0;
		}
		
		item.hidden = true;
	}
	
	public virtual void Main(){}
}
