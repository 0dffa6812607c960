/*
 * Resets its timer on enable and, on disable, switches off and releases a twirl effect it holds if
 * that effect is still enabled.
 */
using UnityEngine;

[System.Serializable]
public class WarpEffect : MonoBehaviour
{
	private TwirlEffect twirl;
	public float duration = 1f;
	public float distanceFalloff = 125000f;
	public float maxSize = 0.2f;
	public Shader shader;
	public bool backwards;
	
	private float time;
	
	public virtual void OnEnable ()
	{
		time = 0;
	}
	
	public virtual void OnDisable ()
	{
		if (twirl != null && twirl.enabled)
		{
			twirl.enabled = false;
			twirl = null;
		}
	}
}
