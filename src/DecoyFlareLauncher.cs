/*
 * Repeatedly scans for projectiles homing on the item's owner and redirects each one to a newly
 * spawned flare. As an Effect item it runs one scan after a quarter second and then recycles
 * itself. Otherwise it repeats the scan forever, gated by cooldown, ownership, the player's level
 * and a non-station combat unit, and marks the item used only when a flare was fired. Flares take
 * the launcher's faction and 1.5 times the owner's velocity.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Boo.Lang;
using UnityScript.Lang;

[System.Serializable]
public class DecoyFlareLauncher : MonoBehaviour
{
    private Item item;
    public float radius;
    public Transform flarePrefab;
    public int maxFlares;

    public DecoyFlareLauncher()
    {
        maxFlares = 5;
    }

    public virtual void Awake()
    {
        item = (Item) GetComponent(typeof(Item));
    }

    public virtual void OnEnable()
    {
        // Runs on every enable, so the chosen coroutine starts again each time the component is
        // re-enabled.
        if (item.type == ItemType.Effect) {
            StartCoroutine(_SlowUpdate());
        } else {
            StartCoroutine(SlowUpdate());
        }
    }

    private IEnumerator SlowUpdate() {
        for (;;) {
            // Waiting on the nested coroutine keeps scans sequential: each pass, including its
            // 0.125 s gaps between flares, finishes before the next 0.25 s wait begins.
            yield return StartCoroutine(_SlowUpdate());
        }
    }

    private IEnumerator _SlowUpdate() 
    {
        yield return new WaitForSeconds(0.25f);
        // Effect items keep this Freerunner default, while equipped launchers take the faction of
        // the owner's combat unit.
        Faction faction = Faction.Freerunner;
        if (item.type != ItemType.Effect) {
            if (!item.IsCooldownOver()) yield break;
            if (!(item.owner && item.ownerInventory)) yield break;
            if (item.owner == Zigfrak.player && item.requireLevel > Zigfrak.playerKC.GetMetric(Metric.Level)) yield break;
            CombatUnit unit = item.ownerInventory.combatUnit;
            if (!(unit && unit.type != UnitType.Station)) yield break;
            faction = unit.ta.faction;
        }
        Collider[] colliders = Physics.OverlapSphere(transform.position, radius, Zigfrak.game.mainCamera.cullingMask);
        int numFlares = 0;
        foreach (Collider collider in colliders) {
            if (!collider || !collider.gameObject.activeInHierarchy) {
                continue;
            }
            // Only colliders parented directly under Gunner.projectiles count as projectiles.
            if (collider.transform.parent != Gunner.projectiles) {
                continue;
            }
            TargetAcquire ta = (TargetAcquire) collider.GetComponent(typeof(TargetAcquire));
            if (!ta || ta.combatTarget != item.owner) {
                continue;
            }
            Transform flare = Recycler.Activate(flarePrefab, transform.position, UnityEngine.Random.rotation);
            Recycler.Deactivate(flare.gameObject, 15f);
            flare.GetComponent<Rigidbody>().velocity = item.owner.GetComponent<Rigidbody>().velocity * 1.5f;
            TargetAcquire flareTA = (TargetAcquire) flare.GetComponent(typeof(TargetAcquire));
            flareTA.faction = faction;
            ta.SetTarget(flare);
            numFlares += 1;
            // With maxFlares at 5, the fifth redirected projectile ends the scan even if more are
            // still in range.
            if (numFlares >= maxFlares) {
                if (item.type == ItemType.Effect) {
                    item.Recycle();
                }
                break;
            }
            yield return new WaitForSeconds(0.125f);
        }
        if (item.type == ItemType.Effect) {
            item.Recycle();
        } else if (numFlares != 0) {
            CombatConsole.Write(flarePrefab.name, Color.green, transform, "Lesser Hit");
            item.SetLastUsedTime();
        }
    }

    public virtual void Main()
    {
    }

}
