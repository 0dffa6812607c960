using System;
using UnityEngine;

/// <summary>
/// The low-pass audio filter on the galaxy scene's listener (Zigfrak.lowPass); it holds no
/// settings of its own that the game reads.
/// </summary>
[Serializable]
public class LowPassFilterBecauseFuckUnity : MonoBehaviour
{
}
