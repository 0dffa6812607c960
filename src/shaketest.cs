/*
 * Plays a ring, a bloom and a camera shake together on a keypress, using the serialized distance,
 * speed and decay values.
 */
using Boo.Lang;
using UnityEngine;

[System.Serializable]
public class ShakeTest : MonoBehaviour
{
    public float distance = 10;
    public float speed = 25;
    public float decay = 0.5f;

    public virtual void OnKeypress()
    {
        Zigfrak.Ring();
        Zigfrak.Bloom();
        Zigfrak.Shake(distance, speed, decay);
    }
}
