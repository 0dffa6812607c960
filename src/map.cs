/*
 * Opens or closes the star map. Before it does, it equips the best hyperdrive from inventory if
 * the jump port is empty, and it passes the equipped drive's range to the position manager so the
 * map can show which targets are reachable. When the map opens and a previous target exists, both
 * map cameras are centred on it, a ShowedMap event is raised and the jump targets are refreshed.
 */
using UnityEngine;
using Boo.Lang;

[System.Serializable]
public class Map : MonoBehaviour
{
    public virtual void OnKeypress()
    {
        // Blocked while paused; a cinema camera mode blocks it too, without a message.
        if (Time.timeScale == 0) {
            StatusConsole.Write("Can't toggle map while paused.");
            return;
        }

        var game = Zigfrak.game;

        if (game.cameraController.cameraMode == CameraMode.Cinema) {
            return;
        }

        var jumpDockingPort = Zigfrak.player.GetComponent<JumpDrivePort>();
        if (jumpDockingPort && !jumpDockingPort.item) {
            Item best = null;
            // Keeps the Hyperdrive with the highest quality. On a tie the first one found stays,
            // since only a strictly greater quality replaces it.
            foreach (Item slot in Zigfrak.playerInventory.slots) {
                if (!slot) {
                    continue;
                }
                if (slot.type != ItemType.Hyperdrive) {
                    continue;
                }
                if (!best) {
                    best = slot;
                } else if (slot.quality > best.quality) {
                    best = slot;
                }
            }
            if (best)
            {
                Zigfrak.playerInventory.EquipInPort(best, jumpDockingPort.transform);
            }
        }
        
        var pm = game.positionManager;
        if (jumpDockingPort && jumpDockingPort.item) {
            var jumpDrive = jumpDockingPort.item.GetComponent<JumpDrive>();
            pm.jumpRange = jumpDrive.range;
        } else {
            // A range of 0 is used when there is no port or no drive equipped.
            pm.jumpRange = 0;
        }

        pm.showMap = !pm.showMap;

        if (pm.showMap && pm.lastTarget) {
            // The system camera's x and z are set to the target's local position scaled by 1000,
            // so a local x of 0.25 gives 250; its y is left as it was.
            var systemPosition = pm.systemMapCamera.position;
            systemPosition.x = pm.lastTarget.localPosition.x * 1000;
            pm.systemMapCamera.position = systemPosition;
            systemPosition = pm.systemMapCamera.position;
            systemPosition.z = pm.lastTarget.localPosition.z * 1000;
            pm.systemMapCamera.position = systemPosition;

            // The galaxy camera's parent follows the target's world x and z, with y kept as it
            // was.
            var galaxyPosition = pm.galaxyMapCamera.parent.position;
            galaxyPosition.x = pm.lastTarget.position.x;
            pm.galaxyMapCamera.parent.position = galaxyPosition;
            galaxyPosition = pm.galaxyMapCamera.parent.position;
            galaxyPosition.z = pm.lastTarget.position.z;
            pm.galaxyMapCamera.parent.position = galaxyPosition;

            Zigfrak.Throw(ZigEvent.ShowedMap, null, null);
            pm.SetMapPosition();
            pm.UpdateJumpTargets();
        }
        // On this path UpdateJumpTargets may run a second time when the earlier branch has already
        // run.
        if (pm.showMap) pm.UpdateJumpTargets();
        if (Fader.current != null) Fader.current.FlashColor(Color.black);
    }
}
