/*
 * Represents a loot container in the world holding one Item. Spawn wraps an item in a pooled
 * container and gives it a despawn timer and mission subscriptions. While enabled, the pickup is
 * registered with TargetAcquire, and a trigger or collision with a combat unit hands the item over
 * through HandleCollision. Completing or aborting the related mission, or disabling the object,
 * recycles the held item.
 */
using UnityEngine;
using System.Text.RegularExpressions;

[System.Serializable]
public class Pickup : MonoBehaviour
  	{

  	public Item item;
    public Mission isLootForMission;
  	public AudioClip sound;
  	public Beam beam;
  	public int radius = 5000;
  	public bool tractorable = true;
  	public float destroyTime;
  	/// <summary>
  	/// Shared by all pickups, so the pickup sound plays at most once per 1.25 seconds however many
  	/// are collected.
  	/// </summary>
  	private static float nextSound;
  
		// efficiency
		private float rescanTime;
		private float distance;
		/// <summary>
		/// Object name without the "(Clone)" suffix, restored on disable because Spawn renames the
		/// container after its item.
		/// </summary>
		private string originalName;
  	/// <summary>
  	/// These keep OnDisable from touching TargetAcquire or the item during application quit or
  	/// object destruction.
  	/// </summary>
  	private bool isQuitting = false;
  	private bool isDestroying = false;
  	
  	/// <summary>
  	/// When false the pickup is neither added to nor removed from TargetAcquire and keeps its item
  	/// on disable.
  	/// </summary>
  	public bool destroyOnDisable = true;

  	public void OnTriggerEnter(Collider collider) {
  	  if (!tractorable) return;
  	  HandleCollision(collider.transform);
  	}
  	
  	public void OnCollisionEnter(Collision collision) {
  		if (!tractorable) return;
  		HandleCollision(collision.transform);
  	}
  	
  	public void Awake () {
  	  // Strip prefab stuff off
      originalName = Regex.Replace(name, "\\(Clone\\)$", string.Empty);
      
      ResetStates();
      
      // Awake runs once per object, so the radius is scaled once: 5000 becomes 7500.
      radius = (int)(radius * 1.5f);
  	}
  	
  	/// <summary>
  	/// Recycles any held item and clears mission and timer state.
  	/// </summary>
  	public void ResetStates () {
  	  destroyOnDisable = true;
  	  destroyTime = 0;
  	    
  	  if (item) {
  	    item.Recycle();
  	    item = null;
  	  }

  	  isLootForMission = null;
  	}
  	
  	public void OnApplicationQuit() {
  	  isQuitting = true;
  	}

  	public void OnDestroy() {
  	  isDestroying = true;
  	}

  	public void OnDisable () {
  	  if (!destroyOnDisable || isQuitting || isDestroying) return;
  	  TargetAcquire.RemovePickup(this);
  	  if (gameObject == null) return;
  	  name = originalName;
  	  
  	  if (item) {
  	    item.Recycle();
  	    item = null;
  	  }
  	}
  	
  	public void OnEnable () {
  	  if (!destroyOnDisable) return;
  	  TargetAcquire.AddPickup(this);
  	}
  
    /// <summary>
    /// Returns the container transform, or null for a null or deprecated item, an item without a
    /// pickupContainer, or a container lacking Pickup. An already instantiated item is placed
    /// inside as is; otherwise a fresh, mutated item is made from the base name.
    /// </summary>
    public static Transform Spawn (Item thisItem, Vector3 thisPos) {
      if (!thisItem) {
        Debug.LogError("BUG: Pickup.Spawn() called, but item is null");
      }
      else if (thisItem.pickupContainer && !thisItem.isDeprecated) {
        string baseName = (thisItem.originalName != string.Empty ? thisItem.originalName : thisItem.name);
        Item containedItem = null;
        if (thisItem.IsInstantiated()) containedItem = thisItem; // item loaded
        else {
          containedItem = Item.Spawn(baseName); // generate from key
          containedItem.Mutate();
          if (containedItem.type == ItemType.Ammo) {
            // Fresh ammo stacks hold between amt and twice amt, where amt is a tenth of the ammo
            // limit but at least 10; e.g. a limit of 500 gives 50 to 100.
            int amt = (int)Mathf.Max(Inventory.AmmoLimit(containedItem.ammoType) * .1f, 10);
            containedItem.stackIndex = (int)(amt + (amt * Random.value));
          }
        }
  
        // spawn pickup container
        Transform r = Recycler.Activate(thisItem.pickupContainer, thisPos, Quaternion.identity);
        
        if (containedItem.type == ItemType.Currency && containedItem.currencyType == CurrencyType.Trade) {
          containedItem.borderColor = Zigfrak.game.green;
          r.name = "Credits";
          containedItem.lootImage = Zigfrak.game.tradeLootTexture;
        }
        else r.name = containedItem.name;
  
        if (r.GetComponent<Renderer>()) r.GetComponent<Renderer>().material.color = containedItem.TintColor();
        r.parent = Gunner.projectiles; // to ensure it's the same number of transforms away from Scene as Item
        r.localScale = thisItem.pickupContainer.localScale;

        // put item within pickup container
        containedItem.transform.parent = r;
        containedItem.transform.localPosition = Vector3.zero;

        // set pickup state
        Pickup p = r.GetComponent<Pickup>();
        if (!p) {
          Debug.LogError("BUG: " + containedItem.name + " spawned a pickup which has no Pickup component", r);
          return null;
        }
        p.item = containedItem;       
        
        p.GetComponent<Collider>().isTrigger = true;
  
        Mission relevantMission = p.isLootForMission;
        if (relevantMission == null) relevantMission = containedItem.involvesMission;
        // Pickups for a mission listen for its completion or abort, so OnEvent can remove them.
        if (relevantMission != null) {
          Zigfrak.Sub(ZigEvent.CompletedMissionObjectives, p.gameObject);
          Zigfrak.Sub(ZigEvent.AbortedMission, p.gameObject);
        }
        
        DestroyOnEvent.Register(r.gameObject, ZigEvent.UsedJumpDrive, DestroyMethod.RecycleObject);

        float despawnTime = DestroyTime(containedItem);
        // A zero despawn time leaves the pickup in place with no timer.
        if (despawnTime == 0) p.destroyTime = 0;
        else {
          p.destroyTime = Time.time + despawnTime;
          Recycler.Deactivate(r.gameObject, despawnTime);
        }
        return r;
      }
      
      return null;
    }

    /// <summary>
    /// Returns true when the item was taken, which needs a held item and a combat unit that has not
    /// exploded. A unit with a different damage dealer, such as a pet set up by
    /// PetController.AddPet, passes the pickup on to that dealer. Mission loot is only for the
    /// player and is discarded if the player is no longer on that mission. Vendors, stations and
    /// units without an inventory are refused.
    /// </summary>
    public bool HandleCollision(Transform t) {
  	  if (!tractorable) return false;
  		if (item) {
				CombatUnit thisCombatUnit = t.GetComponent<CombatUnit>();
				if (thisCombatUnit) {
					TakeDamage thisTakeDamage = thisCombatUnit.td;
					if (thisTakeDamage.Exploded()) return false; // not for dead things
					else if (thisTakeDamage.dealer && thisTakeDamage.dealer != t) return HandleCollision(thisTakeDamage.dealer); // credit to someone else
					
					if (isLootForMission) {
					  if (t != Zigfrak.player) return false;
            if (!Inventory.IsPlayerOnMission(isLootForMission)) {  
              item.Recycle();
              item = null;
              Recycler.Deactivate(gameObject);
              return false;
            }
					}
					
					Inventory inventory = thisCombatUnit.inventory;
					if (!inventory || inventory.isVendor || thisCombatUnit.type == UnitType.Station) return false;
				
					// A powerup reached by any unit but the player is discarded and false is
					// returned.
					if (item.type == ItemType.Powerup) {
					  if (t != Zigfrak.player) {
					    item.Recycle();
					    item = null;
					    Recycler.Deactivate(gameObject);
					    return false;
					  }
					  StatusConsole.Write("Powerup!", Color.white, item);
					  item.SendMessage("Apply", inventory);
					  item.Recycle();
					  item = null;
					  Recycler.Deactivate(gameObject);
					}
					else if (inventory.AddItem(item)) {
 						item = null;
 						Recycler.Deactivate(gameObject);
 					}
 					else {
  					// When the inventory refuses the item, credits are awarded in its place and
  					// the item is recycled.
  					inventory.RewardCreditsInstead(item);
  					item.Recycle();
  					item = null;
  					Recycler.Deactivate(gameObject);
				  }
				
  				if (t == Zigfrak.player && Time.time > nextSound) {
  					Zigfrak.PlayClip(Zigfrak.game.undockSound);
  					nextSound = Time.time + 1.25f;
  				}
  				return true;
				}
  	  }
  		return false;
  	}
  	
  	/// <summary>
  	/// Matches the event's first object to the mission by name, then recycles the item and
  	/// deactivates the pickup on either completion or abort.
  	/// </summary>
  	public void OnEvent (RegistrarEvent @event) {
  	  if (@event.obj1 == null || item == null) return;
  	  Mission relevantMission = isLootForMission;
      if (relevantMission == null) relevantMission = item.involvesMission;
      if (relevantMission == null) return;
      if (@event.obj1.name != relevantMission.name) return;
      switch (@event.eventName) {
        case ZigEvent.CompletedMissionObjectives:
        if (item) { item.Recycle(); item = null; }
        Recycler.Deactivate(gameObject);
        break;
        case ZigEvent.AbortedMission:
        if (item) { item.Recycle(); item = null; }
        Recycler.Deactivate(gameObject);
        break;
      }
    }
    
    /// <summary>
    /// A DeactivationTimer on the item sets the time. Otherwise, outside a scenario, each type gets
    /// a random time between its base and twice it, e.g. 150–300 s for weapons. Inside a scenario
    /// without a timer the result is 0, meaning no despawn.
    /// </summary>
    public static float DestroyTime (Item item) {
  		float destroyTime = 0;
  		DeactivationTimer setByScript = item.GetComponent<DeactivationTimer>();
  		if (setByScript != null) {
  		  destroyTime = setByScript.DestroyTime();
  		}
    	else if (Mission.scenario == null) {
  		  switch (item.type) {
  			  case ItemType.Weapon: destroyTime = 150 + Random.value * 150; break;
  			  case ItemType.Ammo: destroyTime = 30 + Random.value * 30; break;
  			  case ItemType.Currency: destroyTime = 22.5f + Random.value * 22.5f; break;
  			  case ItemType.Cargo: destroyTime = 30 + Random.value * 30; break;
  			  case ItemType.Powerup: destroyTime = 15 + Random.value * 15; break;
  			  case ItemType.Effect: destroyTime = 15 + Random.value * 15; break;
  			  default: destroyTime = 60 + Random.value * 60; break;
  		  }
  		}
			return destroyTime;
    }
  }
