/*
 * Toggles the command list, and when it opens, closes the player's inventory and equipped panels.
 */
using UnityEngine;

public class ShowCommands : MonoBehaviour {

    public void OnKeypress () {
        InventoryUI.drawCommands = !InventoryUI.drawCommands;
        if (InventoryUI.drawCommands) {
            Zigfrak.playerInventory.drawInventory = false;
            Zigfrak.playerInventory.drawEquipped = false;
        }
    }
    
}
