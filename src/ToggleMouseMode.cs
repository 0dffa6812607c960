/*
 * Switches the mouse between Steering Mode (lockCursor true) and Cursor Mode, saving the choice in
 * Options.prefs under optionsKey. In Steering Mode it adds a non-debuff effect to the player's
 * inventory, whose description lists the keys for showing the cursor and for switching back.
 * Cursor Mode removes and recycles that effect. ShouldLockCursor combines the mode with the global
 * hide flag and whether the show-cursor key is held.
 */
using System.Collections.Generic;
using UnityEngine;

public class ToggleMouseMode : MonoBehaviour {

    public static string optionsKey = "mouseSteeringMode";
    public static bool lockCursor = true;
    
    private static string effectName = "Mouse Steering Mode";
    public static string showCursorCommand = "Show Cursor";
    private Item item;
    private Item effect;

    public static bool ShouldLockCursor () {
        return lockCursor && HideCursor.hideCursor && !InputManager.GetCommandKey(showCursorCommand);
    }

    public void Start () {
        item = GetComponent<Item>();
        // Start stores the inverse of the saved mode because OnKeypress flips it back, which also
        // sets the description and effect. With no saved key, lockCursor starts true and ends
        // false, which is Cursor Mode.
        if (Options.prefs.HasKey(optionsKey)) lockCursor = !Options.prefs.GetBool(optionsKey);
        else lockCursor = true;
        OnKeypress();
    }

    public void OnKeypress () {
        lockCursor = !lockCursor;
        if (lockCursor) {
            item.description = "Switch mouse to Cursor Mode.\n\nMouse is currently in Steering Mode.";
            // A new effect is made only when none is held, the held one is inactive, or its name
            // no longer matches, so a live effect is never duplicated.
            if (Zigfrak.game && Zigfrak.playerInventory) if (!effect || !effect.gameObject.activeInHierarchy || effect.name != effectName) {
                var keys = new List<string>();
                var showcursorkeys = new List<string>();
                var desc = string.Empty;
                
                if (InputManager.commandKeys.ContainsKey(showCursorCommand) && InputManager.commandKeys[showCursorCommand] != KeyCode.None) showcursorkeys.Add("«" + InputManager.commandKeys[showCursorCommand].ToString() + "»");
                if (InputManager.altCommandKeys.ContainsKey(showCursorCommand) && InputManager.altCommandKeys[showCursorCommand] != KeyCode.None) showcursorkeys.Add("«" + InputManager.altCommandKeys[showCursorCommand].ToString() + "»");
                if (showcursorkeys.Count > 0) desc += "Hold " + string.Join(" or ", showcursorkeys.ToArray()) + " to temporarily show the cursor.";
                
                // The keys for switching back are looked up by this GameObject's name, which must
                // match the command name in InputManager.
                if (InputManager.commandKeys.ContainsKey(name) && InputManager.commandKeys[name] != KeyCode.None) keys.Add("«" + InputManager.commandKeys[name].ToString() + "»");
                if (InputManager.altCommandKeys.ContainsKey(name) && InputManager.altCommandKeys[name] != KeyCode.None) keys.Add("«" + InputManager.altCommandKeys[name].ToString() + "»");
                if (keys.Count > 0) {
                    if (showcursorkeys.Count > 0) desc += "\n\n";
                    desc += "Press " + string.Join(" or ", keys.ToArray()) + " to switch back to Cursor Mode.";
                }
                
                effect = Zigfrak.game.genericEffect.ApplyEffect(Zigfrak.playerInventory, 0f, effectName);
                effect.isDebuff = false;
                effect.image = item.image;
                effect.description = desc;
            }
        } else {
            item.description = "Switch mouse to Steering Mode.\n\nMouse is currently in Cursor Mode.";
            if (effect) {
                if (Zigfrak.playerInventory) Zigfrak.playerInventory.effects.Remove(effect);    
                effect.Recycle();
                effect = null;
            }
        }
        Options.prefs.SetBool(optionsKey, lockCursor);
    }

}
