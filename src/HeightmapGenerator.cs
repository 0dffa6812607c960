/*
 * Builds a terrain mesh at Start from the grayscale values of a heightmap texture. The texture is
 * sampled over at most 255 by 255 pixels. Each pixel becomes one vertex scaled into size. Its UV
 * runs from 0 to 1 across the grid. Its tangent follows the slope between the left and right
 * pixels. Two triangles are emitted per grid cell, and normals are then recomputed from them.
 */
using System;
using UnityEngine;

[Serializable]
public class HeightmapGenerator : MonoBehaviour {
	
	public Texture2D heightMap;
	public Material material;
	public Vector3 size;
	
	/// <summary>
	/// Default extent: 200 units in x and z, and a height scale of 30 applied to grayscale values
	/// between 0 and 1.
	/// </summary>
	public HeightmapGenerator(){
		size = new Vector3(200, 30, 200);
	}
	
	public virtual void Start(){
		GenerateHeightmap();
	}
	
	public virtual void GenerateHeightmap(){
		gameObject.AddComponent<MeshFilter>();
		gameObject.AddComponent<MeshRenderer>();
		
		if(material)
			GetComponent<Renderer>().material = material;
		else
			GetComponent<Renderer>().material.color = Color.white;
		
		Mesh mesh = ((MeshFilter)GetComponent(typeof(MeshFilter))).mesh;
		// Capping each side at 255 keeps w*h at most 65025, within the range of 16-bit mesh
		// indices.
		int w = Mathf.Min(heightMap.width, 255);
		int h = Mathf.Min(heightMap.height, 255);
		int x = 0;
		int z = 0;
		
		Vector3[] vertices = new Vector3[h * w];
		Vector2[] uv = new Vector2[h * w];
		Vector4[] tan = new Vector4[h * w];
		// Maps grid column 0..w-1 and row 0..h-1 onto 0..1, so w and h must both be at least 2 for
		// these divisions.
		Vector2 uvScale = new Vector2(1f / (w -1), 1f / (h - 1));
		// For example, with w = 255 and size.x = 200, each column step is 200/254 ≈ 0.787 units,
		// so the last column lands exactly at 200.
		Vector3 sizeScale = new Vector3(size.x / (w - 1), size.y, size.z / (h - 1));
		
		for(z = 0; z < h; z++){
			for(x = 0; x < w; x++){
				var y = heightMap.GetPixel(x, z).grayscale;
				var vertice = new Vector3(x, y, z);
				vertices[z * w + x] = Vector3.Scale(sizeScale, vertice);
				uv[z * w + x] = Vector2.Scale(new Vector2(x, z), uvScale);
				
				var xl = x - 1 + 0;
				var yl = heightMap.GetPixel(x - 1, z).grayscale;
				var vertl = new Vector3(xl, yl, z);
				
				var xm = x + 1;
				var ym = heightMap.GetPixel(x + 1, z).grayscale;
				var vertm = new Vector3(xm, ym, z);
				
				// The tangent is the normalized world-space vector from the left neighbour to the
				// right neighbour, so it follows the slope along x.
				var norm = Vector3.Scale(sizeScale, vertm - vertl).normalized;
				tan[z * w + x] = new Vector4(norm.x, norm.y, norm.z, -1.0f);
			}
		}
		
		mesh.vertices = vertices;
		mesh.uv = uv;
		
		// Six indices per cell, from two triangles, over (h-1)*(w-1) cells.
		var tri = new int[(h - 1) * (w - 1) * 6];
		int index = 0;
		
		for(z = 0; z < h - 1; z++){
			for(x = 0; x < w - 1; x++){
				// For w = 3 at x = 0, z = 0 this emits the triangles 0,3,1 and 3,4,1, which share
				// the diagonal from 3 to 1.
				tri[index++] = z * w + x;
				tri[index++] = (z + 1) * w + x;
				tri[index++] = z * w + x + 1;
				
				tri[index++] = (z + 1) * w + x;
				tri[index++] = (z + 1) * w + x + 1;
				tri[index++] = z * w + x + 1;
			}
		}
		
		mesh.triangles = tri;
		// Normals need the triangles set first. The precomputed tangents are assigned after them.
		mesh.RecalculateNormals();
		mesh.tangents = tan;
	}
	
	public virtual void Main(){}
}
