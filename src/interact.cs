/*
 * Picks one context-sensitive action each frame for the interact key, and also defines InvertY,
 * which toggles the control Y-axis. Update resets the context and tries the candidates in priority
 * order: accept prompt, tractor a pickup, use an interactable, dock, select a target, mine, then
 * use the default item. OnKeypress dispatches on whichever context Update chose last. It also
 * keeps a fading alpha value that jumps back up whenever the context or the centred target
 * changes, so the prompt shown to the player is fully visible again.
 */
using System;
using Boo.Lang;
using UnityEngine;

[System.Serializable]
public class Interact : MonoBehaviour
{
    public Item item;
    [NonSerialized]
    public static InteractContext context;
    [NonSerialized]
    public static DockingAction dockingAction;
    [NonSerialized]
    public static Interact current;

    private InteractContext previousContext;
    private Transform previousTarget;
    /// <summary>
    /// Starts at 10 on any change and counts down one unit per second until it reaches 0.
    /// </summary>
    private float alpha;

    public virtual void Awake()
    {
        item = GetComponent<Item>();
        current = this;
    }

    public virtual void Update()
    {
        if (Zigfrak.playerDelegate == null) return;

        context = InteractContext.None;

        // Each later test also checks for None, so the first context that matches keeps its claim.
        if (context == InteractContext.None && InventoryUI.havePrompt) {
            context = InteractContext.Accept;
        }

        if (context == InteractContext.None && TargetAcquireUI.lowestCenterKind == ObjectType.Pickup) {
            context = InteractContext.Tractor;
        }

        if (context == InteractContext.None && TargetAcquireUI.lowestCenterKind == ObjectType.Interactable) {
            var interactable = TargetAcquireUI.lowestCenterInteract;
            // All of these must hold: within maxDistance, interactable, not already used, not in
            // use now, and if a scenario is required, the player must be on that mission.
            if (interactable != null
                && TargetAcquireUI.lowestCenterWorldDist <= interactable.maxDistance
                && interactable.isInteractable
                && !interactable.wasUsed
                && !interactable.interacting
                && (interactable.requireScenario == null || Inventory.IsPlayerOnMission(interactable.requireScenario))
            ) {
                context = InteractContext.Interact;
            }
        }

        if (context == InteractContext.None) {
            // Cleared when DockingControl.current is null.
            if (DockingControl.current != null) {
                // Passing false keeps this per-frame poll silent, so refusal sounds and messages
                // appear only on a keypress.
                dockingAction = DockingControl.current.HaveDockingAction(false);
            } else {
                dockingAction = DockingAction.None;
            }
            if (dockingAction != DockingAction.None) {
                context = InteractContext.Dock;
            }
        }

        // When the candidate is Dock, a different centred target can override it. Pressing the key
        // then retargets instead of docking, and dockingAction is cleared.
        if (context == InteractContext.None || dockingAction == DockingAction.Dock) {
            if (TargetAcquireUI.lowestCenterKind == ObjectType.Target
                && Zigfrak.playerDelegate.ta.target != TargetAcquireUI.lowestCenterTarget
            ) {
                dockingAction = DockingAction.None;
                context = InteractContext.Target;
            }
        }

        // Mining is offered only for the target that is already selected, and only while the
        // player is out of combat.
        if (context == InteractContext.None
            && TargetAcquireUI.lowestCenterTarget != null
            && Zigfrak.playerDelegate.ta.target == TargetAcquireUI.lowestCenterTarget
        ) {
            var targetTA = Zigfrak.playerDelegate.ta.GetTargetTA();
            if (targetTA != null) {
                var takeDamage = targetTA.GetTakeDamage();
                if (takeDamage.mineable && !Zigfrak.playerDelegate.td.InCombat()) {
                    context = InteractContext.Mine;
                }
            }
        }

        if (context == InteractContext.None
            && InventoryUI.DefaultUseItem() != null
            && InventoryUI.DefaultUseItem().IsCooldownOver()
        ) {
            context = InteractContext.Use;
        }

        // A change of context or centred target resets alpha to 10.
        if (context != previousContext || TargetAcquireUI.lowestCenterTarget != previousTarget) {
            alpha = 10;
        } else if (alpha != 0) {
            alpha -= Time.deltaTime;
            if (alpha < 0) alpha = 0;
        }

        previousContext = context;
        previousTarget = TargetAcquireUI.lowestCenterTarget;
    }

    /// <summary>
    /// Because of the clamp, the prompt stays fully opaque for the first 9 seconds after a change
    /// and then fades out over the last second. For example, at alpha 0.4, 9.6 seconds after a
    /// change, the prompt is 40% opaque.
    /// </summary>
    public virtual float Alpha() { return Mathf.Clamp01(alpha); }

    public virtual void OnKeypress()
    {
        switch (context) {
            case InteractContext.Accept:
                InventoryUI.acceptPrompt = true;
                break;
            case InteractContext.Dock:
                // Goes through the docking control's own OnKeypress, so refusals there still play
                // their sound and show their message.
                DockingControl.current.OnKeypress();
                break;
            case InteractContext.Tractor:
                Zigfrak.Throw(ZigEvent.ClickedPrefab, TargetAcquireUI.lowestCenterTarget.gameObject, null);
                break;
            case InteractContext.Interact:
                if (TargetAcquireUI.lowestCenterInteract != null) {
                    TargetAcquireUI.lowestCenterInteract.OnUse();
                }
                break;
            case InteractContext.Target:
                Zigfrak.playerDelegate.ta.SetTarget(TargetAcquireUI.lowestCenterTarget);
                break;
            case InteractContext.Mine:
                Zigfrak.Throw(ZigEvent.ClickedPrefab, TargetAcquireUI.lowestCenterTarget.gameObject, null);
                break;
            case InteractContext.Use:
                InventoryUI.current.QuickUse(InventoryUI.DefaultUseItem());
                break;
        }
    }
}

/// <summary>
/// Flips the static ControlTarget.invertY flag and reports the new mode on the status console.
/// </summary>
[System.Serializable]
public class InvertY : MonoBehaviour
{
    public virtual void OnKeypress()
    {
        ControlTarget.invertY = !ControlTarget.invertY;
        if (ControlTarget.invertY) 
            StatusConsole.Write("Y-axis input switched to stick mode (inverted)");
        else 
            StatusConsole.Write("Y-axis input switched back to normal");
    }
}
