/*
 * Pairs a pressed flag with a Rect in a Unity-serializable value type.
 */
using UnityEngine;

[System.Serializable]
public struct ButtonState {
    public bool pressed;
    public Rect rect;
    public ButtonState (bool _pressed, Rect _rect) {
        pressed = _pressed;
        rect = _rect;
    }
}
