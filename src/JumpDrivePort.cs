/*
 * Holds an item and a TechType for a jump drive slot, with no behavior.
 */
using System;
using UnityEngine;

[Serializable]
public class JumpDrivePort : MonoBehaviour
{
    public Item item;
    public TechType techType;

    public virtual void Main()
    {
    }
}
