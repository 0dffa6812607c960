/*
 * Keypress handler with an empty body, so pressing its key has no effect.
 */
using UnityEngine;
using Boo.Lang;
using System;

[System.Serializable]
public class Export : MonoBehaviour
{
    public virtual void OnKeypress()
    {
    }
}
