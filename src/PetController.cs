/*
 * Keeps a combat unit's pets in formation around it. Each item in the unit's pet slots spawns a
 * pet once the item's cooldown ends. The pet is despawned again, restarting that cooldown, when
 * the unit cannot be targeted, when a scenario disables it, or when this component is disabled.
 * FixedUpdate drives everything: it measures the master's velocity, prunes dead entries every ten
 * seconds, launches or recycles pets, then calls MovePet for each active pet with its index as a
 * formation slot. Leashed pets are kinematic triggers whose positions MovePet writes directly, and
 * TogglePetLeash hands them back to physics.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class PetController : MonoBehaviour
  	{
  	/// <summary>
  	/// Pets currently flown in formation, and their iteration order supplies the slot index MovePet
  	/// uses. The set is cleared in OnEnable and rebuilt without destroyed or inactive pets every
  	/// ten seconds.
  	/// </summary>
  	public HashSet<CombatUnit> activePets = new HashSet<CombatUnit>();
  	
  	/// <summary>
  	/// Time after which FixedUpdate next prunes stale entries; starting at zero makes the first
  	/// step prune.
  	/// </summary>
  	private float nextCollapse;
  	/// <summary>
  	/// Maps each slot item to the pet spawned from it; a live entry stops FixedUpdate from spawning
  	/// a second pet for the same item.
  	/// </summary>
  	private Dictionary<Item, CombatUnit> petItems = new Dictionary<Item, CombatUnit>();
  	private CombatUnit master;
  	/// <summary>
  	/// Each pet's position at its previous MovePet call, used to estimate the pet's velocity for
  	/// facing.
  	/// </summary>
  	private Dictionary<CombatUnit, Vector3> prevPos = new Dictionary<CombatUnit, Vector3>();
  	/// <summary>
  	/// Time AddPet registered each pet. MovePet reads this entry by indexer to fade the pet into
  	/// formation, so every pet it moves must have gone through AddPet.
  	/// </summary>
  	private Dictionary<CombatUnit, float> petAddedTimes = new Dictionary<CombatUnit, float>();
  	private Vector3 prevMasterPos;
  	private Vector3 masterVel;
  	/// <summary>
  	/// Set by OnEnable so the first FixedUpdate afterwards reports zero master velocity instead of
  	/// turning a jump from a stale prevMasterPos into a huge speed.
  	/// </summary>
  	private bool awoke;
  
  	public void Awake() {
  		master = GetComponent<CombatUnit>();
  	}
  
    public void OnEnable() {
      activePets.Clear();
      awoke = true;
    }
    
    public void OnDisable() {
      // Returns early when no game instance exists. The key list is copied because
      // DespawnPetForItem removes entries from petItems while this loop runs.
      if (Zigfrak.game == null) return;
      foreach (Item item in new List<Item>(petItems.Keys)) {
        if (item != null) DespawnPetForItem(item);
      }
      // Pets still in activePets are released to idle autopilot and normal physics; the set itself
      // is only cleared on the next OnEnable.
      foreach (CombatUnit p in activePets) {
        if (p != null) TogglePetLeash(p, false);
      }
    }
  
  	public void FixedUpdate () {
  		if (awoke) {
  		  awoke = false;
  		  masterVel = Vector3.zero;
  		}
  		else masterVel = (transform.position - prevMasterPos) * (1.0f / Time.deltaTime);
  		prevMasterPos = transform.position;
  		
  		// Every ten seconds, dead pet entries are dropped for items still sitting in active slots,
  		// which lets the launch loop below spawn a replacement.
  		if (Time.time > nextCollapse) {
  		  nextCollapse = Time.time + 10;
  		  
  		  // look for missing items
  		  foreach (ItemPort slot in master.petSlots) {
  		    Item item = slot.item;
  		    if (item == null || !item.gameObject.activeInHierarchy) continue;
  		    if (petItems.ContainsKey(item)) {
  		      if (petItems[item] == null || !petItems[item].gameObject.activeInHierarchy) petItems.Remove(item);
  		    }
  		  }
  		  
  		  // look for missing pets
  		  HashSet<CombatUnit> goodPets = new HashSet<CombatUnit>();
  		  // A new set is built and swapped in, because removing from activePets while enumerating
  		  // it would throw.
  		  foreach (CombatUnit pet in activePets) {
  		    if (pet == null) continue;
  		    if (!pet.gameObject.activeInHierarchy) continue;
  		    goodPets.Add(pet);
  		  }
  		  activePets = goodPets;
  		}
  		
  		bool sensorInRange = true;
  		// Pets are kept only while the master can be targeted and no scenario disables the unit;
  		// otherwise every tracked pet is recycled below.
  		if (Mission.scenario != null && Mission.scenario.disablesUnit) sensorInRange = false;
  		else if (!master.ta.targetable) sensorInRange = false;
  		
  		if (sensorInRange) {
  		  // launch new pets
  		  foreach (ItemPort slot in master.petSlots) {
  		    Item petAsItem = slot.item;
  		    if (petAsItem == null || !petAsItem.gameObject.activeInHierarchy) continue;
  		    // Skips items that already have a pet; a null entry falls through and may respawn once
  		    // the cooldown allows.
  		    if (petItems.ContainsKey(petAsItem) && petItems[petAsItem] != null) continue;
  		    if (!petAsItem.IsCooldownOver()) continue;
  		   
    		  // SpawnPet can return null when the item lacks a PetSpawner, and such a slot is
    		  // skipped.
    		  CombatUnit pet = SpawnPet(petAsItem);
    		  if (pet == null) continue;
    		  StatusConsole.Write("Called pet:", petAsItem);
          AddPet(pet);		  
  		  }
  		}
  		else {
  		  // recycle pets
  		  List<Item> deadPets = new List<Item>(petItems.Keys);
  		  // Iterates a copy of the keys since DespawnPetForItem removes each entry. Despawning
  		  // stamps the item's last used time, so its cooldown must pass again before relaunch.
  		  foreach (Item item in deadPets) {
          DespawnPetForItem(item);
        }
  		}
  		
  		// update existing pets
  		int i = 0;
  		// i advances even for skipped pets, so the remaining pets keep their formation slots.
  		foreach (CombatUnit pet in activePets) {
  		  if (pet != null && pet.gameObject.activeInHierarchy) {
  		    MovePet(pet, i);
  		  }
  		  i++;
  		}
  	}
  	
  	/// <summary>
  	/// Creates the pet described by the item's PetSpawner at the master's level, records it in
  	/// petItems and clears the item's last used time. If the item has a subItem, a fresh copy goes
  	/// into the pet's inventory, and the item's prefab, if any, is attached to that copy at its
  	/// origin. The pet is not added to activePets here; the caller does that through AddPet.
  	/// </summary>
  	public CombatUnit SpawnPet(Item petAsItem) {
      PetSpawner petSpawner = petAsItem.GetComponent<PetSpawner>();
      if (!petSpawner) {
        Debug.LogError("No Pet Spawner behavior found on item " + petAsItem);
        return null;
      }

      CombatUnit pet = CombatUnit.Spawn(petSpawner.petProfile.name, 
                                        master.kc.GetMetric(Metric.Level),
                                        true);
      pet.name = petAsItem.name + " #0";
      pet.transform.position = transform.position - transform.forward * 25000; // 25 km behind player
      
      // The pet is recycled when a UsedJumpDrive event fires; Pickup.Spawn registers pickups the
      // same way.
      DestroyOnEvent.Register(pet.gameObject, ZigEvent.UsedJumpDrive, DestroyMethod.RecycleUnit);
      petItems[petAsItem] = pet;
      petAsItem.ClearLastUsedTime();
      
      // deal with any pet prefab
      if (petAsItem.subItem == null) return pet;
      Item petPrefab = Item.Spawn(petAsItem.subItem.name);      
      // A failed add only logs; the pet is still returned and used without the subItem.
      if (!pet.inventory.AddItem(petPrefab)) {
        StatusConsole.Write("Failed to add pet prefab item:", petPrefab);
        return pet;
      }
        
      if (petAsItem.prefab != null) { // attach pet prefab to pet prefab item
        Transform r = Recycler.Activate(petAsItem.prefab, Vector3.zero, Quaternion.identity);
        r.parent = petPrefab.transform;
        r.localPosition = Vector3.zero;
        r.localRotation = Quaternion.identity;      
      }
      
      return pet;
    }      
    
  	/// <summary>
  	/// Puts a freshly spawned pet on the master's side and into the leashed state. It gets pet
  	/// autopilot, the master's faction and target type, no collision with the master, and a
  	/// kinematic trigger body whose position MovePet sets.
  	/// </summary>
  	public void AddPet (CombatUnit pet) {
  		// assign faction
  		if (pet.autopilot) pet.autopilot.behavior = AutopilotBehavior.Pet;
  		if (pet.guidance) pet.guidance.IsPet(true);
  		pet.SetFaction((int)master.ta.faction);
  		// prevent collisions
  		Physics.IgnoreCollision(pet.GetComponent<Collider>(), transform.GetComponent<Collider>());
  		pet.GetComponent<Collider>().isTrigger = true;
  		pet.GetComponent<Rigidbody>().isKinematic = true;

  		TargetAcquire ta = pet.ta;
  		TakeDamage td = pet.td;
  		TargetAcquire target = master.ta;
  		target.combatTimer = Time.time;
  		ta.targetType = target.targetType;
  		ta.faction = target.faction;
  		// Making the master the pet's damage dealer means Pickup.HandleCollision forwards loot the
  		// pet touches to the master.
  		td.dealer = target.transform;
  		td.dealerTA = target;
  
  		Zigfrak.Throw(ZigEvent.SpawnedPet, gameObject, null);
  		activePets.Add(pet);
  		// Starts the one-second blend into formation in MovePet.
  		petAddedTimes[pet] = Time.time;
  	}
  	
  	public void DespawnPetForItem (Item petAsItem) {
  	  // No-op for untracked items. Stamping the last used time restarts the item's cooldown, which
  	  // FixedUpdate checks through IsCooldownOver before respawning.
  	  if (!petItems.ContainsKey(petAsItem)) return;
  	  petAsItem.SetLastUsedTime();
  	  if (petItems[petAsItem] != null) petItems[petAsItem].Recycle();
  	  petItems.Remove(petAsItem);
  	}
  	
  	/// <summary>
  	/// true leashes the pet with pet autopilot, a trigger collider and a kinematic body driven by
  	/// MovePet; false returns it to idle autopilot and normal physics.
  	/// </summary>
  	public void TogglePetLeash (CombatUnit pet, bool state) {
  		if (pet == null) return;
  		if (pet.autopilot) pet.autopilot.behavior = (state ? AutopilotBehavior.Pet : AutopilotBehavior.Idle);
  		if (pet.guidance) pet.guidance.IsPet(state);
  		pet.GetComponent<Collider>().isTrigger = state;
  		pet.GetComponent<Rigidbody>().isKinematic = state;
  	}
  	
  	/// <summary>
  	/// Places one pet for this physics step at the formation spot given by slot, blending from its
  	/// current position. It then turns the pet toward the master's heading or its own motion and
  	/// mirrors the master's thrusters. Pets hated by the player's faction, berserk, disabled or
  	/// docking are instead released from the leash and left alone.
  	/// </summary>
  	public void MovePet (CombatUnit pet, int slot) {
  		Rigidbody thisRigidbody = pet.GetComponent<Rigidbody>();

  		if (pet.ta != null && pet.ta.ReputationForFaction(Zigfrak.playerTA.faction) == Reputation.Hated || 
  		    pet.td != null && (pet.td.ShouldBerserk() || pet.td.IsUnitDisabled()) || 
  		    pet.dock != null && pet.dock.dockingState != DockingState.None) {
  			// ignore
  			if (thisRigidbody.isKinematic) {
  			  // The kinematic flag doubles as the leash state, so each toggle happens once rather
  			  // than every step.
  			  TogglePetLeash(pet, false);
  			}
  		}
  		else {
  		  if (!thisRigidbody.isKinematic) {
  		    TogglePetLeash(pet, true);
  		  }
  
  		  // Figure out which quadrant I'm in
  		  int line = 0;
  		  int curLine = 2;
  		  int lineLength = 1;
  		  for (int i = 0; i < slot; i++) {
  		    line++;
  		    if (line == curLine) {
  		      curLine += 2;
  		      lineLength++;
  		      line = 0;
  		    }
  		  }
  		  
  		  float distanceFromMaster;
  		  float verticalDistFromMaster;
  		  
  		  // Distances shrink when the master itself flies as a pet and grow for large units.
  		  if (master.autopilot != null && master.autopilot.behavior == AutopilotBehavior.Pet) {
  		    distanceFromMaster = 250;
  		    verticalDistFromMaster = 125;
  		  }
  		  else if (master.type == UnitType.Large) {
  		    distanceFromMaster = 3250;
  		    verticalDistFromMaster = 1250;
  		  }
  		  else {
  		    distanceFromMaster = 500;
  		    verticalDistFromMaster = 400;
  		  }
  		  
  		  // angle runs 0 to 1 across a row, spreading its pets from -90° to +90° around the
  		  // master's up axis; row 2 puts its four pets at -90°, -30°, 30° and 90°. The radius
  		  // grows by verticalDistFromMaster per row, so default sizes give 900 for row 1 and 1300
  		  // for row 2. Rows 1, 2 and 3 sit 200, 600 and 1000 above the master, while row 4 drops
  		  // to 200 below.
  		  float angle = 0.0f + line * (1.0f / (curLine * 1.0f - 1.0f));
  		  Vector3 desiredPos = Quaternion.AngleAxis(-90.0f + (angle * 180.0f), master.transform.up) * master.transform.forward * (distanceFromMaster + verticalDistFromMaster * lineLength)
  		    + master.transform.up * verticalDistFromMaster * ((lineLength % 4) - 0.5f) // stack every 4 units vertically
  		    + masterVel; // lead the target a bit
  
  		  // From here desiredPos is reused as a world position, not an offset. lerped moves a
  		  // deltaTime fraction toward the formation spot, while altLerped heads for a point four
  		  // times verticalDistFromMaster per row out along the same direction.
  		  Vector3 lerped = Vector3.Lerp(pet.transform.position, master.transform.position + desiredPos, Time.deltaTime);
  		  Vector3 altLerped = Vector3.Lerp(pet.transform.position, master.transform.position + desiredPos.normalized * verticalDistFromMaster * lineLength * 4.0f, Time.deltaTime);
        // mult is 0 while lerped is within half verticalDistFromMaster of the master and 1 beyond
        // a full one. With 400, below 200 the farther target is used and above 400 the formation
        // spot, pushing pets that drift too close outward.
        float mult = Mathf.SmoothStep(0.0f, 1.0f, Mathf.Clamp01((Vector3.Distance(master.transform.position, lerped) - verticalDistFromMaster * 0.5f) / verticalDistFromMaster * 2.0f));
        desiredPos = Vector3.Lerp(altLerped, lerped, mult);
  		  
        // Only for a perspective camera on the player's unit, and only for a pet in front of the
        // camera. A pet within visDist pixels of screen centre is pulled toward a point twice
        // visDist out along the same screen direction: fully at the centre, not at all at visDist.
        // visDist is a quarter of the GUI height clamped to 256–368, e.g. 270 for a height of
        // 1080.
        if (Zigfrak.IsPlayerDelegate(master.transform) && !Zigfrak.game.mainCamera.orthographic) {
          Vector3 screenPos = Zigfrak.game.mainCamera.WorldToScreenPoint(pet.transform.position) / Zigfrak.guiScale;
          if (screenPos.z > 0) {
            Vector3 screenDelta = new Vector3(TargetAcquireUI.screenCenter.x, TargetAcquireUI.screenCenter.y, screenPos.z) - screenPos;
            float screenDist = screenDelta.magnitude;
            float visDist = Mathf.Clamp(Zigfrak.guiHeight * .25f, 256, 368);
            if (screenDist < visDist) {
              float screenMod = Mathf.SmoothStep(0.0f, 1.0f, Mathf.Clamp01(screenDist / visDist));
              Vector3 centeredScreenPos = new Vector3(TargetAcquireUI.screenCenter.x, TargetAcquireUI.screenCenter.y, screenPos.z) - screenDelta.normalized * visDist * 2.0f;
              Vector3 centeredPos = Zigfrak.game.mainCamera.ScreenToWorldPoint(centeredScreenPos);
              desiredPos = Vector3.Lerp(centeredPos, desiredPos, screenMod);
            }
          }
        }
        
        // For the first second after AddPet the result is blended from the plain lerped position,
        // easing new pets into formation.
        float paMod = Mathf.SmoothStep(0.0f, 1.0f, Mathf.Clamp01(Time.time - petAddedTimes[pet]));
        if (paMod < 1.0f) desiredPos = Vector3.Lerp(lerped, desiredPos, paMod);
        
        pet.transform.position = desiredPos;
        
        // Velocity per fixed step, and zero on a pet's first move. Below 1 unit per second the
        // master's forward is used, so LookRotation never gets a zero vector.
        Vector3 velocity = (prevPos.ContainsKey(pet) ? (pet.transform.position - prevPos[pet]) * (1.0f / Time.fixedDeltaTime) : Vector3.zero);
        prevPos[pet] = pet.transform.position;
  		  if (velocity.sqrMagnitude < 1.0f) velocity = master.transform.forward;
  		  
  		  Vector3 velocityDiff = masterVel - velocity;
  		  
  		  float dist = Vector3.Distance(master.transform.position, pet.transform.position);
  		  bool doFast = false;
  
  		  // earlyRot is 0 within 2.25 and 1 beyond 3.25 times verticalDistFromMaster (900 and 1300
  		  // at 400), so near pets match the master's heading and far ones may face their motion.
  		  // fastRot reaches 1 when the velocities differ by about 316 units per second.
  		  // RotateTowards turns at most 360 degrees per second.
  		  float earlyRot = Mathf.Clamp01((dist - verticalDistFromMaster * 2.25f) / verticalDistFromMaster);
         float fastRot = Mathf.Clamp01(velocityDiff.sqrMagnitude / 1E5f);
  		  pet.transform.rotation = Quaternion.RotateTowards(pet.transform.rotation, 
  		                                                    Quaternion.Slerp(
  		                                                      Quaternion.LookRotation(master.transform.forward, master.transform.up), 
  		                                                      Quaternion.Slerp(
  		                                                        Quaternion.LookRotation(master.transform.forward, master.transform.up), 
  		                                                        Quaternion.LookRotation(velocity.normalized, master.transform.up), 
  		                                                        fastRot
  		                                                      ),
  		                                                      earlyRot
  		                                                    ),
  		                                                    Time.deltaTime * 360.0f);
        // Pets with a VectorThrust fire it whenever the master does and skip the engine-port
        // emitters below.
        if (master.thrust != null) {
          VectorThrust vt = pet.GetComponent<VectorThrust>();
          if (vt != null) {
            vt.thrustersFiring = master.thrust.thrustersFiring;
            return;
          }
        }
        
  			// this stuff is unlikely to happen because pets don't have thrusters
  			if (pet.inventory == null || pet.inventory.enginePorts.Length == 0) return;
  
  		  if (!doFast) {
  		    if (master == null) return;
  		    doFast = master.thrust.thrustersFiring;
  		  }
  		  
  		  // Each engine port's particle emitter follows the master's thruster state.
  		  foreach (EnginePort port in pet.inventory.enginePorts) {
  		    if (port.instance == null) continue;
  		    ParticleEmitter particleEmitter = port.instance.GetComponent<ParticleEmitter>();
  		    if (particleEmitter) particleEmitter.emit = doFast;
  		  }
  		}
  	}

  	/// <summary>
  	/// Returns live pets in pet-slot order, only for items still in a slot whose pet object is
  	/// active.
  	/// </summary>
  	public List<CombatUnit> ActualPets () {
	  	List<CombatUnit> petList = new List<CombatUnit>();
  		foreach (ItemPort slot in master.petSlots) {
  		  Item petAsItem = slot.item;
  		  if (petAsItem == null || !petAsItem.gameObject.activeInHierarchy) continue;
  		  if (petItems.ContainsKey(petAsItem) && petItems[petAsItem] != null && petItems[petAsItem].gameObject.activeInHierarchy) petList.Add(petItems[petAsItem]);
  		}
  	
  		return petList;
    }
  }
