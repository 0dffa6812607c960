/*
 * Flips the player's autopilot on keypress and writes a subtitle. Each frame it colours its Item
 * border orange while engaged and gray otherwise.
 */
using UnityEngine;

public class ToggleAutopilot : MonoBehaviour {

    private Item item;
    
    public void Awake() {
        item = GetComponent<Item>();
    }
    
    public void Update () {
        if (!Zigfrak.playerAutopilot) return;
        bool engaged = Zigfrak.playerAutopilot.engaged;
        // The colour is assigned only when it differs, so it isn't rewritten every frame.
        if (engaged && item.borderColor != Zigfrak.game.orange) item.borderColor = Zigfrak.game.orange;
        else if (!engaged && item.borderColor != Color.gray) item.borderColor = Color.gray;
    }

    public void OnKeypress () {
        Zigfrak game = Zigfrak.game;
        Transform player = Zigfrak.player;
        if (!player) return;
        Zigfrak.playerAutopilot.engaged = !Zigfrak.playerAutopilot.engaged;
        if (Zigfrak.playerAutopilot.engaged) SubtitleConsole.Write("Autopilot Engaged", game.green);
        else SubtitleConsole.Write("Autopilot Disengaged", game.red);
    }
    
}
