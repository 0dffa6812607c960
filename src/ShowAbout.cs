/*
 * Flips the AboutScreen's showAbout flag on keypress, and unhides the GUI when it opens.
 */
using UnityEngine;

public class ShowAbout : MonoBehaviour {

    public void OnKeypress () {
        AboutScreen screen = (AboutScreen)FindObjectOfType(typeof(AboutScreen));
        screen.showAbout = !screen.showAbout;
        if (screen.showAbout) Zigfrak.hideGUI = false;
    }
    
}
