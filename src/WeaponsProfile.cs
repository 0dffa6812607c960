/*
 * Data only: position, Euler-angle and port-class arrays plus a grenadier flag.
 */
using UnityEngine;

[System.Serializable]
public class WeaponsProfile : MonoBehaviour {
	public Vector3[] positions;
	public Vector3[] eulers;
	public WeaponPortClass[] portClasses;
	public bool grenadier;
}
