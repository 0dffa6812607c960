using System;
using UnityEngine;

/// <summary>
/// What GalaxyMaker may spawn around a body: how many planets, from which sets, and decorations.
/// </summary>
[Serializable]
public class PotentialPlanets : MonoBehaviour
{
	public float minPlanets;
	public float maxPlanets;
	public PlanetSet[] planetSets;
	public Transform[] decorations;
	public float decorationChance;
}
