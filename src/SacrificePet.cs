/*
 * Kills one random live pet of the owner by zeroing its health and shield and exploding it, then
 * clears the owner's last chance. The check runs at the end of the frame, and every exit path
 * recycles the item through Done.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class SacrificePet : MonoBehaviour {

	Item item;
	public virtual void Awake() {
		item = GetComponent<Item>();
	}
	public virtual void OnEnable() {
		StartCoroutine(SlowAwake());
	}
	public virtual IEnumerator SlowAwake() {
		yield return new WaitForEndOfFrame();
		if (!item.ownerInventory) { Done(); yield break; }
		CombatUnit unit = (!item.ownerInventory) ? null :
			item.ownerInventory.combatUnit;

		if (!unit.petController) { Done(); yield break; }

		List<CombatUnit> pets = unit.petController.ActualPets();
		if (pets.Count == 0) { Done(); yield break; }
		CombatUnit pet = pets[Random.Range(0, pets.Count)];

		if (pet == null || !pet.gameObject.activeInHierarchy) { Done(); yield break; }
		pet.td.health = 0;
		pet.td.shield = 0;
		pet.td.Explode();
		unit.td.ClearLastChance();
		Done();
	}

	public virtual void Done() { item.Recycle(); }
}
