/*
 * Links a slave unit to a master while this item sits in the slave's inventory. ApplyEffect puts
 * the symbiosis item on the slave and names its master, adds a companion item to the master and a
 * health pack to the slave. On the first LateUpdate with a master, it saves the owner's faction,
 * dealer, targetable and crippled flags, then gives it the master's faction and dealer; OnDisable
 * restores them and frees both units. Each frame the master's missing health, or when that is full
 * its shield, is drawn from the owner.
 */
using UnityEngine;

[System.Serializable]
public class Symbiosis : MonoBehaviour
{
	public Item afterEffect;
	public bool remote;
	
	public static void ApplyEffect(Inventory targetInv, CombatUnit master)
	{
		ApplyEffect(Zigfrak.game.symbiosisEffect, targetInv, master);
	}
	
	public static void ApplyEffect(Item e, Inventory targetInv, CombatUnit master)
	{
		// If the effect cannot be placed on the target or lacks a Symbiosis component, nothing
		// more is applied, and an item without the component is recycled.
		Item it = e.ApplyEffect(targetInv, ttl: e.timeToLive);
		if (it) {
			Symbiosis sy = it.GetComponent<Symbiosis>();
			if (sy) sy.master = master;
			else { it.Recycle(); return; }
		} else return;
		it = e.ApplyEffect(master.inventory, ttl: e.timeToLive);
		if (it) it.description = "Bending " + targetInv.name + " to your will... until they break (or timer runs out.) While bonded, your systems are linked.\n\n\"Easily dominated.\"";
		it = Zigfrak.game.healthPack.ApplyEffect(targetInv, ttl: Zigfrak.game.healthPack.timeToLive, title: "Symbiotic Healing");
	}
	
	private bool started = false;
	private Item item;
	/// <summary>
	/// master comes from ApplyEffect or SetMaster; owner is taken from the holding inventory on the
	/// first started frame.
	/// </summary>
	private CombatUnit owner, master;
	private Transform originalDealer;
	private Faction originalFaction;
	private bool originalTargetable;
	private bool originalIsCrippled;
	
	public virtual void Awake()
	{
		item = GetComponent<Item>();
	}
	
	public virtual void OnEnable()
	{
		started = false;
		owner = null;
		master = null;
	}
	
	public virtual void OnDisable()
	{
		if (owner) {
			owner.SetFaction((int)originalFaction);
			owner.td.dealer = originalDealer;
			owner.td.dealerTD = originalDealer ? originalDealer.GetComponent<TakeDamage>() : null;
			owner.td.dealerTA = originalDealer ? originalDealer.GetComponent<TargetAcquire>() : null;
			owner.ta.targetable = originalTargetable;
			owner.td.isCrippled = originalIsCrippled;
			if (!remote) {
				owner.dock.dockingState = DockingState.None;
				owner.dock.SetUndocked();
				owner.disabler.EnableUnit();
			}
		}
		if (master) {
			if (remote) {
				if (master.petController) {
					master.petController.TogglePetLeash(owner, false);
					master.petController.activePets.Remove(owner);
				}
			} else {
				master.dock.dockingState = DockingState.None;
				master.dock.SetUndocked();
				master.disabler.EnableUnit();
			}
			if (afterEffect) ApplyEffect(afterEffect, owner.inventory, master);
		}
	}
	
	public virtual void LateUpdate()
	{
		if (master != null && owner != null) {
			if (master.td.health < master.td.maxHealth) {
				// Example: health 100 of 200 with deltaTime 0.02 gives 102, so the owner loses 2
				// and the master gains exactly what the owner pays.
				int newHealth = (int)Mathf.Lerp(master.td.health, master.td.maxHealth, Time.deltaTime);
				owner.td.health -= newHealth - master.td.health;
				master.td.health = newHealth;
			} else if (master.td.shield < master.td.maxShield) {
				int newShield = (int)Mathf.Lerp(master.td.shield, master.td.maxShield, Time.deltaTime);
				owner.td.shield -= newShield - master.td.shield;
				master.td.shield = newShield;
			}
		}
		if (started) {
			// The else belongs to the inner if: a non-remote link ends when the master, or with no
			// master the owner, leaves Symbiosis docking.
			if (!remote)
			if (master) {
				if (master.dock.dockingState != DockingState.Symbiosis) item.Recycle();
			} else {
				if (owner.dock.dockingState != DockingState.Symbiosis) item.Recycle();
			}
		} else {
			if (!master || !item.ownerInventory) return;
			if (!remote) {
				// A non-remote link is dropped at once if the owner already holds another
				// non-remote Symbiosis.
				int i = 0;
				Symbiosis[] symbioses = item.owner.GetComponentsInChildren<Symbiosis>();
				for (int j = symbioses.Length; i < j; i++) {
					if (symbioses[i].remote) continue;
					if (symbioses[i] == this) continue;
					master = null;
					item.Recycle();
					return;
				}
			}
			started = true;
			owner = item.ownerInventory.combatUnit;
			originalFaction = owner.ta.faction;
			originalDealer = owner.td.dealer;
			originalTargetable = owner.ta.targetable;
			originalIsCrippled = owner.td.isCrippled;
			owner.SetFaction((int)master.ta.faction);
			owner.td.dealer = master.transform;
			owner.td.dealerTD = master.transform.GetComponent<TakeDamage>();
			owner.td.dealerTA = master.transform.GetComponent<TargetAcquire>();
			owner.ta.targetable = true;
			owner.td.isCrippled = false;
			if (remote && master.petController)
				master.petController.AddPet(owner);
			// A master in symbiosis with an owner that is not gets the owner forced back into the
			// slave state.
			if (master.dock.dockingState == DockingState.Symbiosis && owner.dock.dockingState != DockingState.Symbiosis) {
				Debug.LogWarning("Forcing " + owner.name + " back into Symbiosis.");
				owner.disabler.DisableUnit(false);
				owner.dock.dockingState = DockingState.Symbiosis;
				owner.disabler.EnableAsSlave();
			}
		}
	}
	
	public virtual void SetMaster(CombatUnit m) { master = m; }
}
