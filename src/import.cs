/*
 * Keypress handler with an empty body; it holds a TextAsset field and a static importing flag.
 */
using System;
using Boo.Lang;
using UnityEngine;

[System.Serializable]
public class Import : MonoBehaviour
{
    public TextAsset textAsset;

    [NonSerialized]
    public static bool importing;
    
    public virtual void OnKeypress()
    {
    }
}
