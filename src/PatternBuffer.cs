/*
 * Exposes the latest awakened instance as current and gives it a fresh Inventory component, which
 * AddItem forwards to and returns the result of.
 */
using System;
using UnityEngine;

[Serializable]
public class PatternBuffer : MonoBehaviour
{
    public Inventory inventory;
    [NonSerialized] public static PatternBuffer current;

    public virtual void Awake()
    {
        current = null;
        current = this;
        inventory = (Inventory)gameObject.AddComponent(typeof(Inventory));
    }

    public virtual bool AddItem(Item item)
    {
        return inventory.AddItem(item);
    }
    
    public virtual void Main()
    {
    }
}
