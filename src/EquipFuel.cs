/*
 * Component with no behaviour of its own; its Main method is empty.
 */
using UnityEngine;
using Boo.Lang.Runtime;
using UnityScript.Lang;

[System.Serializable]
public class EquipFuel : MonoBehaviour
{
	public virtual void Main()
	{
	}

}
