/*
 * Steps the player's target selection forward, or backward when prev is set, on a keypress.
 */
using UnityEngine;
using Boo.Lang;

[System.Serializable]
public class NextTarget : MonoBehaviour
{
    public bool prev;

    public virtual void OnKeypress()
    {
        if (Zigfrak.playerDelegate == null) return;
        if (prev) Zigfrak.playerDelegate.ta.PrevTarget();
        else Zigfrak.playerDelegate.ta.NextTarget();
    }
}
