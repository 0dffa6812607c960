using System;
using UnityEngine;

// Obsoletes ShipPhysicsProcessor

[RequireComponent(typeof(Rigidbody))]
[Serializable]
public class SimpleVelocityLimiter : MonoBehaviour
{
    public float maxVelocity = 0f;

    private Rigidbody rb;
    /// <summary>
    /// Squared magnitudes are compared, which avoids a square root per tick.
    /// </summary>
    private float sqrMaxVelocity = 0.0f; // The square of the max velocity. So we don't have to recalculate it every tick

    public void Awake()
    {
        rb = GetComponent<Rigidbody>();

        // Set maxVelocity through SetMaxVelocity so the cached square stays in sync. At 0, every
        // moving body is stopped each tick.
        SetMaxVelocity(maxVelocity);
    }

    public void SetMaxVelocity(float maxVelocity)
    {
        this.maxVelocity = maxVelocity;
        sqrMaxVelocity = maxVelocity * maxVelocity;
    }

    public void FixedUpdate()
    {
        Vector3 velocity = rb.velocity;
        // A velocity exactly at the limit is left alone.
        if (velocity.sqrMagnitude <= sqrMaxVelocity)
            return;

        // Otherwise, scale its velocity to match our max velocity
        rb.velocity = velocity.normalized * maxVelocity;
    }
}
