using System;
using UnityEngine;

/// <summary>
/// Where and when a shot (or the ship itself) meets a moving target. Velocities come from the
/// rigidbodies, or for a transform without one from its movement over the last frame.
/// </summary>
[Serializable]
public class VelocityCalculator : MonoBehaviour
{
	public Transform sourceTransform;
	public Rigidbody sourceRigidbody;
	/// <summary>The thrust acceleration of what is sent (the projectile, or the ship).</summary>
	public float sourceAcceleration;
	/// <summary>The muzzle speed of a shot; 0 when the source flies there itself.</summary>
	public float bulletVelocityMagnitude;

	public Transform targetTransform;
	public Rigidbody targetRigidbody;
	public Vector3 targetPosition;
	/// <summary>The target's thrust acceleration, along its forward axis.</summary>
	public float targetAcceleration;

	public Vector3 relativeVelocity;
	public Vector3 interceptPosition;
	public float distance;
	/// <summary>Seconds until the meeting at interceptPosition.</summary>
	public float time;

	[NonSerialized] private Transform trackedSource, trackedTarget;
	[NonSerialized] private Vector3 lastSourcePos, lastTargetPos, sourceVelocity, targetVelocity;

	/// <summary>
	/// Velocities of transforms without a rigidbody, from their movement over one frame.
	/// </summary>
	public virtual void LateUpdate()
	{
		Track(sourceTransform, ref trackedSource, ref lastSourcePos, ref sourceVelocity);
		Track(targetTransform, ref trackedTarget, ref lastTargetPos, ref targetVelocity);
	}

	private static void Track(Transform t, ref Transform tracked, ref Vector3 lastPos, ref Vector3 velocity)
	{
		if (!t) { tracked = null; velocity = Vector3.zero; return; }
		Vector3 pos = t.position;
		velocity = t == tracked && Time.deltaTime > 0 ? (pos - lastPos) / Time.deltaTime : Vector3.zero;
		tracked = t;
		lastPos = pos;
	}

	/// <summary>
	/// Fills relativeVelocity, distance, time and interceptPosition from the source and target
	/// as they are now. The meeting time is refined a few times, each pass aiming at where the
	/// target will be after the previous estimate.
	/// </summary>
	public virtual void Compute()
	{
		Vector3 source = sourceTransform ? sourceTransform.position : Vector3.zero;
		if (targetTransform) targetPosition = targetTransform.position;
		Vector3 vs = sourceRigidbody ? sourceRigidbody.velocity : (sourceTransform == trackedSource ? sourceVelocity : Vector3.zero);
		Vector3 vt = targetRigidbody ? targetRigidbody.velocity : (targetTransform && targetTransform == trackedTarget ? targetVelocity : Vector3.zero);
		Vector3 at = targetTransform ? targetTransform.forward * targetAcceleration : Vector3.zero;
		relativeVelocity = vt - vs;
		distance = Vector3.Distance(source, targetPosition);
		time = 0;
		interceptPosition = targetPosition;
		for (int i = 0; i < 4; i++)
		{
			float t = TimeToCover(Vector3.Distance(source, interceptPosition));
			if (t < 0) break;
			time = t;
			interceptPosition = targetPosition + relativeVelocity * t + at * (0.5f * t * t);
		}
	}

	/// <summary>
	/// Seconds for the source to cover d from its muzzle speed and acceleration (d = v t + a t² / 2);
	/// -1 when it has neither.
	/// </summary>
	private float TimeToCover(float d)
	{
		float v = bulletVelocityMagnitude, a = sourceAcceleration;
		if (a > 0) return (Mathf.Sqrt(v * v + 2 * a * d) - v) / a;
		return v > 0 ? d / v : -1;
	}

	/// <summary>
	/// Forgets the target: the meeting point becomes the source's own position.
	/// </summary>
	public virtual void ClearTarget()
	{
		targetTransform = null;
		targetRigidbody = null;
		targetAcceleration = 0;
		targetPosition = interceptPosition = sourceTransform ? sourceTransform.position : Vector3.zero;
		relativeVelocity = Vector3.zero;
		distance = 0;
		time = 0;
	}
}
