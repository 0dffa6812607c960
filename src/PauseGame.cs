/*
 * Toggles pause on a keypress, using Time.timeScale of zero as the paused flag.
 */
using System;
using Boo.Lang;
using UnityEngine;

[System.Serializable]
public class PauseGame : MonoBehaviour
{
    public virtual void OnKeypress()
    {
        if (Time.timeScale == 0)
            Zigfrak.ResumeGame();
        else
            Zigfrak.PauseGame();
    }
}
