/*
 * Switches a unit's Gunner children, inactive ones included, between three modes. Player mode aims
 * at the player's target, single-AI mode uses the unit's own TargetAcquire, and siege mode gives
 * each gun its own TargetAcquire. Only gunners whose port class matches are changed, and
 * WeaponPortClass.None matches every gunner. Each method returns false without changing anything
 * when it cannot apply.
 */
using System;
using UnityEngine;

[Serializable]
public class TargetToggler : MonoBehaviour
{
	public GunnerState gunnerState;

	public TargetToggler()
	{
	}

	public virtual bool SetGunsToPlayer(WeaponPortClass portClass)
	{
		// Only the player's own ship can hand its guns to the player. Its auto-acquire is turned
		// off so that targeting follows the player.
		if (this.transform == Zigfrak.player)
		{
			Zigfrak.playerTA.autoAcquire = false;
			this.gunnerState = GunnerState.Player;
			int num = 0;
			Gunner[] componentsInChildren = this.GetComponentsInChildren<Gunner>(true);
			int length = (int)componentsInChildren.Length;
			while (num < length)
			{
				Gunner gunner = componentsInChildren[num];
				if (portClass == WeaponPortClass.None || gunner.port.portClass == portClass)
				{
					gunner.parentTA = Zigfrak.playerTA;
					gunner.autofire = false;
					gunner.gunnerState = GunnerState.Player;
				}
				num = num + 1;
			}
			return true;
		}
		return false;
	}

	public virtual bool SetGunsToSingleAI(WeaponPortClass portClass)
	{
		TargetAcquire component = (TargetAcquire)this.transform.GetComponent(typeof(TargetAcquire));
		if (!component)
		{
			return false;
		}
		this.gunnerState = GunnerState.Single;
		component.autoAcquire = true;
		// All matching guns share the unit's TargetAcquire and fire automatically with prediction.
		component.useDealerTarget = true;
		int num1 = 0;
		Gunner[] gunnerArray = this.GetComponentsInChildren<Gunner>(true);
		int length1 = (int)gunnerArray.Length;
		while (num1 < length1)
		{
			Gunner gunner = gunnerArray[num1];
			if (portClass == WeaponPortClass.None || gunner.port.portClass == portClass)
			{
				gunner.parentTA = component;
				gunner.autofire = true;
				gunner.gunnerState = GunnerState.Single;
				gunner.predict = true;
			}
			num1 = num1 + 1;
		}
		return true;
	}

	public virtual bool SetGunsToSiegeAI(WeaponPortClass portClass)
	{
		TargetAcquire component = (TargetAcquire)this.transform.GetComponent(typeof(TargetAcquire));
		if (!component)
		{
			return false;
		}
		this.gunnerState = GunnerState.Siege;
		int num = 0;
		Gunner[] componentsInChildren = this.GetComponentsInChildren<Gunner>(true);
		int length = (int)componentsInChildren.Length;
		while (num < length)
		{
			Gunner gunner = componentsInChildren[num];
			if (!gunner.port)
			{
				Debug.LogWarning(string.Concat("WTF No port for ", gunner.name));
			}
			if (portClass == WeaponPortClass.None || gunner.port.portClass == portClass)
			{
				gunner.predict = true;
				gunner.autofire = true;
				// Each gun gets its own TargetAcquire, added if missing, so that guns can pick
				// separate targets by angle. Faction and dummy, imposter and station flags are
				// copied from the unit so that each gun judges friend and foe the same way.
				TargetAcquire targetAcquire = (TargetAcquire)gunner.GetComponent(typeof(TargetAcquire));
				if (!targetAcquire)
				{
					targetAcquire = (TargetAcquire)gunner.gameObject.AddComponent(typeof(TargetAcquire));
				}
				targetAcquire.faction = component.faction;
				targetAcquire.isDummy = component.isDummy;
				targetAcquire.isImposter = component.isImposter;
				targetAcquire.isStation = component.isStation;
				targetAcquire.targetPref = TargetPref.Angle;
				targetAcquire.autoAcquire = true;
				targetAcquire.useDealerTarget = false;
				targetAcquire.shortAttentionSpan = true;
				gunner.parentTA = targetAcquire;
				gunner.gunnerState = GunnerState.Siege;
			}
			num = num + 1;
		}
		return true;
	}

	public virtual void Main()
	{
	}
}
