/*
 * Each awake flashes the screen white through the current Fader if the full-screen-flash option is
 * on and time is running.
 */
using UnityEngine;
using System;
[System.Serializable]
public class CameraFlash : MonoBehaviour
{
    [NonSerialized()]
    public static float nextFlash;
    public virtual void Awake()
    {
        ResetStates();
    }
    public virtual void ResetStates()
    {
        if (Options.fullScreenFlash && !(Time.time <= nextFlash) && Time.timeScale != 0 && Fader.current != null)
        {
            Fader.current.FlashColor(Color.white);
            // The static cooldown is shared by all instances, allowing at most one flash per 7.5
            // seconds.
            nextFlash = Time.time + 7.5f;
        }
    }
    static CameraFlash()
    {
        nextFlash = 0;
    }
    public virtual void Main()
    {
    }
}
