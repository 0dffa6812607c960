/*
 * Works out and carries out the player's docking action: undock, abort a docking in progress, or
 * start docking with the selected target. HaveDockingAction runs an ordered series of checks on
 * the player unit's Dock, the current target and the active scenario, and returns the first action
 * that applies. OnKeypress asks it for an action with messages turned on and then drives the Dock
 * component. Awake stores the instance in the static current field, which the Interact component
 * polls every frame.
 */
using System;
using Boo.Lang;
using UnityEngine;

[System.Serializable]
public class DockingControl : MonoBehaviour
{
    /// <summary>
    /// Serialized setting; none of the methods in this class read it.
    /// </summary>
    public DockingTargetType dockingTargetType;
    [NonSerialized]
    public static  DockingControl current;

    public void Awake()
    {
        current = this;
    }

    public virtual void Update()
    {
        var player = Zigfrak.player;
        if (!player)
        {
            return;
        }

        var unit = Zigfrak.playerUnit;
        if (!unit)
        {
            return;
        }
    }

    /// <summary>
    /// Closes the map first, so a docking keypress always returns the view to normal, even when it
    /// ends up doing nothing else.
    /// </summary>
    public virtual void OnKeypress()
    {
        if (Zigfrak.game == null) return;
        if (Zigfrak.game.positionManager.showMap) Zigfrak.game.positionManager.showMap = false;

        var unit = Zigfrak.playerUnit;
        if (unit == null) {
            return;
        }
        
        // Passing true means a refusal also plays the error sound and writes its reason to the
        // console.
        var action = HaveDockingAction(true);

        if (action == DockingAction.Abort) {
            Zigfrak.PlayClip(Zigfrak.game.errorSound);
            StatusConsole.Write("Docking sequence aborted.", Zigfrak.game.red);
            unit.dock.Nevermind();
        } else if (action == DockingAction.Undock) {
            StatusConsole.Write("Docking clamps released.", Zigfrak.game.green);
            unit.dock.SetUndocked();
        }
        
        else if (action == DockingAction.Dock) {
            // Starts a new docking only from the None state, so a second press while a docking is
            // being negotiated is ignored.
            if (unit.dock.dockingState != DockingState.None) {
                return;
            }
            var target = unit.dock.FindDockingTarget();
            if (target == null) {
                return;
            }
            // Knock reports whether the target accepted the request. Only on success is the beep
            // played and the autopilot engaged, and the unit's GameObject is activated first so
            // the autopilot can run.
            if (target.Knock(unit.dock)) {
                Zigfrak.PlayClip(Zigfrak.game.mouseDownBeep);
                if (unit.autopilot != null) {
                    unit.gameObject.SetActive(true);
                    unit.autopilot.engaged = true;
                }
            }
        }
    }

    /// <summary>
    /// The checks run in a fixed order and the first match wins: docked as slave, docked as master,
    /// a target that cannot dock, a docking in progress, then a fresh docking. A paused game, or
    /// any missing player, unit, game or dock, yields None with no message.
    /// </summary>
    public virtual DockingAction HaveDockingAction(bool withMessage)
    {
        if (Time.timeScale == 0) return DockingAction.None;

        var player = Zigfrak.player;
        if (!player) {
            return DockingAction.None;
        }

        var unit = Zigfrak.playerUnit;
        if (!unit) {
            return DockingAction.None;
        }

        var game = Zigfrak.game;
        if (!game) {
            return DockingAction.None;
        }

        var dock = unit.dock;
        if (!dock) {
            return DockingAction.None;
        }

        // A slave that is docked but whose player dock has no targetDock does not match here. It
        // falls through to the last else and gets the "No docking target" message.
        if (dock.dockingState == DockingState.Docked
            && dock.isSlave
            && Zigfrak.playerDock.targetDock != null
        ) {
            if (withMessage) {
                Zigfrak.PlayClip(game.errorSound);
                StatusConsole.Write(Zigfrak.playerDock.targetDock.name + " won't let you undock right now.", game.yellow);
            }
            return DockingAction.None;
        } else if (dock.dockingState == DockingState.Docked && !dock.isSlave) {
            if (Mission.scenario && Mission.scenario.forceDocking) {
                if (withMessage) {
                    Zigfrak.PlayClip(game.errorSound);
                    StatusConsole.Write("Undocking is prevented by this scenario.", game.red);
                }
                return DockingAction.None;
            }
            return DockingAction.Undock;
        } else if (Zigfrak.playerTA.target && Zigfrak.playerTA.target.GetComponent(typeof(Dock)) == null) {
            if (withMessage) {
                Zigfrak.PlayClip(game.errorSound);
                StatusConsole.Write("You may not dock with that target.", game.red);
            }
            return DockingAction.None;
        }
        else if (dock.dockingState != DockingState.Docked && dock.targetDock && !dock.isSlave) {
            return DockingAction.Abort;
        }
        if (dock.dockingState != DockingState.Docked && (Zigfrak.playerTA.target || Zigfrak.playerTA.combatTarget != null)) {
            if (Mission.scenario && !Mission.scenario.permitDocking) {
                if (withMessage) {
                    Zigfrak.PlayClip(game.errorSound);
                    StatusConsole.Write("Docking prevented by current scenario.", game.red);
                }
                return DockingAction.None;
            }
            var action = DockingAction.None;
            var finder = unit.ta.GetTargetTA();
            // A combat target is only dockable once its TakeDamage reports the unit as disabled. A
            // plain target qualifies when its own dock is idle in the None state.
            if (unit.ta.combatTarget != null)
            {
                if (finder != null)
                {
                    var takehit = finder.GetTakeDamage();
                    if (takehit != null && takehit.IsUnitDisabled()) {
                        action = DockingAction.Dock;
                    }
                }
            }
            else if (unit.ta.target != null)
            {
                if (finder != null)
                {
                    var targetUnit = finder.GetCombatUnit();
                    if (targetUnit != null && targetUnit.dock != null && targetUnit.dock.dockingState == DockingState.None) {
                        action = DockingAction.Dock;
                    }
                }
            }
            return action;
        } else {
            if (withMessage) {
                Zigfrak.PlayClip(game.errorSound);
                StatusConsole.Write("No docking target selected.", game.yellow);
            }

            return DockingAction.None;
        }
    }
}
