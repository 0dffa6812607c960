/*
 * Serializable record pairing a point with a matrix and a time value.
 */
using System;
using UnityEngine;

[Serializable]
public class ExtrudedTrailSection {
	
	public Vector3 point;
	public Matrix4x4 matrix;
	public float time;
}
