using UnityEngine;
using System;

// A simple sine-wave for a UI item, handled in the Item Panel
[Serializable]
public class Sinewave : MonoBehaviour
{
    public float speed = 1.0f;
    public float scale = 1.0f;
    public Vector3 axis = Vector3.up;

    private Transform _transform;
    private float startTime = 0f;

    public void OnEnable()
    {
        startTime = Time.time;
    }

    public void Awake()
    {
        // Cache locally
        _transform = transform;
    }

    public void LateUpdate()
    {
        // Each frame overwrites localPosition, and LateUpdate runs after Update. At speed 1, the
        // period is 2π ≈ 6.28 s, and the offset swings by ±scale along axis.
        _transform.localPosition = axis * Mathf.Sin((startTime + Time.time) * speed) * scale;
    }
}
