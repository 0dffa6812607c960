/*
 * Opens a recovery window of twice the item's timeToLive on a keypress. Presses are ignored until
 * one timeToLive has passed.
 */
using UnityEngine;
using Boo.Lang;

[System.Serializable]
public class Recover : MonoBehaviour
{
    public Item item;
    [System.NonSerialized]
    public static Recover current;

    private float recoveringTime;
    private float nextCheckTime;

    public void Awake()
    {
        current = this;
    }

    public virtual void OnKeypress()
    {
        // For example, with timeToLive 5 and a press at time 100, the unit is recovering until
        // 110. Presses are ignored until 105; a later press restarts the window from that moment.
        if (Time.time < nextCheckTime) return;
        recoveringTime = Time.time + (item.timeToLive * 2f);
        nextCheckTime = Time.time + item.timeToLive;
    }

    public virtual bool IsRecovering() { return Time.time < recoveringTime; }
}
