/*
 * Waits until its item has an owner. It then gives that owner a SinusCurveModifier with scale 0.25
 * and speed 1, unless one is already attached, and destroys its own game object either way.
 */
using System;
using UnityEngine;
using Boo.Lang;
using UnityScript.Lang;

[System.Serializable]
public class ApplySinusCurve : MonoBehaviour
{
    private Item item;

    public virtual void Awake()
    {
        item = (Item) GetComponent(typeof(Item));
    }

    public virtual void Update()
    {
        // This check runs every frame, and nothing happens while the item has no owner.
        if (item.owner) {
            SinusCurveModifier modifier = (SinusCurveModifier) item.owner.GetComponent(typeof(SinusCurveModifier));
            if (modifier) {
                UnityEngine.Object.Destroy(gameObject);
            } else {
                modifier = (SinusCurveModifier) item.owner.gameObject.AddComponent(typeof(SinusCurveModifier));
                modifier.scale = 0.25f;
                modifier.speed = 1f;
                UnityEngine.Object.Destroy(gameObject);
            }
        }
    }

    public virtual void Main()
    {
    }

}
