/*
 * Makes any attached audio source update its velocity in the fixed physics step. The other fields
 * are plain tuning values.
 */
using UnityEngine;

[System.Serializable]
public class EngineProfile : MonoBehaviour
{
	public int force = 1250;
	public Transform explosionPrefab;
	public Transform wreckPrefab;
	public Transform[] fingerPrefabs;
	public int numFingers = 10;

	public void Awake ()
	{
		if(GetComponent<AudioSource>()) GetComponent<AudioSource>().velocityUpdateMode = AudioVelocityUpdateMode.Fixed;
	}
}
