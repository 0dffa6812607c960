/*
 * Opens or toggles the inventory panel chosen by showInventoryType on keypress, playing the undock
 * sound each time. Any location intro still on screen is cleared first. The Player panel also
 * pauses the game while open, unless the galaxy map is shown.
 */
using UnityEngine;

public class ShowInventory : MonoBehaviour {

    public ShowInventoryType showInventoryType;
    public EquippedContext equippedContext = EquippedContext.Weapons;
    
    public void OnKeypress () {
        // Nothing happens without a player or during a cut scene.
        if (!Zigfrak.player) return;
        Zigfrak game = Zigfrak.game;
        if (CutScene.current) return;
        // Ends a location intro early: it restores the full-screen camera rect, clears the fader
        // and destroys the text.
        if (LocationText.current) {
            Zigfrak.SetHighlight(true);
            Zigfrak.game.mainCamera.rect = new Rect(0, 0, 1, 1);
            if (Fader.current != null) Fader.current.SetSolid(Color.clear);
            Destroy(LocationText.current.gameObject);
        }
        switch (showInventoryType) {
            case ShowInventoryType.Player:
                // Coming from another context such as Templates or Stats always shows the
                // inventory rather than toggling it off, so the first press only switches the
                // view.
                if (InventoryUI.inventoryContext != InventoryContext.Inventory) {
                    Zigfrak.playerInventory.drawInventory = true;
                    InventoryUI.inventoryContext = InventoryContext.Inventory;
                } else Zigfrak.playerInventory.drawInventory = !Zigfrak.playerInventory.drawInventory;
                // The equipped panel follows the inventory's open or closed state.
                Zigfrak.playerInventory.drawEquipped = Zigfrak.playerInventory.drawInventory;
                if (Zigfrak.playerInventory.drawInventory) Zigfrak.hideGUI = false;
                
                Zigfrak.PlayClip(game.undockSound);
                if (Zigfrak.playerInventory.drawInventory && !game.positionManager.showMap) Zigfrak.PauseGame();
                else Zigfrak.ResumeGame();
                break;
            
            case ShowInventoryType.Equipped:
                // Same rule as Player: a different equippedContext shows the panel, and another
                // press for the same context toggles it.
                if (equippedContext != InventoryUI.equippedContext) Zigfrak.playerInventory.drawEquipped = true;
                else Zigfrak.playerInventory.drawEquipped = !Zigfrak.playerInventory.drawEquipped;
                InventoryUI.equippedContext = equippedContext;
                
                Zigfrak.PlayClip(game.undockSound);
                break;
            
            case ShowInventoryType.Templates:
                Zigfrak.playerInventory.drawInventory = true;
                InventoryUI.inventoryContext = InventoryContext.Templates;
                Zigfrak.hideGUI = false;
                
                Zigfrak.PlayClip(game.undockSound);
                break;
            
            case ShowInventoryType.Stats:
                Zigfrak.playerInventory.drawInventory = true;
                InventoryUI.inventoryContext = InventoryContext.Stats;
                Zigfrak.hideGUI = false;
                
                Zigfrak.PlayClip(game.undockSound);
                break;
        }
    }
    
}
