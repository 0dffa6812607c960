/*
 * Flips the global hideGUI flag on every keypress.
 */
using UnityEngine;
using Boo.Lang;
using System;

[System.Serializable]
public class HideGUI : MonoBehaviour
{
    public virtual void OnKeypress()
    {
        Zigfrak.hideGUI = !Zigfrak.hideGUI;
    }
}
