/*
 * Toggles the pipeline panel, unhiding the GUI when shown and scrolling it back to the top.
 */
using UnityEngine;

public class ShowPipeline : MonoBehaviour {

    public void OnKeypress () {
        InventoryUI.drawPipeline = !InventoryUI.drawPipeline;
        if (InventoryUI.drawPipeline) Zigfrak.hideGUI = false;
        InventoryUI.pipelineScrollPosition.y = 0;
    }
    
}
