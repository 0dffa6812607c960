/*
 * Estimates how long something launched from this object takes to reach target, and where to aim.
 * It assumes constant acceleration inputForce / inputMass starting from initialVelocity. Compute
 * fills the public result fields and caches the rigidbody. DistanceAtTime and VelocityAtTime use
 * the acceleration that the last Compute stored.
 */
using System;
using UnityEngine;

[Serializable]
public class TargetTracking : MonoBehaviour
{
	public Transform target;

	public float inputForce;

	public float inputMass;

	public float initialVelocity;

	public float distance;

	public float acceleration;

	public float maxAcceleration;

	public float avgVelocity;

	public float finalVelocity;

	public float collisionTime;

	public float minCollisionTime;

	public int direction;

	public Vector3 relVelocity;

	public Vector3 interceptPos;

	public Vector3 minInterceptPos;

	public Rigidbody parentRigidbody;

	public Vector3 myPos;

	public Vector3 tarPos;

	public Vector3 myVel;

	public Vector3 tarVel;

	[NonSerialized]
	private static string cameraControllerName = "CameraController";

	public TargetTracking()
	{
		this.inputMass = 1f;
	}

	public virtual void Compute()
	{
		if (!this.transform)
		{
			return;
		}
		// The rigidbody is looked up on this object, then its parent, then its grandparent, and
		// cached once found.
		if (!this.parentRigidbody)
		{
			this.parentRigidbody = (Rigidbody)this.transform.GetComponent(typeof(Rigidbody));
		}
		if (!this.parentRigidbody && this.transform.parent)
		{
			this.parentRigidbody = (Rigidbody)this.transform.parent.GetComponent(typeof(Rigidbody));
		}
		if (!this.parentRigidbody && this.transform.parent && this.transform.parent.parent)
		{
			this.parentRigidbody = (Rigidbody)this.transform.parent.parent.GetComponent(typeof(Rigidbody));
		}
		this.myPos = this.transform.position;
		if (this.target)
		{
			this.tarPos = this.target.position;
		}
		this.myVel = this.parentRigidbody.velocity;
		// A target with this name is treated as the camera, so its motion comes from Camera.main's
		// velocity.
		if (this.target && this.target.name == TargetTracking.cameraControllerName)
		{
			this.tarVel = Camera.main.velocity;
		}
		else if (!this.target || !this.target.GetComponent<Rigidbody>())
		{
			this.tarVel = Vector3.zero;
		}
		else
		{
			this.tarVel = this.target.GetComponent<Rigidbody>().velocity;
		}
		this.acceleration = this.inputForce / this.inputMass;
		this.distance = Vector3.Distance(this.myPos, this.tarPos);
		if (this.acceleration == 0f)
		{
			this.avgVelocity = this.initialVelocity;
		}
		else
		{
			// Example: with initialVelocity 10, acceleration 20 and distance 30, avgVelocity is
			// sqrt(100 + 0.5 * 20 * 30) = 20, so collisionTime is 30 / 20 = 1.5 s.
			this.avgVelocity = Mathf.Sqrt(this.initialVelocity * this.initialVelocity + 0.5f * this.acceleration * this.distance);
		}
		if (this.avgVelocity <= 0f)
		{
			// A non-positive speed falls back to a 1-second flight time rather than dividing by
			// zero.
			this.collisionTime = 1f;
		}
		else
		{
			this.collisionTime = this.distance / this.avgVelocity;
		}
		this.relVelocity = this.myVel - this.tarVel;
		// With the example above, finalVelocity is 10 + 20 * 1.5 = 40.
		this.finalVelocity = this.initialVelocity + this.acceleration * this.collisionTime;
		float maxAvgVelocity = 0f;
		if (this.maxAcceleration <= 0f)
		{
			maxAvgVelocity = this.initialVelocity;
		}
		else
		{
			// maxAcceleration gives the shortest flight time. With maxAcceleration 60 in the
			// example, the speed is sqrt(100 + 900) ≈ 31.6 and minCollisionTime is about 0.95 s.
			maxAvgVelocity = Mathf.Sqrt(this.initialVelocity * this.initialVelocity + 0.5f * this.maxAcceleration * this.distance);
		}
		if (maxAvgVelocity == 0f)
		{
			this.minCollisionTime = 1f;
		}
		else
		{
			this.minCollisionTime = this.distance / maxAvgVelocity;
		}
		// Subtracting one second of velocity from both positions gives their distance a second
		// ago. direction is 1 when closing, -1 when separating, and 0 when unchanged.
		float previousDistance = Vector3.Distance(this.myPos - this.myVel, this.tarPos - this.tarVel);
		if (this.distance == previousDistance)
		{
			this.direction = 0;
		}
		else if (previousDistance > this.distance)
		{
			this.direction = 1;
		}
		else
		{
			this.direction = -1;
		}
		// This equals tarPos + (tarVel - myVel) * t. The aim point is the target moved by its
		// velocity relative to this object over the flight time.
		this.interceptPos = this.tarPos - this.relVelocity * this.collisionTime;
		this.minInterceptPos = this.tarPos - this.relVelocity * this.minCollisionTime;
	}

	public virtual float DistanceAtTime(float time)
	{
		// Distance covered is v0·t + a·t²/2. For example, v0 = 10, a = 20 and t = 1.5 give 15 +
		// 22.5 = 37.5.
		return this.initialVelocity * time + this.acceleration * time / 2f * time;
	}

	public virtual float VelocityAtTime(float time)
	{
		return this.initialVelocity + time * this.acceleration;
	}

	public virtual void Main()
	{
	}
}
