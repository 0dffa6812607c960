using System;
using UnityEngine;

/// <summary>
/// A cooldown group. Items that list the same SharedCooldown object go on cooldown together; they
/// are matched by reference (Item.cs), so it is an engine object that copies share, not a value.
/// </summary>
[Serializable]
public class SharedCooldown : MonoBehaviour
{
}
