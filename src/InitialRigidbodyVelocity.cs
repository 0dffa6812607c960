/*
 * Sets the Rigidbody's velocity to speed along the object's local forward direction.
 */
using System;
using UnityEngine;

[Serializable]
public class InitialRigidbodyVelocity : MonoBehaviour {

	public float speed;
	
	public InitialRigidbodyVelocity(){
		speed = 10f;
	}

	public virtual void Main(){
		GetComponent<Rigidbody>().velocity = transform.TransformDirection(Vector3.forward) * speed;
	}
}
