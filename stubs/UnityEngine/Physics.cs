// Stand-in for UnityEngine.Physics, RaycastHit and Collision (engine physics: the fixed step, overlap messages and shape queries on the plain shapes).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct RaycastHit
	{
		public Collider collider { get; internal set; }
		public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
		/// The hit rigidbody's transform, else the collider's, as the engine gives it.
		public Transform transform { get { return Physics.BodyTransform(collider); } }
		/// <summary>
		/// These are internal fields here. Unity's RaycastHit exposes point and distance as public
		/// properties, along with normal and other members this stub lacks.
		/// </summary>
		internal Vector3 point;
		internal float distance;
	}

	/// <summary>
	/// Only relativeVelocity, transform and contacts are set here. Unity's Collision also gives the
	/// collider, gameObject, rigidbody and impulse of the other side.
	/// </summary>
	public class Collision
	{
		public Vector3 relativeVelocity { get; internal set; }
		public Transform transform { get; internal set; }
		public ContactPoint[] contacts { get; internal set; }
	}

	public class Physics
	{
		const int DefaultRaycastLayers = ~(1 << 2), AllLayers = -1;

		struct Pair { public Collider a, b; public bool trigger; }
		struct Body { public Collider c; public Rigidbody rb; public Vector3 lo, hi; }

		static readonly HashSet<long> ignored = new HashSet<long>();
		static Dictionary<long, Pair> touching = new Dictionary<long, Pair>();

		public static void IgnoreCollision(Collider collider1, Collider collider2) { IgnoreCollision(collider1, collider2, true); }

		public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore)
		{
			if (collider1 == null || collider2 == null) return;
			if (ignore) ignored.Add(Key(collider1, collider2));
			else ignored.Remove(Key(collider1, collider2));
		}

		/// One fixed step: integrates the rigidbodies, then sends the enter, stay and exit messages of touching colliders.
		internal static void Simulate(float dt)
		{
			foreach (Object o in Object.FindObjectsOfType(typeof(Rigidbody))) ((Rigidbody)o).Step(dt);
			List<Body> bodies = new List<Body>();
			foreach (Object o in Object.FindObjectsOfType(typeof(Collider)))
			{
				Collider c = (Collider)o;
				Bounds b = c.bounds;
				bodies.Add(new Body { c = c, rb = c.attachedRigidbody, lo = b.center - b.extents, hi = b.center + b.extents });
			}
			bodies.Sort((x, y) => x.lo.x.CompareTo(y.lo.x));
			Dictionary<long, Pair> now = new Dictionary<long, Pair>();
			for (int i = 0; i < bodies.Count; i++)
			{
				Body p = bodies[i];
				for (int j = i + 1; j < bodies.Count && bodies[j].lo.x <= p.hi.x; j++)
				{
					Body q = bodies[j];
					if (q.lo.y > p.hi.y || q.hi.y < p.lo.y || q.lo.z > p.hi.z || q.hi.z < p.lo.z) continue;
					if (p.c.gameObject == q.c.gameObject || (p.rb != null && p.rb == q.rb)) continue;
					bool trigger = p.c.isTrigger || q.c.isTrigger;
					// The engine reports a trigger only with a rigidbody on either side, a collision only with a moving one.
					if (trigger ? p.rb == null && q.rb == null : !Dynamic(p.rb) && !Dynamic(q.rb)) continue;
					long key = Key(p.c, q.c);
					if (ignored.Contains(key) || !Overlap(p.c, q.c)) continue;
					now[key] = new Pair { a = p.c, b = q.c, trigger = trigger };
				}
			}
			Dictionary<long, Pair> before = touching;
			touching = now;
			foreach (KeyValuePair<long, Pair> e in now)
			{
				bool was = before.ContainsKey(e.Key);
				// A touching non-trigger pair gets only OnCollisionEnter and, when the two part,
				// OnCollisionExit. Unity also sends OnCollisionStay on every step they keep
				// touching.
				if (e.Value.trigger) Notify(e.Value, was ? "OnTriggerStay" : "OnTriggerEnter");
				else if (!was) Notify(e.Value, "OnCollisionEnter");
			}
			foreach (KeyValuePair<long, Pair> e in before)
				if (!now.ContainsKey(e.Key)) Notify(e.Value, e.Value.trigger ? "OnTriggerExit" : "OnCollisionExit");
		}

		static bool Dynamic(Rigidbody rb) { return rb != null && !rb.isKinematic; }

		static long Key(Collider x, Collider y)
		{
			long a = x.GetInstanceID(), b = y.GetInstanceID();
			return a < b ? (a << 32) | (uint)b : (b << 32) | (uint)a;
		}

		/// Tells both sides of a pair, while both are still alive and active (earlier messages may have changed that).
		static void Notify(Pair p, string message)
		{
			if (p.a == null || p.b == null || !p.a.gameObject.activeInHierarchy || !p.b.gameObject.activeInHierarchy) return;
			if (p.trigger)
			{
				Send(p.a, message, p.b);
				Send(p.b, message, p.a);
				return;
			}
			// Each collision message carries a single contact at the midpoint of the two
			// colliders' closest points to each other's bounds centre. Unity reports the contact
			// points its solver finds.
			Vector3 point = (p.a.ClosestPoint(p.b.bounds.center) + p.b.ClosestPoint(p.a.bounds.center)) * 0.5f;
			Send(p.a, message, Hit(p.a, p.b, point));
			Send(p.b, message, Hit(p.b, p.a, point));
		}

		static Collision Hit(Collider self, Collider other, Vector3 point)
		{
			Rigidbody rs = self.attachedRigidbody, ro = other.attachedRigidbody;
			Vector3 vs = rs != null ? rs.velocity : Vector3.zero, vo = ro != null ? ro.velocity : Vector3.zero;
			return new Collision { relativeVelocity = vs - vo, transform = BodyTransform(other), contacts = new ContactPoint[] { new ContactPoint(point) } };
		}

		/// Sends to the collider's object and, if elsewhere, its rigidbody's object.
		static void Send(Collider self, string message, object arg)
		{
			GameObject g = self.gameObject;
			Rigidbody rb = self.attachedRigidbody;
			g.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
			if (rb != null && rb.gameObject != g) rb.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
		}

		internal static Transform BodyTransform(Collider c)
		{
			if (c == null) return null;
			Rigidbody rb = c.attachedRigidbody;
			return rb != null ? rb.transform : c.transform;
		}

		static bool Overlap(Collider a, Collider b)
		{
			Vector3 ca, cb, ha, hb;
			Quaternion qa, qb;
			bool boxA = a.Shape(out ca, out qa, out ha), boxB = b.Shape(out cb, out qb, out hb);
			if (!boxA) return (b.ClosestPoint(ca) - ca).magnitude <= ha.x;
			if (!boxB) return (a.ClosestPoint(cb) - cb).magnitude <= hb.x;
			// Two boxes: separating axis test on the 3 + 3 face axes and their 9 cross products.
			Vector3[] ua = Axes(qa), ub = Axes(qb);
			Vector3 d = cb - ca;
			for (int i = 0; i < 15; i++)
			{
				Vector3 l = i < 3 ? ua[i] : i < 6 ? ub[i - 3] : Vector3.Cross(ua[(i - 6) / 3], ub[(i - 6) % 3]);
				if (l.sqrMagnitude < 1e-10f) continue;
				float r = Reach(ua, ha, l) + Reach(ub, hb, l);
				if (Math.Abs(Vector3.Dot(d, l)) > r) return false;
			}
			return true;
		}

		static Vector3[] Axes(Quaternion q) { return new Vector3[] { q * Vector3.right, q * Vector3.up, q * Vector3.forward }; }

		static float Reach(Vector3[] u, Vector3 h, Vector3 l)
		{
			return h.x * Math.Abs(Vector3.Dot(u[0], l)) + h.y * Math.Abs(Vector3.Dot(u[1], l)) + h.z * Math.Abs(Vector3.Dot(u[2], l));
		}

		static IEnumerable<Collider> Colliders(int layerMask)
		{
			foreach (Object o in Object.FindObjectsOfType(typeof(Collider)))
			{
				Collider c = (Collider)o;
				if ((layerMask & (1 << c.gameObject.layer)) != 0) yield return c;
			}
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo)
		{
			return Raycast(ray.origin, ray.direction, out hitInfo, float.PositiveInfinity);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
		{
			RaycastHit[] hits = RaycastAll(origin, direction, maxDistance, DefaultRaycastLayers);
			hitInfo = hits.Length > 0 ? hits[0] : new RaycastHit();
			return hits.Length > 0;
		}

		/// Every collider the ray enters within maxDistance, nearest first; a ray starting inside a collider misses it, as the engine's do.
		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			float len = direction.magnitude;
			if (len > 0f)
			{
				Vector3 dir = direction / len;
				foreach (Collider c in Colliders(layerMask))
				{
					float t = RayDistance(c, origin, dir);
					if (t >= 0f && t <= maxDistance) hits.Add(new RaycastHit { collider = c, distance = t, point = origin + dir * t });
				}
			}
			// Hits are sorted nearest first here. Unity's RaycastAll returns its hits in no
			// guaranteed order.
			hits.Sort((x, y) => x.distance.CompareTo(y.distance));
			return hits.ToArray();
		}

		/// Distance along the unit ray to where it enters the collider, or -1.
		static float RayDistance(Collider col, Vector3 o, Vector3 dir)
		{
			Vector3 c, h;
			Quaternion q;
			if (!col.Shape(out c, out q, out h))
			{
				Vector3 m = o - c;
				float b = Vector3.Dot(m, dir), e = Vector3.Dot(m, m) - h.x * h.x, disc = b * b - e;
				if (e <= 0f || b > 0f || disc < 0f) return -1f;
				return -b - (float)Math.Sqrt(disc);
			}
			Quaternion inv = Quaternion.Inverse(q);
			Vector3 lo = inv * (o - c), ld = inv * dir;
			float near = float.NegativeInfinity, far = float.PositiveInfinity;
			for (int i = 0; i < 3; i++)
			{
				float p = Get(lo, i), d = Get(ld, i), half = Get(h, i);
				if (Math.Abs(d) < 1e-9f)
				{
					if (Math.Abs(p) > half) return -1f;
					continue;
				}
				float t1 = (-half - p) / d, t2 = (half - p) / d;
				near = Math.Max(near, Math.Min(t1, t2));
				far = Math.Min(far, Math.Max(t1, t2));
				if (near > far) return -1f;
			}
			return near >= 0f ? near : -1f;
		}

		static float Get(Vector3 v, int i) { return i == 0 ? v.x : i == 1 ? v.y : v.z; }

		public static Collider[] OverlapSphere(Vector3 position, float radius) { return OverlapSphere(position, radius, AllLayers); }

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
		{
			List<Collider> found = new List<Collider>();
			foreach (Collider c in Colliders(layerMask))
				if ((c.ClosestPoint(position) - position).magnitude <= radius) found.Add(c);
			return found.ToArray();
		}

		public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask)
		{
			List<Collider> found = new List<Collider>();
			foreach (Collider c in Colliders(layerMask))
			{
				// Nearest points of the segment and the shape, by projecting back and forth (both are convex).
				Vector3 s = (point0 + point1) * 0.5f;
				for (int i = 0; i < 8; i++) s = OnSegment(point0, point1, c.ClosestPoint(s));
				if ((c.ClosestPoint(s) - s).magnitude <= radius) found.Add(c);
			}
			return found.ToArray();
		}

		static Vector3 OnSegment(Vector3 a, Vector3 b, Vector3 p)
		{
			Vector3 ab = b - a;
			float len2 = Vector3.Dot(ab, ab);
			return len2 > 0f ? a + ab * Math.Clamp(Vector3.Dot(p - a, ab) / len2, 0f, 1f) : a;
		}

		/// q turned further by angle radians about a world unit axis.
		internal static Quaternion Turn(Vector3 axis, float angle, Quaternion q)
		{
			Quaternion r = Quaternion.AngleAxis(angle * Mathf.Rad2Deg, axis) * q;
			float n = (float)Math.Sqrt(Quaternion.Dot(r, r));
			return new Quaternion(r.x / n, r.y / n, r.z / n, r.w / n);
		}
	}
}
