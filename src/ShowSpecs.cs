/*
 * Toggles the specs panel, pausing the game as it opens and resuming as it closes; current holds
 * the last awakened instance.
 */
using UnityEngine;

public class ShowSpecs : MonoBehaviour {

    public static ShowSpecs current;
    public Item item;
    
    public void Awake () {
        item = GetComponent<Item>();
        current = this;
    }
    
    public void OnKeypress () {
        if (InventoryUI.drawSpecs) Zigfrak.ResumeGame();
        else Zigfrak.PauseGame();
        InventoryUI.drawSpecs = !InventoryUI.drawSpecs;
    }
    
}
