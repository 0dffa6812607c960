// Stand-in for the engine's Transform: the object hierarchy with local and world position,
// rotation and scale.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		Vector3 localPositionField = Vector3.zero;
		Quaternion localRotationField = Quaternion.identity;
		Vector3 localScaleField = Vector3.one;
		[NonSerialized] internal Transform parentField;
		[NonSerialized] internal List<Transform> children = new List<Transform>();

		public Vector3 localPosition { get { return localPositionField; } set { localPositionField = value; } }
		public Quaternion localRotation { get { return localRotationField; } set { localRotationField = value; } }
		public Vector3 localScale { get { return localScaleField; } set { localScaleField = value; } }
		public Vector3 lossyScale { get { return parentField == null ? localScaleField : Vector3.Scale(parentField.lossyScale, localScaleField); } }

		public Vector3 position
		{
			get { return parentField == null ? localPositionField : parentField.TransformPoint(localPositionField); }
			set { localPositionField = parentField == null ? value : parentField.InverseTransformPoint(value); }
		}
		public Quaternion rotation
		{
			get { return parentField == null ? localRotationField : parentField.rotation * localRotationField; }
			set { localRotationField = parentField == null ? value : Quaternion.Inverse(parentField.rotation) * value; }
		}
		/// <summary>
		/// Only a setter is declared here, while Unity's eulerAngles can also be read; setting it
		/// goes through rotation, so it sets world rotation as Unity does.
		/// </summary>
		public Vector3 eulerAngles { set { rotation = Quaternion.Euler(value); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }
		public Vector3 up { get { return rotation * Vector3.up; } }
		public Vector3 right { get { return rotation * Vector3.right; } }

		public Transform parent
		{
			get { return parentField; }
			// Unlike Unity, which refuses to make a transform the parent of itself or of one of
			// its own ancestors, this setter accepts any value.
			set
			{
				if (value == parentField) return;
				Vector3 p = position, s = lossyScale;
				Quaternion r = rotation;
				if (parentField != null) parentField.children.Remove(this);
				parentField = value;
				if (value != null) value.children.Add(this);
				position = p;
				rotation = r;
				Vector3 ps = value == null ? Vector3.one : value.lossyScale;
				localScaleField = new Vector3(Div(s.x, ps.x), Div(s.y, ps.y), Div(s.z, ps.z));
			}
		}
		static float Div(float a, float b) { return b == 0f ? a : a / b; }

		public Transform root { get { Transform t = this; while (t.parentField != null) t = t.parentField; return t; } }
		public int childCount { get { return children.Count; } }
		public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

		public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 s = lossyScale, q = Quaternion.Inverse(rotation) * (p - position);
			return new Vector3(Div(q.x, s.x), Div(q.y, s.y), Div(q.z, s.z));
		}
		public Vector3 TransformDirection(Vector3 direction) { return rotation * direction; }

		public void LookAt(Transform target) { LookAt(target.position, Vector3.up); }
		public void LookAt(Transform target, Vector3 worldUp) { LookAt(target.position, worldUp); }
		public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
		void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 d = worldPosition - position;
			if (d.sqrMagnitude > 0f) rotation = Quaternion.LookRotation(d, worldUp);
		}
		public void Rotate(Vector3 eulerAngles) { localRotationField = localRotationField * Quaternion.Euler(eulerAngles); }
	}
}
