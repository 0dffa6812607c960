/*
 * Points the camera at the target's target for 1.25 seconds after a keypress or a call to Look.
 * The end time is static, so every instance shares it.
 */
using System;
using Boo.Lang;
using UnityEngine;

[System.Serializable]
public class LookAtTarget : MonoBehaviour
{
    [NonSerialized]
    static float time;

    [NonSerialized]
    static float duration = 1.25f;

    public static void Look() {
        // For example, calling Look at time 10 keeps IsLooking true until time 11.25.
        time = Time.time + duration;
    }

    public static bool IsLooking() { return Time.time < time; }
    
    public virtual void OnKeypress() { Look(); }

    public virtual void Update()
    {
        if (!Zigfrak.game) return;
        // While a cutscene is playing, the camera flag is left at its last value.
        if (CutScene.current != null) return;
        Zigfrak.game.cameraController.snapToTargetOfTarget = IsLooking();
    }
}
