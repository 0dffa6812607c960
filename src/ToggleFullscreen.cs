/*
 * Flips Screen.fullScreen on keypress, doing nothing until a Zigfrak game instance exists.
 */
using UnityEngine;

public class ToggleFullscreen : MonoBehaviour {

    private Item item;

    public void Awake () {
        item = GetComponent<Item>();
    }

    public void OnKeypress () {
        if (!Zigfrak.game) return;
        Screen.fullScreen = !Screen.fullScreen;
    }
    
}
