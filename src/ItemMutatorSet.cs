/*
 * Holds an inspector-assigned array of mutators in one component.
 */
using UnityEngine;
using Boo.Lang.Runtime;

[System.Serializable]
public class ItemMutatorSet : MonoBehaviour {
	public ItemMutator[]	mutators;
}
