/*
 * Holds the render texture, output texture, camera and object arrays for rendering thumbnails at a
 * set size, 128 by default; no behaviour is shown.
 */
using UnityEngine;

[System.Serializable]
public class GalaxyThumbnailer : MonoBehaviour
{
	public RenderTexture renderTexture;
	public Texture2D texture;
	public GameObject obj;
	public Camera cam;
	public GameObject[] profiles;
	public GameObject[] moons;
	public GameObject[] anomalies;
	public GameObject[] planets;
	public GameObject[] stars;
	public int index;
	public bool generating;
	private bool _generating;
	public int size = 128;
	
	bool generated;
	
	public void Main(){}
}
