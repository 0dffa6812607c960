/*
 * Hands control to the player's current target, or back to the player's own unit when no target is
 * set, whenever the component's Item cooldown allows it.
 */
using Boo.Lang;
using UnityEngine;

[System.Serializable]
public class SetControlTarget : MonoBehaviour
{
    [System.NonSerialized]
    public static SetControlTarget current;

    private Item item;

    public void Awake()
    {
        // The first instance to wake becomes current and caches its Item; later instances return
        // early and leave their item unset.
        if (current != null) {
            return;
        }
        current = this;
        item = GetComponent<Item>();
    }

    public virtual void OnKeypress()
    {
        if (!item.IsCooldownOver()) {
            return;
        }
        // Takes the CombatUnit on the selected target, or the player unit when nothing is
        // targeted.
        var unit = Zigfrak.playerDelegate.ta.target == null ? Zigfrak.playerUnit : Zigfrak.playerDelegate.ta.target.GetComponent<CombatUnit>();
        ControlTarget.current.SetTarget(unit);
    }

    public virtual Item GetItem() { return item; }
}
