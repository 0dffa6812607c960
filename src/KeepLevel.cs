/*
 * Resets the world rotation to identity in LateUpdate, after Update calls that may have turned its
 * parent.
 */
using UnityEngine;

[System.Serializable]
public  class KeepLevel : MonoBehaviour {
	
	private Transform myTransform;

	public void Start () {
		myTransform	= transform;
	}

	public void LateUpdate () {
		myTransform.rotation = Quaternion.identity;
	}
}
