/*
 * Has the owning combat unit's dock knock politely every interval seconds while the object is
 * enabled. A Docked event for this object turns aggressive off when the owner's dock target is
 * empty or is the player. The loop ends only once a knock has succeeded and aggressive is off, and
 * ResetStates restores the aggressive value captured in Awake.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class FriendlyKnock : MonoBehaviour
{
    public bool aggressive;
    public float interval = 4f;
    private Item item;
    private bool knocked;
    private bool wasAggressive;
	
    public virtual void ResetStates()
    {
        knocked = false;
        aggressive = wasAggressive;
    }

    public virtual void Awake()
    {
        // This is captured before ResetStates, which would otherwise copy the default false over
        // the configured value.
        wasAggressive = aggressive;
        item = (Item) GetComponent(typeof(Item));
        ResetStates();
        Zigfrak.Sub(ZigEvent.Docked, gameObject);
    }

    public virtual void OnEvent(RegistrarEvent @event)
    {
        if (!aggressive) return;
        if (@event.eventName != ZigEvent.Docked) return;
        if (!item.owner || !item.owner.gameObject.activeInHierarchy) return;
        if (!@event.obj1) return;
        GameObject obj = @event.obj1;
        if (obj != gameObject) return;
        CombatUnit targetCU = (CombatUnit)item.owner.GetComponent(typeof(CombatUnit));
        if (!targetCU) return;
        // Only docking toward nothing or toward the player counts as an answer.
        if (targetCU.dock.targetDock != null && targetCU.dock.targetDock.transform != Zigfrak.player) return;
        aggressive = false;
    }

    public virtual void OnEnable()
    {
        StartCoroutine(SlowUpdate());
    }
	
    private IEnumerator SlowUpdate()
    {
        while (true)
        {
            yield return new WaitForSeconds(interval);
            if (knocked && !aggressive) break;
            _SlowUpdate();
        }
    }

    private void _SlowUpdate()
    {
        // Knocking pauses while the player's dock is in any docking state.
        if (Zigfrak.playerDock && Zigfrak.playerDock.dockingState != DockingState.None) return;
        if (!item.owner || !item.owner.gameObject.activeInHierarchy) return;
        CombatUnit targetUnit = (CombatUnit)item.owner.GetComponent(typeof(CombatUnit));
        if (!targetUnit) return;
        // The value is overwritten on each tick, so a failed knock clears an earlier success.
        knocked = targetUnit.dock.KnockPolitely();
    }
}
