/*
 * Names the unit profile PetController.SpawnPet spawns for this pet item.
 */
using UnityEngine;

[System.Serializable]
public class PetSpawner : MonoBehaviour
  	{
	  public UnitProfile petProfile;
  }
