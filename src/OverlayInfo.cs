using UnityEngine;
using System;

/// <summary>
/// Marked serializable so Unity can serialize the struct when it appears as a field in serialized
/// objects.
/// </summary>
[System.Serializable]
public struct OverlayInfo
{
    public TargetAcquire ta;
    public Pickup pickup;
    public Interactable interact;

	public Color color;
    public string label;
    public Vector3 screenPos;
    public int x;
    public int y;
    public Vector3 interceptPos;
    public int length;
    public int halfLength;
    public int minLength;
    public int maxLength;
    public Rect rect;
    public Texture2D marker;
    public int space;
    public int offset;
    public float dist;
    public string distLabel;
    public Color distColor;
    public int distSpace;
    public float distAmt;
    public bool drawDistance;
    public string velocityLabel;
    public Color velocityColor;
    public float distAlpha;
    public float plateAlpha;
    public RangefinderBehavior rangefinderBehavior;

    /// <summary>
    /// Chaining to this() first sets every field to its default, which a struct constructor needs
    /// before it returns, so only ta is assigned and pickup and interact stay null.
    /// </summary>
    public OverlayInfo(TargetAcquire thisTA) : this() {
        ta = thisTA;
    }
    /// <summary>
    /// Same pattern: only pickup is set and every other field keeps its default.
    /// </summary>
    public OverlayInfo(Pickup thisPickup) : this() {
        pickup = thisPickup;
    }
    /// <summary>
    /// Only interact is set.
    /// </summary>
    public OverlayInfo(Interactable thisInteract) : this() {
        interact = thisInteract;
    }
}
