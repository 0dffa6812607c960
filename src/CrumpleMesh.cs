/*
 * Deforms the attached mesh every frame by adding a noise offset to each axis of every vertex. The
 * offsets are measured from the vertex positions read on the first Update. The noise is sampled at
 * positions that move with time, so the surface keeps shifting. Normals are recomputed only when
 * the flag is set, but bounds are recomputed every frame.
 */
using System;
using UnityEngine;

[Serializable]
public class CrumpleMesh : MonoBehaviour {
	
	public float scale = 1f;
	public float speed = 1f;
	
	public bool recalculateNormals;
	
	private Vector3[] baseVertices;
	
	private Perlin noise;

	public virtual void Start(){
		noise = new Perlin();
	}
	
	public virtual void Update(){
		Mesh mesh = ((MeshFilter)GetComponent(typeof(MeshFilter))).mesh;
		// The original vertices are captured once, so each frame's displacement starts from the
		// undeformed shape instead of building on the last frame.
		if(baseVertices == null)baseVertices = mesh.vertices;
		
		Vector3[] vertices = new Vector3[baseVertices.Length];
		
		// Each axis gets its own constant offset, so the three noise samples for one vertex differ
		// and the vertex moves in all three directions.
		var x = Time.time * speed + 0.1365143f;
		var y = Time.time * speed + 1.21688f;
		var z = Time.time * speed + 2.5564f;
		
		for (int i=0;i<vertices.Length;i++)
		{
			Vector3 vertex = baseVertices[i];
			vertex.x += noise.Noise(x+vertex.x, x+vertex.y, x+vertex.z) * scale;
			vertex.y += noise.Noise(y+vertex.x, y+vertex.y, y+vertex.z) * scale;
			vertex.z += noise.Noise(z+vertex.x, z+vertex.y, z+vertex.z) * scale;
			vertices[i] = vertex;
		}
		
		mesh.vertices = vertices;
		
		if (recalculateNormals) mesh.RecalculateNormals();
		mesh.RecalculateBounds();
	}
	
	public virtual void Main(){}
}
