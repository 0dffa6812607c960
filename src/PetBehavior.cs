/*
 * Declares a serializable Unity component with no behaviour; its Main method is empty.
 */
using System;
using UnityEngine;

[Serializable]
public class PetBehavior : MonoBehaviour
{
	public virtual void Main()
	{
	}
}
