/*
 * Every frame copies the target's position, but not its rotation, onto this object; with no target
 * it stays put.
 */
using UnityEngine;

[System.Serializable]
public  class KeepCentered : MonoBehaviour {
	public Transform target;
	private Transform myTransform;

	public void Start () {
		myTransform	= transform;
	}

	public void Update () {
		if (target)	myTransform.position = target.position;
	}
}
