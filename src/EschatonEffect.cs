/*
 * On Start, optionally flashes the screen and sets degrade on the TakeDamage of every live target
 * whose faction matches the faction field. Only an empty or missing target list makes it destroy
 * its own game object.
 */
using System;
using UnityEngine;
using Boo.Lang;
using UnityScript.Lang;

[System.Serializable]
public class EschatonEffect : MonoBehaviour
{
    public Item item;
    public Faction faction;

    public EschatonEffect()
    {
    }

    public virtual void Start()
    {
        if (Options.fullScreenFlash) {
            Zigfrak.Flash();
        }
        if (TargetAcquire.allTargets == null || TargetAcquire.allTargets.Count == 0) {
            UnityEngine.Object.Destroy(transform.gameObject);
        } else {
            foreach (TargetAcquire ta in TargetAcquire.allTargets) {
                if (!ta) {
                    continue;
                }
                if (ta.faction != faction) {
                    continue;
                }
                TakeDamage td = (TakeDamage) ta.GetComponent(typeof(TakeDamage));
                td.degrade = true;
            }
        }
    }

    public virtual void Main()
    {
    }

}
