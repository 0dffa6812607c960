/*
 * Component with no behaviour of its own; its Main method is empty.
 */
using UnityEngine;
using Boo.Lang.Runtime;
using UnityScript.Lang;

[System.Serializable]
public class EquipAmmo : MonoBehaviour
{
	public virtual void Main()
	{
	}

}
