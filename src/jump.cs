/*
 * Starts an FTL jump to the selected navigation target once it has passed a chain of checks, each
 * failure writing its reason to the console. The static Engage can be called without a keypress.
 * It does not jump by itself; it hands the drive's range and a doJump flag to the position
 * manager.
 */
using Boo.Lang;
using UnityEngine;

[System.Serializable]
public class Jump : MonoBehaviour
{
    public virtual void OnKeypress()
    {
        Engage();
    }

    public static void Engage()
    {
        // Unpausing and clearing the pending mission happen before any check, so they take effect
        // even if the jump then fails.
        if (Time.timeScale == 0) Zigfrak.ResumeGame();
        InventoryUI.SetPendingMission(null);
            
        var game = Zigfrak.game;
        if (!Zigfrak.player) {
            return;
        }

        // A jump already in progress makes the call do nothing, with no message.
        if (game.positionManager.IsJumping()) {
            return;
        }
        var jumpObj = game.positionManager.JumpTarget();
        if (!jumpObj) {
            StatusConsole.Write("Jump failed: No navigation target selected");
        } else {
            // BlockedByScenario decides whether this destination is refused; no message is written
            // here.
            if (PositionManager.BlockedByScenario(jumpObj.name)) return;

            var port = Zigfrak.player.GetComponent<JumpDrivePort>();
            if (port == null) {
                StatusConsole.Write("Jump failed: No FTL circuit found");
            } else {
                if (!port.item) {
                    StatusConsole.Write("Jump failed: No FTL drive equipped");
                } else {
                    if (!port.item.IsCooldownOver()) {
                        var remaining = InventoryUI.TimeRemainingLabel(port.item.CooldownRemaining());
                        StatusConsole.Write("Jump failed: FTL drive cooling down (" + remaining + ")");
                    } else {

                        var dock = Zigfrak.playerDock;
                        // Undocking comes before the disabled check, so a docked unit that is
                        // disabled still gets undocked and then refused.
                        if (dock.dockingState == DockingState.Docked) {
                            dock.SetUndocked();
                        }

                        if (Zigfrak.playerTD.IsUnitDisabled()) {
                            StatusConsole.Write("You can't jump while disabled!");
                        } else {
                            var jumpDrive = port.item.GetComponent<JumpDrive>();
                            // The range is copied from the JumpDrive component on the equipped
                            // item.
                            game.positionManager.jumpRange = jumpDrive.range;
                            game.positionManager.doJump = true;
                        }
                    }
                }
            }
        }
    }
}
