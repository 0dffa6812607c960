// Stand-in for UnityEngine.Renderer, MeshRenderer, LineRenderer, TrailRenderer, MeshFilter and Mesh:
// data only (nothing is drawn); renderers keep their materials, giving each renderer its own copy of
// a shared material on first access, and meshes keep their arrays, bounds and normals.
using System;

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material[] mats = new Material[0];

		public bool enabled { get; set; } = true;

		/// <summary>The materials as assigned, shared with other renderers.</summary>
		public Material[] sharedMaterials { get { return (Material[])mats.Clone(); } set { mats = value != null ? (Material[])value.Clone() : new Material[0]; } }

		/// <summary>This renderer's own materials: a shared one is copied on first access.</summary>
		public Material[] materials
		{
			get { for (int i = 0; i < mats.Length; i++) Own(i); return (Material[])mats.Clone(); }
			set { sharedMaterials = value; }
		}

		public Material material
		{
			get { return mats.Length > 0 ? Own(0) : null; }
			set { if (mats.Length == 0) mats = new Material[1]; mats[0] = value; }
		}

		Material Own(int i)
		{
			Material m = mats[i];
			if (m != null && m.owner != this) mats[i] = m = new Material(m) { owner = this };
			return m;
		}
	}

	public class MeshRenderer : Renderer { }
	public class TrailRenderer : Renderer { }

	public class LineRenderer : Renderer
	{
		internal Vector3[] positions = new Vector3[0];
		internal Color startColor = Color.white, endColor = Color.white;

		public void SetVertexCount(int count) { Array.Resize(ref positions, Math.Max(count, 0)); }
		/// <summary>An index outside the vertex count is ignored (the engine logs it).</summary>
		public void SetPosition(int index, Vector3 position) { if (index >= 0 && index < positions.Length) positions[index] = position; }
		public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
	}

	public class MeshFilter : Component
	{
		Mesh shared;
		bool own;

		public Mesh sharedMesh { get { return shared; } set { shared = value; own = false; } }
		/// <summary>This filter's own mesh: a shared one is copied on first access; with none, a new empty one.</summary>
		public Mesh mesh
		{
			get { if (!own) { shared = shared != null ? shared.Copy() : new Mesh(); own = true; } return shared; }
			set { shared = value; own = value != null; }
		}
	}

	public class Mesh : Object
	{
		Vector3[] verts = new Vector3[0];
		Vector2[] uvs = new Vector2[0];
		Vector4[] tans = new Vector4[0];
		int[] tris = new int[0];
		internal Vector3[] normals = new Vector3[0];
		internal Bounds bounds;

		public Vector3[] vertices { get { return (Vector3[])verts.Clone(); } set { verts = (Vector3[])value.Clone(); } }
		public Vector2[] uv { get { return (Vector2[])uvs.Clone(); } set { uvs = (Vector2[])value.Clone(); } }
		public Vector4[] tangents { get { return (Vector4[])tans.Clone(); } set { tans = (Vector4[])value.Clone(); } }
		public int[] triangles { get { return (int[])tris.Clone(); } set { tris = (int[])value.Clone(); } }

		internal Mesh Copy()
		{
			Mesh m = Instantiate(this);
			m.name = name + " Instance";
			return m;
		}

		/// <summary>The box around the vertices.</summary>
		public void RecalculateBounds()
		{
			if (verts.Length == 0) { bounds = new Bounds(); return; }
			Vector3 min = verts[0], max = verts[0];
			foreach (Vector3 v in verts)
			{
				min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
				max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
			}
			bounds = new Bounds((min + max) * 0.5f, max - min);
		}

		/// <summary>Each vertex's normal: the normalized sum of its triangles' face normals.</summary>
		public void RecalculateNormals()
		{
			var n = new Vector3[verts.Length];
			for (int i = 0; i + 2 < tris.Length; i += 3)
			{
				Vector3 f = Vector3.Cross(verts[tris[i + 1]] - verts[tris[i]], verts[tris[i + 2]] - verts[tris[i]]);
				n[tris[i]] += f; n[tris[i + 1]] += f; n[tris[i + 2]] += f;
			}
			for (int i = 0; i < n.Length; i++) n[i].Normalize();
			normals = n;
		}
	}
}
