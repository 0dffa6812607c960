/*
 * Teleports the item's owner range units straight ahead on the first LateUpdate, then destroys its
 * own game object. The jump is cancelled if any collider overlaps a sphere at the destination
 * sized by the owner's collider bounds, and the player gets a status message. On success it resets
 * the combat timer, moves the player's camera rig and widens its field of view. It also leaves
 * recycled visual effects at both ends for 1.25 s.
 */
using System;
using UnityEngine;
using Boo.Lang;
using UnityScript.Lang;

[System.Serializable]
public class DisplacementEffect : MonoBehaviour
{
    private Item item;
    private Vector3 startPosition;
    private Vector3 targetPosition;
    public Transform visualEffect;
    public int range;

    public DisplacementEffect()
    {
        range = 50000;
    }

    public virtual void LateUpdate()
    {
        // The null item doubles as a run-once flag, since it is only unset before the first
        // LateUpdate.
        if (item == null) {
            item = (Item) transform.GetComponent(typeof(Item));
            if (item.owner == Zigfrak.player) {
                Zigfrak.Flash();
            }
            startPosition = item.owner.position;
            targetPosition = startPosition + (item.owner.forward*range);
            bool hit = false;
            // The sphere radius is the length of the owner's bounds diagonal, so any hit at all,
            // even a distant edge, cancels the jump.
            foreach (Collider collider in Physics.OverlapSphere(targetPosition, item.owner.GetComponent<Collider>().bounds.size.magnitude, Zigfrak.game.mainCamera.cullingMask)) {
                if (item.owner == Zigfrak.player) {
                    StatusConsole.Write("Displacement Failed: Solid object in the way");
                }
                hit = true;
                break;
            }
            if (hit) {
                Destroy(transform.gameObject);
                return;
            }
            // Physics is switched off for the direct position write and switched back on right
            // after it.
            item.owner.GetComponent<Rigidbody>().isKinematic = true;
            CombatConsole.Write(this.name, Zigfrak.game.orange, item.owner);
            item.owner.position = targetPosition;
            CombatConsole.Write(this.name, Zigfrak.game.cyan, item.owner);
            if (item.owner == Zigfrak.player) {
                Zigfrak.game.mainCamera.transform.parent.position = targetPosition;
                Zigfrak.game.mainCamera.fieldOfView += 25;
            }
            item.owner.GetComponent<Rigidbody>().isKinematic = false;
            item.ownerInventory.combatUnit.ta.combatTimer = 0;
            Destroy(transform.gameObject);
            if (visualEffect) {
                Transform tr = Recycler.Activate(visualEffect, startPosition, Quaternion.identity);
                Recycler.Deactivate(tr.gameObject, 1.25f);
                tr = Recycler.Activate(visualEffect, targetPosition, Quaternion.identity);
                Recycler.Deactivate(tr.gameObject, 1.25f);
            }
        }
    }

    public virtual void Main()
    {
    }

}
