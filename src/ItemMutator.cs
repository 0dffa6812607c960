/*

ItemMutator.cs
Component for muation of items

*/

using UnityEngine;
using System.Collections.Generic;
using Boo.Lang.Runtime;

[System.Serializable]
public class ItemMutator : MonoBehaviour
{
	public float damageModifier	= 1.0f;
	public float cooldownModifier = 1.0f;
	public float precisionModifier = 1.0f;
	/// <summary>
	/// Unlike the other multipliers, this one defaults to zero.
	/// </summary>
	public float stabilityModifier;
	public float rangeModifier = 1.0f;
	public Item debuff;
	public DamageType damageType;
	public float debuffChanceModifier = 1.0f;
	public float critModifier = 1.0f;
	public float durabilityModifier = 1.0f;
	public int incrementQuality	= 1;
	public string replaceName;
	public string prefix;
	public string suffix;
	public Transform[] replaceAmmoPrefabs;
	public AmmoType[] replaceAmmoTypes;
	public Texture2D[] replaceIcons;
	public Item replaceSubItem;
	public float regenerationModifier = 1.0f;
	public float healthRegenerationModifier = 1.0f;
	public Item depletionEffect;
	public int adjustLevel;

	/// <summary>
	/// Maps mutator names to Resources paths and is shared by every instance. Spawn and Reference
	/// return null for any name that is not a key here.
	/// </summary>
	[System.NonSerialized]
	public static Dictionary<string, string> mutatorPaths = new Dictionary<string, string>();

	/// <summary>
	/// Loads the referenced asset, clones it with Instantiate and renames the clone to the lookup
	/// key. It returns null when the name is unknown.
	/// </summary>
	public static ItemMutator Spawn(string mutatorName) {
		if(mutatorPaths != null && mutatorPaths.ContainsKey(mutatorName)) {
			ItemMutator reference = Reference(mutatorName);
			ItemMutator mutator = (ItemMutator) Object.Instantiate(reference);
			mutator.name = mutatorName;
			return mutator;
		}
		return null;
	}
	
	/// <summary>
	/// Returns the loaded asset itself rather than a copy, so changes made to the result affect the
	/// shared resource. It is null when the name is not registered.
	/// </summary>
	public static ItemMutator Reference(string mutatorName) {
		return mutatorPaths != null && mutatorPaths.ContainsKey(mutatorName) ? (ItemMutator) Resources.Load(mutatorPaths[mutatorName], typeof(ItemMutator)) : null;
	}
}
