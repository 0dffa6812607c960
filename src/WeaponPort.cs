/*
 * A weapon mount on a unit. Equipping replaces the mounted instance with a new copy of the item's
 * prefab, wires its Gunner to the parent unit's targeting, autopilot, rigidbody and faction, and
 * marks the item as held by this port. Equip checks the item against the inventory and raises
 * unequip and equip events, while _Equip enforces grenade and drone class matching and builds the
 * instance. The replaced item is kept for switching back, and FindWeapon lets non-player units
 * pick their best ready weapon.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class WeaponPort : MonoBehaviour {
	public Item item;
	Item previousItem;
	public TechType techType;
	public Transform instance;
	public WeaponPortClass portClass;
	public Inventory inventory;
	public CombatUnit unit;
	public int sortOrder;
	public DamageType damageTypePreference;
	
	Gunner gunner;
	
	/// <summary>
	/// Orders by port class first, then by sortOrder within one class.
	/// </summary>
	public static int SortWeaponPorts (WeaponPort x, WeaponPort y) {
		if (x.portClass != y.portClass) return x.portClass.CompareTo(y.portClass);
		return x.sortOrder.CompareTo(y.sortOrder);
	}
	
	public virtual void RevertToPreviousItem () {
		// Switching back is skipped if the earlier item is inactive, held by a port, or no longer
		// owned by the player.
		if (!previousItem || !previousItem.gameObject.activeInHierarchy || previousItem.inUseByPort || previousItem.owner != Zigfrak.player) return;
		Equip(previousItem, Zigfrak.playerInventory);
	}
	
	public virtual void Equip (Item equipItem, Inventory inventory) {
		WeaponPort outer = this;
		if (item == equipItem) return;
		
		Item currentItem = item;
		// From here the port holds no item until a successful equip below; previousItem keeps the
		// replaced one for RevertToPreviousItem.
		if (currentItem) {
			previousItem = currentItem;
			Zigfrak.Throw(ZigEvent.UnequippedItem, currentItem.gameObject, inventory.gameObject);
			currentItem.target = null;
			item = null;
		}
		else previousItem = null;
	
		List<Item> items = inventory.GetItems(equipItem.name);
		
		if (items == null) {
			Debug.LogError("Inventory " + inventory.name + " has no items named " + equipItem.name, inventory.transform);
			return;
		}

		// Only the exact object found in the inventory's list for that name counts; if it is
		// absent, nothing is equipped and pendingItem is left set.
		for (int i = 0; i < items.Count; i++) {
			Item candidate = items[i];
			if (equipItem != candidate) continue;
			if (outer._Equip(equipItem)) {
				item = equipItem;
				equipItem.SetLastUsedTime();
				equipItem.inUseByPort = transform;
				equipItem.transform.parent = transform;
				Zigfrak.Throw(ZigEvent.EquippedItem, equipItem.gameObject, inventory.gameObject);
			}
			else equipItem.inUseByPort = null;
			
			inventory.pendingItem = null;
			break;
		}
		if (inventory == Zigfrak.playerInventory) CombatUnit.RecalculatePlayerThreatLevel();
	}
	
	private bool _Equip (Item equipItem) {
		if (!equipItem) {
			Debug.LogError("WeaponPort._Equip() called with a null item");
			return false;
		}
	
		// Grenade and drone ports take only items requiring that class, and such items fit no
		// other port; the player gets a warning on mismatch.
		if (portClass == WeaponPortClass.Grenade && equipItem.requirePortClass != WeaponPortClass.Grenade) {
			if (transform.parent == Zigfrak.player) Item.IssuePortMismatchWarning(equipItem.requirePortClass, portClass);
			return false;
		}
		else if (portClass != WeaponPortClass.Grenade && equipItem.requirePortClass == WeaponPortClass.Grenade) {
			if (transform.parent == Zigfrak.player) Item.IssuePortMismatchWarning(equipItem.requirePortClass, portClass);
			return false;
		}
		else if (portClass == WeaponPortClass.Drone && equipItem.requirePortClass != WeaponPortClass.Drone) {
			if (transform.parent == Zigfrak.player) Item.IssuePortMismatchWarning(equipItem.requirePortClass, portClass);
			return false;
		}
		else if (portClass != WeaponPortClass.Drone && equipItem.requirePortClass == WeaponPortClass.Drone) {
			if (transform.parent == Zigfrak.player) Item.IssuePortMismatchWarning(equipItem.requirePortClass, portClass);
			return false;
		}
		
		Transform prefab = equipItem.prefab;
		
		if (!prefab) {
			Debug.LogError(equipItem.name + " has no prefab", equipItem.transform);
			return false;
		}
		
		// The old instance is destroyed only after the new item passes its checks.
		if (instance) Destroy(instance.gameObject);
		
		instance = (Transform)Instantiate(prefab, transform.position, transform.rotation);
		instance.name = prefab.name + " (Prefab Instance)";

		gunner = instance.GetComponent<Gunner>();
		
		if (equipItem.GetSubItem()) gunner.defaultAmmoItem = equipItem.GetSubItem();
		
		if (transform.parent == Zigfrak.player && Options.requireTargetLock) gunner.predict = false;
		
		gunner.parentTA = transform.parent.GetComponent<TargetAcquire>();
		gunner.parentAutopilot = transform.parent.GetComponent<Autopilot>();
		gunner.parentRigidbody = transform.parent.GetComponent<Rigidbody>();
		// Only guns not mounted on the player fire automatically.
		gunner.autofire = transform.parent != Zigfrak.player;
		gunner.port = this;
		gunner.calculator.sourceTransform = gunner.transform;
		gunner.calculator.sourceRigidbody = gunner.parentRigidbody;
		equipItem.target = instance.transform;
		
		// Stops the new instance colliding with the port or the unit carrying it.
		if (instance.GetComponent<Collider>()) {
			if (transform.GetComponent<Collider>()) Physics.IgnoreCollision(instance.GetComponent<Collider>(), transform.GetComponent<Collider>());
			if (transform.parent && transform.parent.GetComponent<Collider>()) Physics.IgnoreCollision(instance.GetComponent<Collider>(), transform.parent.GetComponent<Collider>());
		}
	
		instance.transform.parent = transform;
		
		TargetAcquire ta = instance.GetComponent<TargetAcquire>();
		if (ta) {
			TargetAcquire parentTA = transform.parent.GetComponent<TargetAcquire>();
			if (parentTA) ta.faction = parentTA.faction;
		}
		
		gunner.InstallAmmo(equipItem.GetSubItem());
		return true;
	}

	/// <summary>
	/// Equips the highest-quality weapon of this port's tech type that is off cooldown and meets
	/// the level requirement; with matchClass, its port class must also be none or equal to this
	/// port's. If none matches, it retries once ignoring class. The player's inventory is never
	/// searched, and equal quality keeps the earlier slot.
	/// </summary>
	public virtual bool FindWeapon (bool matchClass) {
		if (inventory) {
			if (inventory == Zigfrak.playerInventory) return false;

			Item match = null;
			for (int i = 0; i < inventory.slots.Count; i++) {
				if (!inventory.slots[i]) continue;
				Item candidate = inventory.slots[i];
				if (candidate.techType != techType) continue;
				if (candidate.type != ItemType.Weapon) continue;
				if (matchClass && candidate.requirePortClass != WeaponPortClass.None && candidate.requirePortClass != portClass) continue;
				if (!candidate.IsCooldownOver()) continue;
				if (!inventory.ItemMeetsLevelReq(candidate)) continue;
				if (match == null || candidate.quality > match.quality) match = candidate;
			}

			if (match) {
				inventory.EquipInPort(match, transform);
				return true;
			}
		}

		return matchClass && FindWeapon(false);
	}
	
	public virtual Gunner Gunner () { return gunner; }
	
	public virtual Inventory GetInventory () { return inventory; }
}
