/*
 * Switches the player's guns between manual control and siege AI on keypress, limited to ports of
 * portClass unless it is None. The current mode is read from the first matching Gunner, inactive
 * ones included. If that mode is Siege the guns go back to the player; otherwise, including when
 * no gunner matches, they go to siege AI.
 */
using UnityEngine;

public class WeaponsToggler : MonoBehaviour {

    private static float nextMessage = 0;
    
    public WeaponPortClass portClass;
    private Item item;
    
    public void Awake () {
        item = GetComponent<Item>();
    }
    
    public void OnKeypress () {
        Zigfrak game = Zigfrak.game;
        Transform player = Zigfrak.player;
        if (!player) return;
        var ta = Zigfrak.playerTA;
        if (!ta) return;
        var toggler = Zigfrak.playerUnit.toggler;
        if (!toggler) return;
        
        GunnerState state = default(GunnerState);
        foreach (Gunner gun in player.GetComponentsInChildren<Gunner>(true)) {
            if (portClass != WeaponPortClass.None && gun.port.portClass != portClass) continue;
            state = gun.gunnerState;
            break;
        }
        
        if (state == GunnerState.Siege) {
            SubtitleConsole.Write("Manual weapons mode restored", game.green);
            toggler.SetGunsToPlayer(portClass);
        } else {
            SubtitleConsole.Write("Siege weapons mode engaged", game.yellow);
            toggler.SetGunsToSiegeAI(portClass);
        }
    }
    
}
