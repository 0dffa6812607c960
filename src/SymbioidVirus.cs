/*
 * Every 2.5 seconds while enabled, infects the non-player unit that owns this item. The first pass
 * switches its faction, applies the optional mutator and, if it is docked as a slave, puts it in
 * symbiosis with its master. Later passes keep it fighting for the virus faction. The static
 * controller and dockingTarget are shared by all instances, so one infected unit becomes
 * controller and hunts disabled units through FindDisabledUnit. ResetStates clears added so the
 * infection is applied again.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class SymbioidVirus : MonoBehaviour
{
	private Item item;
	public Faction faction = Faction.Symbioid;
	public Color color;
	public bool useController = true;
	public bool useSymbiosis = true;
	public UnitMutator applyMutator;
	/// <summary>
	/// Marks that the one-time infection has run; it is cleared when the unit's faction no longer
	/// matches, which makes the next pass infect it again.
	/// </summary>
	private bool added;
	[System.NonSerialized]
	public static TargetAcquire controller;
	[System.NonSerialized]
	public static CombatUnit dockingTarget;
	
	public virtual void Awake()
	{
		item = GetComponent<Item>();
	}
	
	public virtual void ResetStates()
	{
		added = false;
	}
	
	public virtual void OnEnable()
	{
		StartCoroutine(SlowUpdate());
	}
	
	private IEnumerator SlowUpdate()
	{
		while (true) {
			yield return new WaitForSeconds(2.5f);
			// Waiting on the inner coroutine keeps passes from overlapping, since FindDisabledUnit
			// can span several frames.
			yield return StartCoroutine(_SlowUpdate());
		}
	}
	
	private IEnumerator _SlowUpdate()
	{
		if (item.owner == null || item.owner == Zigfrak.player) yield break;
		CombatUnit unit = item.owner.GetComponent<CombatUnit>();
		if (unit == null || !unit.gameObject.activeInHierarchy) yield break;
		if (added && unit.ta.faction != faction) added = false;
		if (added) {
			// With no active controller, this unit takes over and breaks off any dock, undocking
			// its master if it is the slave.
			if (useController && (controller == null || !controller.gameObject.activeInHierarchy)) {
				controller = unit.ta;
				if (unit.dock.targetDock) {
					if (unit.dock.isSlave) unit.dock.targetDock.SetUndocked();
					else unit.dock.SetUndocked();
				}
			}
			// A docking target is dropped once it is inactive or no longer disabled, so the
			// controller searches again.
			if (dockingTarget != null && (!dockingTarget.gameObject.activeInHierarchy || !dockingTarget.td.IsUnitDisabled()))
				dockingTarget = null;
			if (useController && controller == unit.ta && dockingTarget == null)
				yield return StartCoroutine(FindDisabledUnit());
			// Steer toward the docking target only when not already targeting it and not docking;
			// otherwise resume combat with damage credited to the controller or the dock master.
			if (dockingTarget && dockingTarget.transform != unit.ta.target && unit.dock.dockingState == DockingState.None) {
				unit.ta.targetPref = TargetPref.None;
				unit.ta.SetTarget(dockingTarget.transform);
			} else {
				if (useController) {
					unit.td.dealerTD = controller.GetComponent<TakeDamage>();
					unit.td.dealerTA = controller;
					unit.td.dealer = controller.transform;
				} else if (unit.dock.targetDock && unit.dock.isSlave) {
					unit.td.dealerTD = unit.dock.targetDock.GetComponent<TakeDamage>();
					unit.td.dealerTA = unit.dock.targetDock.GetComponent<TargetAcquire>();
					unit.td.dealer = unit.dock.targetDock.transform;
				}
				unit.ta.targetPref = TargetPref.Health;
				unit.ta.autoAcquire = true;
				if (useController && controller.transform == item.owner) {
					unit.ta.targetType = TargetType.Hostile;
					unit.ta.useDealerTarget = false;
				}
			}
			yield break;
		}
		// A slave copies its master's renderer materials, so it takes on the master's look.
		if (unit.dock && unit.dock.isSlave && unit.dock.targetDock) {
			StatusConsole.Write(unit.dock.targetDock.name + " infects " + unit.name + " with", color, item);
			unit.GetComponent<Renderer>().materials = unit.dock.targetDock.GetComponent<Renderer>().materials;
			Pulsate myPulsate = unit.GetComponent<Pulsate>();
			if (myPulsate) {
				Pulsate theirPulsate = unit.GetComponent<Pulsate>();
				if (theirPulsate) theirPulsate.originalColor = myPulsate.originalColor;
			}
		} else {
			StatusConsole.Write(unit.name + " becomes infected by", color, item);
		}
		if (unit.ta.faction != faction) {
			unit.SetFaction((int)faction);
			unit.name = "Infected " + unit.name;
		}
		if (applyMutator != null) unit.Mutate(applyMutator);
		if (useSymbiosis && unit.dock.targetDock && unit.dock.isSlave) {
			// If the master is the controller, the slave is enabled and released from the dock
			// instead of entering symbiosis.
			if (useController && unit.dock.targetDock && controller != null && controller.transform == unit.dock.targetDock.transform) {
				unit.disabler.EnableUnit();
				unit.dock.targetDock.SetUndocked();
			} else {
				unit.dock.dockingState = DockingState.Symbiosis;
				unit.disabler.EnableAsSlave();
				CombatUnit master = unit.dock.targetDock.GetComponent<CombatUnit>();
				master.dock.dockingState = DockingState.Symbiosis;
				master.disabler.EnableUnit();
				Symbiosis.ApplyEffect(unit.inventory, master);
				if (master == Zigfrak.playerUnit) SubtitleConsole.Write("Entering symbiosis with " + unit.name, color);
				else StatusConsole.Write(master.name + " enters symbiosis with " + unit.name, color);
			}
		}
		added = true;
	}
	
	public virtual IEnumerator FindDisabledUnit()
	{
		int i = 0;
		// Iterates a copy of allTargets, so the list can change while this coroutine yields every
		// tenth entry.
		foreach (TargetAcquire t in TargetAcquire.allTargets.GetRange(0, TargetAcquire.allTargets.Count)) {
			i++;
			if (i % 10 == 0) yield return null;
			if (t == null || !t.gameObject.activeInHierarchy || !t.targetable) continue;
			if (t == Zigfrak.player) continue;
			if (t.faction == faction || t.faction == Faction.Guardian) continue;
			CombatUnit unit = t.GetCombatUnit();
			if (unit == null) continue;
			if (unit.dock.dockingState != DockingState.None) continue;
			if (unit.td.IsUnitDisabled()) {
				dockingTarget = unit;
				yield break;
			}
		}
		dockingTarget = null;
	}
}
