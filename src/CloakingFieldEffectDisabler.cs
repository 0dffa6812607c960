/*
 * On any collision or trigger contact, tells the effect's game object to drop stealth by sending a
 * DeactivateStealth message, or removes this component once the effect is gone.
 */
using System;
using UnityEngine;
using Boo.Lang;
using UnityScript.Lang;

[System.Serializable]
public class CloakingFieldEffectDisabler : MonoBehaviour
{
    public Component effect;
    private float nextTick;

    public virtual void OnCollisionEnter(Collision collision)
    {
        // A destroyed or unset effect tests false, so only this component is removed, not its game
        // object.
        if (!effect) {
            UnityEngine.Object.Destroy(this);
        } else {
            effect.gameObject.SendMessage("DeactivateStealth", SendMessageOptions.DontRequireReceiver);
        }
    }

    public virtual void OnTriggerEnter(Collider thisCollider)
    {
        if (!effect) {
            UnityEngine.Object.Destroy(this);
        } else {
            effect.gameObject.SendMessage("DeactivateStealth", SendMessageOptions.DontRequireReceiver);
        }
    }

    public virtual void Main()
    {
    }

}
