/*
 * Toggles the objectives panel when a player exists, unhiding the GUI on open and always closing
 * the save-game GUI.
 */
using UnityEngine;

public class ShowMissions : MonoBehaviour {

    public void OnKeypress () {
        Transform player = Zigfrak.player;
        if (!player) return;
        Zigfrak.playerInventory.drawObjectives = !Zigfrak.playerInventory.drawObjectives;
        if (Zigfrak.playerInventory.drawObjectives) Zigfrak.hideGUI = false;
        SaveGame.drawGUI = false;
    }
    
}
