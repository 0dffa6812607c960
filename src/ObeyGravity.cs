using System;
using UnityEngine;

/// <summary>
/// Marks a unit as subject to gravity (CombatUnit.gravity).
/// </summary>
[Serializable]
public class ObeyGravity : MonoBehaviour
{
}
