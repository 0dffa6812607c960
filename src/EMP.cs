/*
 * Disables ships inside a sphere around this object once, at Start. Each active collider in range
 * goes to DisableShip, which needs both TakeDamage and TargetAcquire on the transform and skips
 * ones recently disabled. It disables each for 5 to 10 s, with an optional visual effect lasting
 * as long. A hit on the player's ship also adds a debuff item carrying this item's image and
 * description, a screen shake and a one-in-two chance of a ring.
 */
using System;
using UnityEngine;
using Boo.Lang;
using UnityScript.Lang;

[System.Serializable]
public class EMP : MonoBehaviour
{
    public Transform disableEffect;
    public int radius;
    /// <summary>
    /// The shake settings are static, so all EMP instances share them.
    /// </summary>
    [NonSerialized]
    public static float shakeDist = 25f;
    [NonSerialized]
    public static float shakeSpeed = 50f;
    [NonSerialized]
    public static float shakeDecay = 0.5f;

    public EMP()
    {
        radius = 50000;
    }

    public virtual void Start()
    {
        ResetStates();
    }

    public virtual void ResetStates()
    {
        Collider[] colliders = Physics.OverlapSphere(transform.position, (float) radius, Zigfrak.game.mainCamera.cullingMask);
        foreach (Collider collider in colliders) {
            if (collider == null) {
                continue;
            }
            if (!collider.gameObject.activeInHierarchy) {
                continue;
            }
            // There is no faction check, so anything on the camera's culling layers within the
            // radius is treated as a target.
            DisableShip(collider.transform);
        }
        Zigfrak.Bloom();
    }

    public virtual void DisableShip(Transform them)
    {
        TakeDamage td;
        TargetAcquire ta;
        if (them != null && them.gameObject.activeInHierarchy) {
            td = (TakeDamage) them.GetComponent(typeof(TakeDamage));
            ta = (TargetAcquire) them.GetComponent(typeof(TargetAcquire));
            if (ta != null && td != null) {
                if (td.RecentlyDisabled()) {
                    return;
                }
                // Random.value lies in 0 to 1, so the duration runs from 5 s to 10 s; for example,
                // 0.4 gives 7 s.
                float time = 5f + (UnityEngine.Random.value*5f);
                td.Disable(time);
                if (disableEffect) {
                    Transform t = (Transform) UnityEngine.Object.Instantiate(disableEffect, them.position, them.rotation);
                    UnityEngine.Object.Destroy(t.gameObject, time);
                }
                if (td == Zigfrak.playerTD) {
                    Item effect = Zigfrak.game.genericEffect.ApplyEffect(Zigfrak.playerInventory, time, this.name, DamageType.Electro);
                    if (effect != null) {
                        effect.isDebuff = true;
                        Item srcItem = (Item) GetComponent(typeof(Item));
                        // The debuff takes the source item's image and description only when an
                        // active Item sits on this same object.
                        if (srcItem != null && srcItem.gameObject.activeInHierarchy) {
                            effect.image = srcItem.image;
                            effect.description = srcItem.description;
                        }
                    }
                    if (UnityEngine.Random.value < 0.5f) {
                        Zigfrak.Ring();
                    }
                    Zigfrak.Shake(shakeDist, shakeSpeed, shakeDecay);
                }
            }
        }
    }

    public virtual void Main()
    {
    }

}
