// Stand-in for UnityEngine.Rigidbody and UnityEngine.ForceMode (engine rigid body: velocity, forces, torque, drag and gravity, integrated each fixed step by Physics.Simulate).
using System;

namespace UnityEngine
{
	public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

	public class Rigidbody : Component
	{
		const float MaxAngularVelocity = 7f;

		// Motion is run-time state: a copy made by Instantiate starts at rest, as in the engine.
		[NonSerialized] Vector3 linear, angular;

		public Vector3 velocity { get { return linear; } set { linear = value; } }
		public Vector3 angularVelocity { get { return angular; } set { angular = value; } }
		public float mass { get; set; } = 1f;
		public float drag { get; set; }
		public float angularDrag { get; set; } = 0.05f;
		public bool useGravity { get; set; } = true;
		public bool isKinematic { get; set; }
		public bool freezeRotation { get; set; }

		// Pending changes for the next step: per second (Force, Acceleration) and at once (Impulse, VelocityChange).
		[NonSerialized] Vector3 accel, kick, angAccel, angKick;

		public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }
		public void AddForce(Vector3 force, ForceMode mode) { Add(ref accel, ref kick, force, mode); }
		public void AddRelativeForce(Vector3 force) { AddForce(transform.rotation * force, ForceMode.Force); }
		public void AddRelativeForce(Vector3 force, ForceMode mode) { AddForce(transform.rotation * force, mode); }
		public void AddTorque(Vector3 torque, ForceMode mode) { Add(ref angAccel, ref angKick, torque, mode); }
		public void AddRelativeTorque(Vector3 torque, ForceMode mode) { AddTorque(transform.rotation * torque, mode); }

		void Add(ref Vector3 perSecond, ref Vector3 atOnce, Vector3 f, ForceMode mode)
		{
			float m = mass > 0f ? mass : 1f;
			switch (mode)
			{
				case ForceMode.Force: perSecond += f / m; break;
				case ForceMode.Acceleration: perSecond += f; break;
				case ForceMode.Impulse: atOnce += f / m; break;
				default: atOnce += f; break;
			}
		}

		/// Pushes away from the point, full force at the point falling to none at the radius (a radius of 0 reaches everywhere).
		public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius)
		{
			Vector3 d = transform.position - explosionPosition;
			float dist = d.magnitude;
			if (dist <= 0f || (explosionRadius > 0f && dist > explosionRadius)) return;
			float f = explosionRadius > 0f ? explosionForce * (1f - dist / explosionRadius) : explosionForce;
			AddForce(d * (f / dist), ForceMode.Force);
		}

		public void MovePosition(Vector3 position) { transform.position = position; }
		public void MoveRotation(Quaternion rot) { transform.rotation = rot; }

		/// One fixed step: applies pending forces, gravity and drag, then moves and turns the transform.
		internal void Step(float dt)
		{
			Vector3 a = accel, k = kick, aa = angAccel, ak = angKick;
			accel = kick = angAccel = angKick = Vector3.zero;
			if (isKinematic) return;
			if (useGravity) a += new Vector3(0f, -9.81f, 0f);
			Vector3 v = (velocity + a * dt + k) * (1f / (1f + Math.Max(drag, 0f) * dt));
			velocity = v;
			transform.position += v * dt;
			if (freezeRotation) { angularVelocity = Vector3.zero; return; }
			Vector3 w = (angularVelocity + aa * dt + ak) * (1f / (1f + Math.Max(angularDrag, 0f) * dt));
			float speed = w.magnitude;
			if (speed > MaxAngularVelocity) { w = w * (MaxAngularVelocity / speed); speed = MaxAngularVelocity; }
			angularVelocity = w;
			if (speed > 0f) transform.rotation = Physics.Turn(w / speed, speed * dt, transform.rotation);
		}
	}
}
