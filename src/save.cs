/*
 * Toggles the save game GUI and closes the objectives panel whenever the save GUI is toggled.
 */
using System;
using Boo.Lang;
using UnityEngine;

[System.Serializable]
public class Save : MonoBehaviour
{
    public virtual void OnKeypress()
    {
        SaveGame.drawGUI = !SaveGame.drawGUI;
        Zigfrak.playerInventory.drawObjectives = false;
    }
}
