/*
 * Shrinks the object linearly from its Start scale to 0.01 over ttl seconds, then deactivates it
 * through Recycler or destroys it. ResetStates restarts the animation for reuse.
 */
using System;
using UnityEngine;

[Serializable]
public class Shrink : MonoBehaviour
{
    public float ttl = 10f; // Length of animation
    public bool recycle = true; // Recycle it when complete
    private Vector3 startScale;
    private Vector3 endScale = new Vector3(0.01f, 0.01f, 0.01f);
    private float destroyTime;
    private Transform _transform;

    public void Start()
    {
        _transform = transform;
        startScale = _transform.localScale;
        destroyTime = Time.time + ttl;
    }

    /// <summary>
    /// Uses the transform and start scale cached in Start, so it must run after Start.
    /// </summary>
    public void ResetStates()
    {
        _transform.localScale = startScale;
        destroyTime = Time.time + ttl;
    }

    public void Update()
    {
        if (Time.time > destroyTime)
        {
            // Hide it / destroy it
            if (recycle)
                Recycler.Deactivate(gameObject);
            else
                Destroy(gameObject);
        }
        else
        {
            // Scale it down
            float progress = 1.0f - ((destroyTime - Time.time) / ttl);
            // Progress is the elapsed fraction of ttl: with ttl 10 and 4 seconds left, progress is
            // 0.6.
            _transform.localScale = Vector3.Lerp(startScale, endScale, progress);
        }
    }
}
