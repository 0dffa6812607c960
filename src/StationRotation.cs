/*
 * Spins the object about its local up axis at speed degrees per second, scaled by frame time, and
 * only while a player exists.
 */
using System;
using UnityEngine;

[Serializable]
public class StationRotation : MonoBehaviour
{
	public float speed;

	private Transform _transform;

	private Vector3 rotationAxis;

	public StationRotation()
	{
		speed = 1f;
		rotationAxis = Vector3.up;
	}

	public virtual void Awake()
	{
		// The transform is cached once so Update does not look it up every frame.
		_transform = transform;
	}

	public virtual void Update()
	{
		if (!Zigfrak.player)
		{
			return;
		}
		if (rotationAxis != Vector3.zero)
		{
			_transform.Rotate(rotationAxis * Time.deltaTime * speed);
		}
	}
}
