/*
 * Holds an array of planet transforms assigned on this component.
 */
using System;
using UnityEngine;

[Serializable]
public class PlanetSet : MonoBehaviour
{
	public Transform[] planets;

	public virtual void Main()
	{
	}
}
