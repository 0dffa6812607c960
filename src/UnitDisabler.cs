/*
 * Polls every 0.125 s whether the unit's TakeDamage reports it disabled. On each change it
 * switches off or restores guidance, autopilot, gunners and the rotation lock. isDisabled holds
 * the last applied state, so each switch runs once per transition. The gunner list is rebuilt from
 * the inventory's weapon ports on Awake, on every EquippedItem event and on every poll.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

[Serializable]
public class UnitDisabler : MonoBehaviour
{
	private CombatUnit unit;

	private TakeDamage takeDamage;

	private Guidance guidance;

	private Autopilot autopilot;

	private VectorThrust vectorThrust;

	private List<Gunner> gunners;

	private Dock dock;

	private Rigidbody _rigidbody;

	private bool isDisabled;

	public UnitDisabler()
	{
	}

	public virtual void Awake()
	{
		this._rigidbody = this.GetComponent<Rigidbody>();
		this.unit = (CombatUnit)this.GetComponent(typeof(CombatUnit));
		// Without a CombatUnit the cached references stay unset, and the poll returns early every
		// time.
		if (!this.unit)
		{
			return;
		}
		this.takeDamage = this.unit.td;
		this.guidance = this.unit.guidance;
		this.vectorThrust = this.unit.thrust;
		this.dock = this.unit.dock;
		Refresh();
	}

	public virtual void OnEvent(RegistrarEvent @event)
	{
		if (@event.eventName == ZigEvent.EquippedItem)
		{
			Refresh();
		}
	}

	public virtual void Refresh()
	{
		// If the inventory is not ready, the previous gunner list is kept unchanged.
		if (!this.unit || !this.unit.inventory || this.unit.inventory.weaponPorts == null)
		{
			return;
		}
		if (!this.autopilot)
		{
			this.autopilot = this.unit.autopilot;
		}
		if (this.gunners != null)
		{
			this.gunners.Clear();
		}
		else
		{
			this.gunners = new List<Gunner>();
		}
		int num = 0;
		Component[] componentArray = this.unit.inventory.weaponPorts;
		int length = (int)componentArray.Length;
		while (num < length)
		{
			WeaponPort weaponPort = (WeaponPort)componentArray[num];
			// Empty ports and port instances without a Gunner are skipped.
			if (!weaponPort.instance)
			{
				num = num + 1;
			}
			else
			{
				Gunner gunner = (Gunner)weaponPort.instance.GetComponent(typeof(Gunner));
				if (!gunner)
				{
					num = num + 1;
				}
				else
				{
					this.gunners.Add(gunner);
					num = num + 1;
				}
			}
		}
	}

	public virtual void OnEnable()
	{
		StartCoroutine(SlowUpdate());
		return;
	}

	private IEnumerator SlowUpdate()
	{
		do
		{
			yield return new WaitForSeconds(0.125f);
			_SlowUpdate();
		}
		while (true);
	}

	private void _SlowUpdate()
	{
		if (!this.unit || !this.unit.gameObject.activeInHierarchy)
		{
			return;
		}
		bool unitDisabled = this.takeDamage.IsUnitDisabled();
		Refresh();
		if (unitDisabled && !this.isDisabled)
		{
			DisableUnit(true);
			this.enabled = true;
		}
		if (!unitDisabled && this.isDisabled)
		{
			// A docked slave in symbiosis only gets thrust and guns back. Its guidance stays off
			// and no message is shown.
			if (this.dock != null && this.dock.isSlave && this.dock.dockingState == DockingState.Symbiosis)
			{
				EnableAsSlave();
			}
			else
			{
				EnableUnit();
			}
		}
	}

	public virtual void DisableUnit(bool withMessage)
	{
		if (this.guidance)
		{
			this.guidance.enabled = false;
		}
		if (this.autopilot)
		{
			this.autopilot.engaged = false;
		}
		// Stations keep their guns firing and their rotation frozen while disabled.
		if ((!this.dock || !this.dock.isStation) && this.gunners != null)
		{
			foreach (Gunner gunner in this.gunners)
			{
				if (!gunner)
				{
					continue;
				}
				gunner.enabled = false;
			}
		}
		if ((!this.dock || !this.dock.isStation) && this._rigidbody)
		{
			// Unfreezing rotation lets physics spin the disabled body.
			this._rigidbody.freezeRotation = false;
		}
		this.isDisabled = true;
		if (Zigfrak.IsPlayerDelegate(this.transform))
		{
			if (withMessage)
			{
				// Being docked also counts as disabled, so the player sees a docking message with
				// a black flash instead of the red damage warning.
				if (this.dock && this.dock.dockingState == DockingState.Docked)
				{
					if (Fader.current != null)
					{
						Fader.current.FlashColor(Color.black);
					}
					SubtitleConsole.Write("Docked with " + this.dock.targetDock.name, Zigfrak.game.cyan);
				}
				else
				{
					if (Fader.current != null)
					{
						Fader.current.FlashColor(Zigfrak.game.red);
					}
					SubtitleConsole.Write("Your ship has been disabled", Zigfrak.game.red);
				}
			}
		}
		// Every component on this object and its children gets Disengage, and none is required to
		// handle it.
		this.gameObject.BroadcastMessage("Disengage", SendMessageOptions.DontRequireReceiver);
	}

	public virtual void EnableUnit()
	{
		this.Refresh();
		// Any docking in progress, other than symbiosis, is cancelled when systems come back.
		if (this.dock && this.dock.dockingState != DockingState.None && this.dock.dockingState != DockingState.Symbiosis)
		{
			this.dock.Nevermind();
		}
		if (this.autopilot)
		{
			// The player keeps manual control, and AI units resume autopilot.
			if (Zigfrak.IsPlayerDelegate(this.transform))
			{
				this.autopilot.engaged = false;
			}
			else
			{
				this.autopilot.engaged = true;
			}
		}
		if (this.guidance)
		{
			this.guidance.enabled = true;
		}
		if (this.vectorThrust)
		{
			this.vectorThrust.enabled = true;
		}
		if (this.gunners != null)
		{
			foreach (Gunner gunner in this.gunners)
			{
				if (!gunner)
				{
					continue;
				}
				gunner.enabled = true;
			}
		}
		TargetAcquire component = (TargetAcquire)this.GetComponent(typeof(TargetAcquire));
		// The unit can be targeted again once it is back online.
		component.targetable = true;
		if (this._rigidbody)
		{
			this._rigidbody.freezeRotation = true;
		}
		this.isDisabled = false;
		if (Zigfrak.game && Zigfrak.IsPlayerDelegate(this.transform))
		{
			SubtitleConsole.Write("Ship systems back online", Zigfrak.game.green);
		}
	}

	/// <summary>
	/// Brings a symbiotic slave back without guidance, and with autopilot off unless it is the
	/// player's ship. Rotation, targetability and messages are left as they are.
	/// </summary>
	public virtual void EnableAsSlave()
	{
		this.Refresh();
		if (this.guidance)
		{
			this.guidance.enabled = false;
		}
		if (this.autopilot && !Zigfrak.IsPlayerDelegate(this.transform))
		{
			this.autopilot.engaged = false;
		}
		if (this.vectorThrust)
		{
			this.vectorThrust.enabled = true;
		}
		if (this.gunners != null)
		{
			foreach (Gunner gunner in this.gunners)
			{
				if (!gunner)
				{
					continue;
				}
				gunner.enabled = true;
			}
		}
		this.isDisabled = false;
	}

	public virtual void Main()
	{
	}
}
