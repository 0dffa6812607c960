// Stand-in for UnityEngine.Collider, BoxCollider and MeshCollider (engine collision shapes: a bounding sphere, or an oriented box for BoxCollider, in world space).
using System;

namespace UnityEngine
{
	public class Collider : Component
	{
		public bool isTrigger { get; set; }

		/// World axis-aligned box around the shape.
		public Bounds bounds
		{
			get
			{
				Vector3 c, h;
				Quaternion q;
				if (!Shape(out c, out q, out h)) return new Bounds(c, h * 2f);
				Vector3 e = Abs(q * new Vector3(h.x, 0f, 0f)) + Abs(q * new Vector3(0f, h.y, 0f)) + Abs(q * new Vector3(0f, 0f, h.z));
				return new Bounds(c, e * 2f);
			}
		}

		/// The rigidbody on this object or the nearest parent that has one.
		internal Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Rigidbody rb = t.GetComponent<Rigidbody>();
					if (rb != null) return rb;
				}
				return null;
			}
		}

		/// World shape: centre, rotation and half extents; false for a sphere (radius in each half extent).
		/// The plain collider is a sphere of half the largest scale (a unit shape).
		internal virtual bool Shape(out Vector3 centre, out Quaternion rotation, out Vector3 half)
		{
			Vector3 s = Abs(transform.lossyScale);
			float r = 0.5f * Math.Max(s.x, Math.Max(s.y, s.z));
			centre = transform.position;
			rotation = transform.rotation;
			half = new Vector3(r, r, r);
			return false;
		}

		/// The point of the shape nearest to p (p itself when inside).
		internal Vector3 ClosestPoint(Vector3 p)
		{
			Vector3 c, h;
			Quaternion q;
			if (!Shape(out c, out q, out h))
			{
				Vector3 d = p - c;
				float m = d.magnitude;
				return m <= h.x ? p : c + d * (h.x / m);
			}
			Vector3 l = Quaternion.Inverse(q) * (p - c);
			return c + q * new Vector3(Math.Clamp(l.x, -h.x, h.x), Math.Clamp(l.y, -h.y, h.y), Math.Clamp(l.z, -h.z, h.z));
		}

		internal static Vector3 Abs(Vector3 v) { return new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z)); }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		internal override bool Shape(out Vector3 centre, out Quaternion rotation, out Vector3 half)
		{
			Vector3 s = transform.lossyScale;
			rotation = transform.rotation;
			centre = transform.position + rotation * Vector3.Scale(center, s);
			half = Abs(Vector3.Scale(size, s)) * 0.5f;
			return true;
		}
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh { get; set; }
		public bool convex { get; set; }

		// Radius of the scaled vertices, kept until the vertices or scale change.
		[NonSerialized] Vector3[] radiusVertices;
		[NonSerialized] Vector3 radiusScale;
		[NonSerialized] float radius;

		/// A sphere about the object's origin holding every scaled vertex; without a mesh, the plain collider's sphere.
		internal override bool Shape(out Vector3 centre, out Quaternion rotation, out Vector3 half)
		{
			Vector3[] v = sharedMesh != null ? sharedMesh.vertices : null;
			if (v == null || v.Length == 0) return base.Shape(out centre, out rotation, out half);
			Vector3 s = transform.lossyScale;
			if (!ReferenceEquals(v, radiusVertices) || s != radiusScale)
			{
				radius = 0f;
				foreach (Vector3 p in v) radius = Math.Max(radius, Vector3.Scale(p, s).magnitude);
				radiusVertices = v;
				radiusScale = s;
			}
			centre = transform.position;
			rotation = transform.rotation;
			half = new Vector3(radius, radius, radius);
			return false;
		}
	}
}
