/*
 * Drives one weapon mount: it takes a target from the parent's TargetAcquire, steers a Guidance
 * component toward the intercept point a VelocityCalculator predicts, and fires pooled or spawned
 * projectiles. Awake sets up guidance and the calculator, and InstallAmmo then sets muzzle speed,
 * cooldown and lifetime from an ammo item and its WeaponPort. Firing decisions run in _SlowUpdate,
 * which the SlowUpdate coroutine calls for other units and LateUpdate calls every frame for the
 * player's unit. When it decides to fire it calls Shoot, which launches one round or a burst
 * through LaunchMulti. The static projectiles transform is shared by every gunner, as the parent
 * of launched rounds and as the count used for throttling.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Boo.Lang;

[System.Serializable]
public class Gunner : MonoBehaviour {
	public static string projectilesName = "Projectiles";

	/// <summary>
	/// Shoot compares the number of children under projectiles against this to delay non-player
	/// gunners that have short cooldowns.
	/// </summary>
	static int maxProjectiles = 250;
	/// <summary>
	/// Only Shoot reads this field; in SlowUpdate and _SlowUpdate a local or parameter of the same
	/// name hides it.
	/// </summary>
	static float sleepTime = 5;
	Guidance guidance;
	public VelocityCalculator calculator;
	public bool engaged = true;
	public Transform target;
	CombatUnit combatUnit;
	public Item defaultAmmoItem;
	public Item ammoItemInstance;
	/// <summary>
	/// When not empty, _SlowUpdate holds fire unless the target's name matches, and the value is
	/// copied onto each launched projectile's TargetAcquire.
	/// </summary>
	public string requireTargetName;
	public float damage = 500;
	public float cooldown = 1;
	public float warmup = 0;
	/// <summary>
	/// Grows by each pass's sleepTime while firing conditions hold; the shot goes out once it
	/// reaches port.item.Warmup(), and the timer then resets to 0.
	/// </summary>
	public float warmupTimer = 0;
	/// <summary>
	/// Earliest Time.time at which the next shot may fire; OnEnable pushes it one second ahead.
	/// </summary>
	public float nextBlast;
	/// <summary>
	/// Projectile lifetime; autofire holds while predicted flight time exceeds 75% of it, so ttl
	/// 2.5 allows shots with up to 1.875 s of flight.
	/// </summary>
	public float ttl = 2.5f;
	public float precision = 10;
	/// <summary>
	/// Non-zero makes _precision drift: after each shot it moves toward 100 when positive or toward
	/// 0 when negative, and between shots it eases back toward the item's Precision().
	/// </summary>
	public float stability = 0;
	/// <summary>
	/// Working precision passed to FudgeRotation, on a 0 to 100 scale.
	/// </summary>
	float _precision;
	public float force = 2.5f;
	public float mass = 0.01f;
	public bool isOn;
	public Rigidbody parentRigidbody;
	public float maxAngle = 75;
	/// <summary>
	/// Compared with absolute Time.time, so firing stays blocked until game time passes this value.
	/// </summary>
	public float reloadTimer = 1.5f;
	public bool autofire;
	public bool disappearUntilCooldown;
	/// <summary>
	/// Time before which a disappearUntilCooldown weapon stays hidden.
	/// </summary>
	float weaponHideTime;
	MeshRenderer meshRenderer;
	MeshFilter meshFilter;
	// Not worrying about several lights. That's just dumb.
	Light myLight;
	/// <summary>
	/// Manual fire request; Shoot clears it, as does each condition that blocks firing.
	/// </summary>
	public bool triggerDown;
	public TargetAcquire parentTA;
	public Autopilot parentAutopilot;
	Vector3 myPos;
	Transform myTransform;
	Collider myCollider, parentCollider;
	public bool predict = true;
	/// <summary>
	/// Set by InstallAmmo when the projectile carries a TimedFuse.
	/// </summary>
	bool lightFuse;
	[System.NonSerialized]
	public static Transform projectiles;
	[System.NonSerialized]
	public static Transform fingers;
	/// <summary>
	/// Predicted intercept point; guidance steers to it and autofire checks aim against it.
	/// </summary>
	public Vector3 nextPos;
	TakeDamage td;
	KillCount kc;
	public bool assistive;
	string systemName = "System";
	public float lastShot;
	public WeaponPort port;

	/// <summary>
	/// An existing Guidance is reused and supplies the shot angle; otherwise one is added and
	/// configured from maxAngle. With guidance disabled the mount aims by its own rotation, so the
	/// shot angle widens to maxAngle and the calculator is seeded from the current ammo here.
	/// </summary>
	public void Awake() {
		combatUnit = GetComponent<CombatUnit>();
		if (!disableGuidance) {
			guidance = GetComponent<Guidance>();
			if (guidance) {
				wantShotAngle = guidance.wantShotAngle;
				guidance.IsGunner();
			} else {
				guidance = gameObject.AddComponent<Guidance>();
				guidance.wantShotAngle = wantShotAngle;
				guidance.wantTurnAngle = maxAngle;
				guidance.damping = 12.5f;
				guidance.IsGunner();
				predict = true;
			}
		}
		// Null when no ammo is installed; it is only read inside the ammoItemInstance check below.
		Transform projectile = ProjectilePrefab();
		calculator = gameObject.AddComponent<VelocityCalculator>();
		if (disableGuidance) {
			wantShotAngle = maxAngle;
			if (ammoItemInstance) {
				// Muzzle speed is impulse divided by projectile mass: force 2.5 on a 0.01 mass
				// round gives 250 units per second.
				calculator.bulletVelocityMagnitude = force / projectile.GetComponent<Rigidbody>().mass;
				var projectileThrust = projectile.GetComponent<VectorThrust>();
				// Thrust divided by mass gives the projectile's acceleration for the intercept
				// solution; unpowered rounds use 0.
				if (projectileThrust) calculator.sourceAcceleration = projectileThrust.thrust / projectile.GetComponent<Rigidbody>().mass;
				else calculator.sourceAcceleration = 0;
			}
			calculator.sourceTransform = transform;
			calculator.sourceRigidbody = GetComponent<Rigidbody>();
			if (emitter) {
				useEmitter = true;
				Vector3 localVelocity = emitter.localVelocity;
				// Particle forward speed matches bullet speed so emitted particles follow the
				// predicted path.
				localVelocity.z = calculator.bulletVelocityMagnitude;
				emitter.localVelocity = localVelocity;
			}
		}
		myTransform = transform;
		meshRenderer  = myTransform.GetComponent<MeshRenderer>();
		meshFilter  = myTransform.GetComponent<MeshFilter>();
		myLight = myTransform.GetComponent<Light>();
		myCollider = myTransform.GetComponent<Collider>();
		// Falls back to the first child that has a MeshRenderer, so hiding and light syncing also
		// work for models whose mesh sits on a child.
		if (!meshRenderer)
			foreach (Transform t in myTransform) {
				meshRenderer = t.GetComponent<MeshRenderer>();
				if (meshRenderer) break;
			}

	}

	/// <summary>
	/// Returns without change unless both ammo and a port exist. It rebinds combatUnit to the port
	/// inventory's owner and recomputes speed, cooldown and lifetime; it writes to calculator, so
	/// it must run after Awake.
	/// </summary>
	public void InstallAmmo(Item ammo) {
		if (!ammo || !port) return;
		var port_inventory = port.GetInventory();
		ammoItemInstance = ammo;
		if (port_inventory) {
			combatUnit = port_inventory.combatUnit;
		} else combatUnit = null;
		// Same prefab-then-pickupContainer choice as ProjectilePrefab and GetProjectileInstance.
		var projectile = ammo.prefab != null ? ammo.prefab : ammo.pickupContainer;
		var mass = projectile.GetComponent<Rigidbody>().mass;
		var pforce = port && port.item ? port.item.Force() : force;
		calculator.bulletVelocityMagnitude = pforce / mass;
        VectorThrust projectileThrust = projectile.GetComponent<VectorThrust>();
		if (projectileThrust) calculator.sourceAcceleration = projectileThrust.thrust / mass;
		else calculator.sourceAcceleration = 0;
		// The port item's cooldown wins; the ammo's cooldown is used only when the port has no
		// item.
		cooldown = port.item ? port.item.Cooldown() : ammo.Cooldown();

		ttl = ammo.timeToLive;
		// Stations fire twice as often with double lifetime, and Large units get 1.5x lifetime;
		// cooldown 1 and ttl 3 on a station become 0.5 and 6.
		if (port.unit.type == UnitType.Station) {
			cooldown *= 0.5f;
			ttl *= 2;
		} else if(port.unit.type == UnitType.Large){
			ttl *= 1.5f;
		}
		if (projectile.GetComponent<TimedFuse>()) lightFuse = true;
		else lightFuse = false;
		// The emitter is used only when the projectile has no child visuals of its own or
		// keepMyParticles is set.
		if (emitter)
			if (projectile.childCount == 0 || keepMyParticles) {
				useEmitter = true;
				Vector3 localVelocity = emitter.localVelocity;
				localVelocity.z = pforce / mass;
				emitter.localVelocity = localVelocity;
			} else useEmitter = false;
		predict = true;
		// Drone ports display the ammo's model by copying the mesh, materials and combined scale
		// from the projectile's first child that has a MeshFilter.
		if (meshFilter && port.portClass == WeaponPortClass.Drone) {
			MeshFilter meshFilterChild = null;
			foreach (Transform t in projectile) {
				meshFilterChild = t.GetComponent<MeshFilter>();
				if (meshFilterChild) {
					break;
				}
			}
			if (meshFilterChild) {
				meshFilter.mesh = meshFilterChild.sharedMesh;
				// Scales multiply per axis: projectile scale 2 with child scale 0.5 gives 1.
				transform.localScale = new Vector3(projectile.localScale.x * meshFilterChild.transform.localScale.x, projectile.localScale.y * meshFilterChild.transform.localScale.y, projectile.localScale.z * meshFilterChild.transform.localScale.z);
				MeshRenderer mr = meshFilterChild.gameObject.GetComponent<MeshRenderer>();
				meshRenderer.materials = mr.sharedMaterials;
			}
		}
	}

	/// <summary>
	/// Clears the target and fire flags so the mount starts idle when it is enabled again.
	/// </summary>
	public void OnDisable() {
		if (guidance) guidance.enabled = false;
		triggerDown = false;
		isOn = false;
		target = null;
	}

	/// <summary>
	/// Gives a one-second grace period before the first shot after enabling.
	/// </summary>
	public void OnEnable() {
		nextBlast = Time.time + 1f;
		if (guidance) guidance.enabled = true;
		StartCoroutine(SlowUpdate());
	}

	/// <summary>
	/// Each frame it feeds the target's state to the calculator and, when predict is set, aims
	/// guidance at the intercept. Guidance is locked when there is nothing to aim at and released
	/// when the camera follows this gunner for manual control.
	/// </summary>
	public void LateUpdate() {
		var nearCameraTarget = false;
		if (target != null) {
			calculator.targetTransform = target;
			calculator.targetPosition = target.position;
			calculator.targetRigidbody = target.GetComponent<Rigidbody>();
			calculator.Compute();
			if (predict) {
				nextPos = calculator.interceptPosition;
				nearCameraTarget = true;
			}
		} else if (port != null && guidance != null && Zigfrak.game.cameraController.GetTarget() != transform) guidance.@lock = true;
		// The player's unit runs the decision pass every frame with the frame delta, skipped while
		// the game is paused.
		if (parentRigidbody && Zigfrak.IsPlayerDelegate(parentRigidbody.transform) && Time.timeScale != 0)
			_SlowUpdate(Time.deltaTime);
		if (guidance == null) return;
		if (Zigfrak.game.cameraController.GetTarget() == transform) guidance.@lock = false;
		else if (nearCameraTarget) {
			guidance.targetPosition = nextPos;
			guidance.@lock = false;
		} else guidance.@lock = true;

	}

	/// <summary>
	/// Polls at cooldown clamped to 0.05 to 0.5 s, so cooldown 1 polls every 0.5 s and cooldown
	/// 0.02 every 0.05 s. Player units are skipped because LateUpdate already runs them.
	/// </summary>
	IEnumerator SlowUpdate() {
		if (port && port.item) _precision = port.item.Precision();
		while (true) {
			var sleepTime = Mathf.Clamp(cooldown, 0.05f, 0.5f);
			yield return new WaitForSeconds(sleepTime);
			if (!parentRigidbody || !Zigfrak.IsPlayerDelegate(parentRigidbody.transform)) _SlowUpdate(sleepTime);
		}
	}

	/// <summary>
	/// Guards run in order, and each failing guard clears isOn (and often triggerDown) and returns
	/// before targeting. Later steps pick and filter the target, evaluate autofire, and fire once
	/// warmup is met.
	/// </summary>
	void _SlowUpdate(float sleepTime) {
		// Precision recovers only while the weapon is not about to fire.
		if (port && port.item && stability != 0)
			if (!isOn || !(Time.time >= nextBlast)) {
				var pprecision = port.item.Precision();
				if (_precision != pprecision) _precision = Mathf.MoveTowards(_precision, pprecision, Mathf.Abs(stability) * sleepTime);
			}
		if (port) {
			// If the port or its parent is inactive, the port is deactivated too and firing stops.
			if (!port.gameObject.activeInHierarchy || port.transform.parent && !port.transform.parent.gameObject.activeInHierarchy) {
				port.gameObject.SetActive(false);
				isOn = false;
				return;
			}
		}
		if (projectiles == null || !projectiles.gameObject.activeInHierarchy) {
			isOn = false;
			return;
        }
		if (!parentRigidbody) { isOn = false; return; }
		// Regeneration runs before the ammo checks below, so a refill counts on the same pass.
		RegenerateAmmo();
		if (!td) td = parentRigidbody.GetComponent<TakeDamage>();
		if (!kc) kc = parentRigidbody.GetComponent<KillCount>();
		if (!port) port = myTransform.parent.GetComponent<WeaponPort>();
		if (!target || port && !port.item) {
			isOn = false;
			triggerDown = false;
		}
		if (isOn && target && requireTargetName != string.Empty && requireTargetName != target.name) {
			isOn = false;
			triggerDown = false;
		}
		// Hidden for drones when drones are not shown, under engaged stealth, or when the camera
		// size factor is 0; a disappearUntilCooldown weapon shows only with ammo and after
		// weaponHideTime; otherwise it is shown.
		if (!(meshRenderer == null))
            if (port && port.portClass == WeaponPortClass.Drone && !Options.showDrones) meshRenderer.enabled = false;
            else if (port && port.unit && port.unit.thrust && port.unit.thrust.stealth && port.unit.thrust.stealth.engaged) meshRenderer.enabled = false;
            else if (port && port.portClass == WeaponPortClass.Drone && Zigfrak.game.cameraController.SizeFactor() == 0) meshRenderer.enabled = false;
            else if (disappearUntilCooldown && meshRenderer) meshRenderer.enabled = HaveAmmo() && Time.time > weaponHideTime;
		else if (meshRenderer) meshRenderer.enabled = true;
		if (!(Time.time >= reloadTimer)) {
			isOn = false;
			triggerDown = false;
		} else if (triggerDown || isOn)
			if (!HaveAmmo()) {
				isOn = false;
				triggerDown = false;
				return;
			}
		// When the port has an item, range and cooldown come from it on every pass, replacing the
		// values InstallAmmo set.
		if (port && port.item) {
			ttl = port.item.Range();
			cooldown = port.item.Cooldown();
			miniCooldownLimit = port.item.miniCooldownLimit;
		}
		if (!myTransform.parent) { isOn = false; return; }
		if (parentRigidbody && Zigfrak.IsPlayerDelegate(parentRigidbody.transform)) {
			predict = true;
			if (!predict && port && port.item)
				if (port.item.ammoType == AmmoType.Rocket ||
				     port.item.ammoType == AmmoType.Grenade) {
					guidance.@lock = true;
					isOn = false;
					triggerDown = false;
					return;
				}
		}
		if (!parentRigidbody && guidance && port) { guidance.@lock = true; isOn = false; return; }
		if (!parentCollider && myTransform.parent && guidance) parentCollider = parentRigidbody.GetComponent<Collider>();
		if (!engaged && parentRigidbody && guidance && port) guidance.@lock = true;
		// Without a parent TargetAcquire there is no target source, so the mount stays off.
		if (!parentTA) {
			Debug.LogWarning("No parent, no me. I'm outta here.");
			isOn = false;
			return;
		}
		// In Siege, the gunner prefers the dealer's combat target if the port can face it within
		// wantTurnAngle; otherwise it uses the parent's combat target.
		if (gunnerState == GunnerState.Siege && td.dealerTA != null && td.dealerTA.combatTarget != null) {
			if (Guidance.LookingAt(port.transform, td.dealerTA.combatTarget.position, guidance.wantTurnAngle))
				target = td.dealerTA.combatTarget;
			else target = parentTA.combatTarget;
		} else target = parentTA.combatTarget;
		if (target) {
			if (!target.gameObject.activeInHierarchy) {
				target = null;
				isOn = false;
				return;
			}
			// A Friendly target is dropped, and if that ally is targeting something other than
			// this unit, the gunner adopts the ally's combat target.
			var tta = target.GetComponent<TargetAcquire>();
			if (tta && tta.ReputationForFaction(parentTA.faction) == Reputation.Friendly) {
				target = null;
				if (tta.target && tta.target != parentRigidbody.transform)
					target = tta.combatTarget;
			}
		}
		// Any target with a TargetAcquire that is not Hated is dropped, including one adopted
		// above; targets without a TargetAcquire pass.
		if (target) {
			var tacq = target.GetComponent<TargetAcquire>();
			if (tacq && tacq.ReputationForFaction(parentTA.faction) != Reputation.Hated)
				target = null;
		}
		if (!target && guidance && port) { isOn = false; return; }
		if (!target) { isOn = false; return; }
		// The camera on this gunner means manual aim, so prediction is switched off and LateUpdate
		// stops steering.
		if (guidance && Zigfrak.game.cameraController.GetTarget() == transform) {
			predict = false;
			guidance.@lock = false;
		}
		// Distance comes from the last Compute in LateUpdate.
		var distance = calculator.distance;
		if (td && td.IsUnitDisabled()) {
			isOn = false;
			triggerDown = false;
		} else if (autofire && target && (!port || port.item)) {
			TakeDamage target_td = target.GetComponent<TakeDamage>();
			// Merciless units keep firing on disabled targets unless the current scenario disables
			// units.
			bool ignoreDisabled = port != null && port.unit != null && port.unit.merciless && (Mission.scenario == null || !Mission.scenario.disablesUnit);
			if (!ignoreDisabled && target_td && target_td.IsUnitDisabled()) isOn = false;
			else if (Guidance.LookingAt(transform, nextPos, wantShotAngle))
				if (target_td != null && !target_td.skipLineOfSightCheck && !Guidance.HaveLineOfSight(transform, target, parentRigidbody.transform))
					isOn = false;
				else if (distance >= minDistance) isOn = true;
				else if (td && td.ShouldBerserk()) isOn = true;
				else isOn = false;
			else isOn = false;
		}
		// The light follows the mesh renderer's visibility.
		if (myLight && myLight.enabled != meshRenderer.enabled)
			myLight.enabled = meshRenderer.enabled;
		// Fires on a manual trigger past nextBlast, or with autofire on past nextBlast and
		// predicted flight time within 75% of ttl. With a 1 s warmup and 0.5 s passes, the shot
		// goes out on the second pass.
		if ((triggerDown && Time.time > nextBlast) ||
		    (isOn && !(Time.time <= nextBlast) && !(calculator.time > ttl * 0.75f))) {
			warmupTimer += sleepTime;
			if (port && warmupTimer < port.item.Warmup()) return;
			myPos = myTransform.position;
			warmupTimer = 0;
			Shoot();
		} else if (port && port.item && port.item.Warmup() > 0) {
			warmupTimer -= sleepTime;
			if (warmupTimer < 0) warmupTimer = 0;
		}
	}

	/// <summary>
	/// Flags are cleared first so every shot needs a fresh decision, and nextBlast is set before
	/// launch.
	/// </summary>
	public void Shoot() {
		triggerDown = false;
		isOn = false;
		if (!HaveAmmo()) return;
		// Outside its required areas the item warns the player and uses up a cooldown without
		// firing.
		if (port && !port.item.InRequiredArea()) {
			if (Zigfrak.IsPlayerDelegate(parentRigidbody.transform))
				StatusConsole.Write(port.item.name + " requires area(s): " + string.Join(", ", port.item.requireAreas), Color.yellow);
			nextBlast = Time.time + cooldown;
			return;
		}
		// With cooldown 1 (under 5) on a non-player gunner and 250 live projectiles, this shot
		// still goes out but the next waits 5 seconds.
		if (cooldown < sleepTime && !Zigfrak.IsPlayerDelegate(parentRigidbody.transform) && projectiles != null && projectiles.childCount >= maxProjectiles)
			nextBlast = Time.time + sleepTime;
		else if (port) {
			port.item.SetLastUsedTime();
			// Berserk halves the cooldown; mounts without a port wait twice the cooldown.
			if (td && td.ShouldBerserk()) nextBlast = Time.time + cooldown * 0.5f;
			else nextBlast = Time.time + cooldown;
		}
		else nextBlast = Time.time + cooldown * 2f;
		Quaternion planned;
		planned = new Quaternion();
		// Ported weapons get random spread; mounts without a port aim straight at the intercept.
		if (port) planned = FudgeRotation(myTransform.rotation, _precision);
		else planned = Quaternion.LookRotation(calculator.interceptPosition - myTransform.position, myTransform.up); // No "wander" for immobile things, like turrets
		// A limit of 0 fires one round from myPos, captured in _SlowUpdate; otherwise a burst
		// runs.
		if (miniCooldownLimit == 0) LaunchProjectile(GetProjectileInstance(myPos, planned), ammoItemInstance);
		else StartCoroutine(LaunchMulti());
		return;
	}

	public Transform ProjectilePrefab() {
		return ammoItemInstance == null ? null : ammoItemInstance.prefab != null ? ammoItemInstance.prefab : ammoItemInstance.pickupContainer;
	}

	/// <summary>
	/// Prefab rounds come from the Recycler pool; pickups are spawned 1000 units ahead along this
	/// transform's forward and only their rotation is set.
	/// </summary>
	Transform GetProjectileInstance(Vector3 pos, Quaternion rot) {
		if (ammoItemInstance == null) return null;
		if (ammoItemInstance.prefab != null) return Recycler.Activate(ammoItemInstance.prefab, pos, rot);
		var spawnedTransform = Pickup.Spawn(ammoItemInstance, pos + transform.forward * 1000);
		spawnedTransform.rotation = rot;
		return spawnedTransform;
	}

	/// <summary>
	/// Fires up to miniCooldownLimit rounds, miniCooldown apart, from the current position with
	/// fresh spread each time, and stops early when ammo runs out or the target is gone or
	/// inactive.
	/// </summary>
	public IEnumerator LaunchMulti() {
		for (var i = 0; i < miniCooldownLimit; i++) {
			if (!HaveAmmo()) break;
			if (target == null || !target.gameObject.activeInHierarchy)
				break;
			Quaternion planned;
			planned = new Quaternion();
			if (port) planned = FudgeRotation(myTransform.rotation, _precision);
			else planned = Quaternion.LookRotation(calculator.interceptPosition - myTransform.position, myTransform.up); // No "wander" for immobile things, like turrets
			if (disappearUntilCooldown && meshRenderer) weaponHideTime = Time.time + miniCooldown * 0.5f;
			LaunchProjectile(GetProjectileInstance(myTransform.position, planned), ammoItemInstance);
			yield return new WaitForSeconds(miniCooldown);
		}
	}

	float nextWeaponsCheck;
	public GunnerState gunnerState;

	#region Wander calc

	/// <summary>
	/// At p 100 or above the rotation is unchanged. Otherwise, with chance 1 - p/100, a random
	/// rotation is blended toward the input by p, then 87.5% further toward it; at p 60, 40% of
	/// shots deviate by roughly 5% of a random offset.
	/// </summary>
	public Quaternion FudgeRotation(Quaternion inputRotation, float p) {
		if (p < 100) {
			p *= 0.01f;
			if (Random.value > p)
				inputRotation = Quaternion.Lerp(Quaternion.Lerp(Random.rotation, inputRotation, p), inputRotation, 0.875f);
		}
		return inputRotation;
	}

	#endregion
	#region Change various things
	public bool disableGuidance = false;
	/// <summary>
	/// Largest angle between this mount's facing and nextPos at which autofire shoots.
	/// </summary>
	float wantShotAngle = 0.5f;
	public ParticleEmitter emitter, muzzleEmitter;
	bool useEmitter;
	public AudioClip[] clips;
	AudioSauce sauce;
	#endregion
	public float upForce; // use for missiles and grenades to give a predictable "up" at launch
	// Makes no sense to use this unless aimed properly (e.g., turrets)
	public float miniCooldown = 0.025f;
	/// <summary>
	/// Number of rounds per burst; 0 means single shots.
	/// </summary>
	public int miniCooldownLimit = 0;

	/// <summary>
	/// Copies the shooter's dealer, faction, damage and target onto the round, gives it physics,
	/// and schedules its return to the pool. Rounds are counted against ammo only for the player's
	/// items.
	/// </summary>
	public void LaunchProjectile(Transform projectile, Item item) {
		if (projectile == null) {
			Debug.LogError(name + ": 'null' makes a shitty projectile. Item: " + item);
			return;
		}
		if (!HaveAmmo()) return;
		// Hides the weapon until 95% of the cooldown has passed, without shortening a hide window
		// already running.
		if (disappearUntilCooldown && meshRenderer) { meshRenderer.enabled = false; if (Time.time > weaponHideTime) weaponHideTime = Time.time + cooldown * 0.95f; }
		// Play emitter along with sound
		if (useEmitter && emitter) {
			emitter.worldVelocity = parentRigidbody.velocity;
			// Particle lifetime matches predicted flight time, capped by range, minus one frame,
			// so particles expire near the target.
			if (port != null) emitter.minEnergy = Mathf.Min(calculator.time - Time.deltaTime, port.item.Range() - Time.deltaTime);
			else emitter.minEnergy = calculator.time;
			emitter.maxEnergy = emitter.minEnergy;
			if (disableGuidance)
				emitter.transform.rotation = projectile.rotation;
			else emitter.transform.rotation = Quaternion.LookRotation(projectile.forward);
			emitter.Emit();
		}
		if (muzzleEmitter != null)
			muzzleEmitter.Emit();
		// Make an angry noise so we don't sleep through it
		td.dealerTA.combatTimer = Time.time; //The one bad thing about putting this here everyone has to know who the dealer is.
		if (!parentTA.useDealerTarget) td.dealerTD.SetLastShotFired();
		AudioSource audio = GetComponent<AudioSource>();
		if (audio && Zigfrak.IsPlayerDelegate(parentTA.transform)) {
			audio.outputAudioMixerGroup = Zigfrak.game.worldAudioSource.outputAudioMixerGroup;
			audio.velocityUpdateMode = AudioVelocityUpdateMode.Fixed;
			if (sauce == null) {
				sauce = gameObject.AddComponent<AudioSauce>();
				sauce.SetMixerGroup(Zigfrak.game.worldAudioSource.outputAudioMixerGroup);
				sauce.SetVolume(GetComponent<AudioSource>().volume);
				sauce.SetPitch(GetComponent<AudioSource>().pitch);
			}
			AudioClip snd = (clips != null && clips.Length > 0) ? clips[Random.Range(0, clips.Length)] : GetComponent<AudioSource>().clip;
			sauce.Play(snd);
		}
		AudioSource launchAudio = projectile.GetComponent<AudioSource>();
		if (launchAudio && launchAudio.gameObject.activeInHierarchy) {
			launchAudio.Stop();
			launchAudio.outputAudioMixerGroup = Zigfrak.game.worldAudioSource.outputAudioMixerGroup;
			if (Zigfrak.playerDelegate && Zigfrak.playerDelegate.ta)
				if (Zigfrak.IsPlayerDelegate(parentTA.transform) || parentTA.transform == Zigfrak.playerDelegate.ta.combatTarget)
					launchAudio.Play();
		}
		// Only items owned by the player's delegate spend ammo.
		if (port && port.item && Zigfrak.IsPlayerDelegate(port.item.owner)) ConsumeAmmo();
		// Grenades collide physically; all other rounds are triggers.
		projectile.GetComponent<Collider>().isTrigger = !(item.ammoType == AmmoType.Grenade);
		TakeDamage launchedTD = projectile.GetComponent<TakeDamage>();
		if (launchedTD != null) {
			// Pooled rounds are reset before their new values are set.
			launchedTD.ResetStates();
			// Since the projectiles will likely travel far, we need to set the persistent vars here
			launchedTD.dealer = td.dealer;
			launchedTD.dealerTA = td.dealerTA;
			launchedTD.dealerTD = td.dealerTD;
			launchedTD.debuffChance = item.DebuffChance();
			if (td && td.ShouldBerserk()) launchedTD.critChance = 1;
			else launchedTD.critChance = item.CritChance();
			if (port != null && port.item != null) {
				// Per-shot damage scales with time between shots to keep damage per second steady:
				// Damage 100 with cooldown 0.5 and no warmup gives 50.
				if (port.inventory == Zigfrak.playerInventory) launchedTD.damageValue = port.item.Damage(false) * (cooldown + port.item.Warmup());
				else if (Zigfrak.playerKC) launchedTD.damageValue = port.item.Damage(true) * (cooldown + port.item.Warmup());
				if (port.unit.type == UnitType.Station) launchedTD.damageValue *= 3; // Because the AI shits itself if they aren't powerful
				else if (port.unit.type == UnitType.Large) launchedTD.damageValue *= 1.5f;
			} else if (Zigfrak.playerKC) launchedTD.damageValue = (KillCount.HealthForLevel((int)damage, Zigfrak.playerKC.GetMetric(Metric.Level), true) + item.Damage(true)) * (cooldown + item.Warmup()); // If you are using the old damage based guns, this algorithm pertains to EnemyDelegate fire rates
			// Split across a drone burst: a split of 4 scales damage by 0.25.
			if (droneDamageSplit != 0)
				launchedTD.damageValue *= droneDamageSplit;
			// Floor of 5 applies before the combat unit multiplier.
			if (launchedTD.damageValue < 5) launchedTD.damageValue = 5;
			if (combatUnit) launchedTD.damageValue *= combatUnit.GetDamageMultiplier();
			launchedTD.explosionRange = 1250;
			launchedTD.explosionForce = 2500;
			// The mutator's damage type and debuff override the defaults only when set.
			if (item.mutator) {
				if (item.mutator.damageType != DamageType.None)
					launchedTD.damageType = item.mutator.damageType;
				if (item.mutator.debuff)
					launchedTD.debuff = item.mutator.debuff;
			}
			if (item.ammoType != AmmoType.Drone) launchedTD.isProjectile = true;
		}
		TargetAcquire launchedTA = projectile.GetComponent<TargetAcquire>();
		// The round's TargetAcquire inherits the shooter's faction and flags and locks onto the
		// current target.
		if (launchedTA != null) {
			launchedTA.ResetStates();
			launchedTA.faction = td.dealerTA.faction;
			launchedTA.isDummy = td.dealerTA.isDummy;
			launchedTA.isImposter = td.dealerTA.isImposter;
			launchedTA.SetTarget(target);
			// When the option is on, missiles from hostile non-imposter shooters become targetable
			// and are registered globally.
			if (!launchedTA.targetable && Options.targetableMissiles && !td.dealerTA.isImposter && td.dealerTA.ReputationForFaction(Zigfrak.playerTA.faction) == Reputation.Hated) {
				launchedTA.targetable = true;
				TargetAcquire.AddTarget(launchedTA);
			}
			if (requireTargetName != string.Empty)
				launchedTA.requireTargetName = requireTargetName;
		}
				
		projectile.parent = myTransform.parent;
		if (projectiles) projectile.parent = projectiles;
		else projectile.transform.parent = null;

		Rigidbody rb = projectile.GetComponent<Rigidbody>();
		
		// Rounds inherit the shooter's velocity; non-rocket ammo then gets an impulse along
		// forward, in world space without a port and in local space with one, so force 2.5 on mass
		// 0.01 adds 250 units per second.
		if (rb) {
			rb.isKinematic = false;
			rb.velocity = parentRigidbody.velocity;
			if (upForce != 0) rb.AddRelativeForce(Vector3.up * upForce, ForceMode.Impulse);
			float pforce = port && port.item ? port.item.Force() : force;
			var isRocket = ammoItemInstance.ammoType == AmmoType.Rocket;
			Vector3 direction = new Vector3();
			if (ammoItemInstance != null && !isRocket ) { // Muzzle velocity stuff
				if (!port) {
					if (isRocket) {
						pforce *= 0.025f;
						direction = projectile.up;
					} else direction = projectile.forward;
					rb.AddForce(direction * pforce, ForceMode.Impulse);
				} else {
					if (isRocket) {
						pforce *= 0.025f;
						direction = Vector3.up;
					} else direction = Vector3.forward;
					rb.AddRelativeForce(direction * pforce, ForceMode.Impulse);
				}
			}
		}
		if (lightFuse) {
			var tf = projectile.GetComponent<TimedFuse>();
			if (tf) {
				float useFuse = calculator.time;
				if (useFuse < 2.5f) useFuse = 2.5f;
			}
		}
		// The round returns to the pool after the item's range, or ttl without an item.
		if (port && port.item) Recycler.Deactivate(projectile.gameObject, port.item.Range());
		else Recycler.Deactivate(projectile.gameObject, ttl);
		lastShot = Time.time;
		// Drone rounds that carry a Gunner get the ammo's sub-item and split their damage across
		// the burst count.
		if (port && port.portClass == WeaponPortClass.Drone) {
			var g = projectile.GetComponent<Gunner>();
			if (g) {
				g.ammoItemInstance = ammoItemInstance.subItem;
				int split = miniCooldownLimit != 0 ? miniCooldownLimit : 1;
				g.SetDroneDamageSplit(split);
			}
		}
		// Each shot moves precision by stability; with zero stability it resets to the item's
		// value.
		if (port && port.item)
			if (stability > 0) _precision = Mathf.MoveTowards(_precision, 100, stability);
			else if (stability < 0) _precision = Mathf.MoveTowards(_precision, 0, -stability);
			else _precision = port.item.Precision();
		// Launched drones join the owner's pet formation when enabled.
		if (dronesJoinFormation && combatUnit != null && combatUnit.petController != null)
            if ((port != null && port.portClass == WeaponPortClass.Drone) || (ammoItemInstance != null && ammoItemInstance.ammoType == AmmoType.Drone)) {
                CombatUnit drone = projectile.GetComponent<CombatUnit>();
                if (drone != null) combatUnit.petController.AddPet(drone);
                
            }
        if (Zigfrak.IsPlayerDelegate(parentTA.transform)) Zigfrak.Throw(ZigEvent.UsedItem, item.gameObject, null);
	}

	/// <summary>
	/// Applies the item's damage to the target at once; the beam visual is parented at the muzzle
	/// and returned after the item's range. Needs a target and a port item.
	/// </summary>
	public void FireBeam(Transform projectile, Item item) {
		var beam = projectile.GetComponent<Beam>();
		beam.target = target;
		projectile.parent = myTransform;
		projectile.localPosition = Vector3.zero;
		Recycler.Deactivate(projectile.gameObject, port.item.Range());
		lastShot = Time.time;
		TakeDamage launchedTD = target.GetComponent<TakeDamage>();
		launchedTD.TakeDamageFromSource(item.Damage(), parentRigidbody.transform, DamageScope.HealthAndShield);
	}

	/// <summary>
	/// Draws the aim line, the intercept box, and the port's or this mount's facing ray.
	/// </summary>
	public void OnDrawGizmos() {
		if (!Zigfrak.game) return;
		if (target) {
			var wColor = Color.gray * 0.5f;
			Debug.DrawRay(myTransform.position, calculator.interceptPosition - myTransform.position, wColor);
			Gizmos.color = wColor;
			Gizmos.DrawWireCube(nextPos, Vector3.one * 500);
		}
		if (port) Debug.DrawRay(myTransform.position, myTransform.parent.forward * 2500, Color.yellow);
		else Debug.DrawRay(myTransform.position, myTransform.forward * 2500, Color.yellow);
	}

	public bool drawGUI = false;
	public float minDistance = 0;
	public void Main() {
	}

	public bool HaveAmmo() {
		return AmmoCount() != 0;
	}

	/// <summary>
	/// Non-player or portless mounts report 1, so they never run dry; the player reads the shared
	/// inventory count for the ammo type.
	/// </summary>
	public int AmmoCount() {
		return !port || !port.item || port.inventory != Zigfrak.playerInventory ? 1 : Inventory.AmmoCount(port.item.ammoType);
	}

	/// <summary>
	/// Infinite ammo types are skipped, and the count never drops below 0.
	/// </summary>
	public void ConsumeAmmo() {
		if (!port || port.inventory != Zigfrak.playerInventory) return;
		if (Item.IsInfiniteAmmoType(port.item.ammoType)) return;
		int inventoryCount = AmmoCount() - 1;
		if (inventoryCount < 0) inventoryCount = 0;
		Inventory.ammo[port.item.ammoType] = inventoryCount;
	}

	/// <summary>
	/// Only for the player's items that have regen settings and an ammo sub-item. Every
	/// ammoRegenRate seconds it adds the full amount only if that stays within the limit: limit
	/// 100, count 95, amount 10 adds nothing.
	/// </summary>
	void RegenerateAmmo() {
		if (!(port && port.item && port.item.owner == Zigfrak.player && port.item.ammoRegenRate != 0 && port.item.ammoRegenAmount != 0 && port.item.subItem && port.item.subItem.type == ItemType.Ammo)) return;
		if (Time.time < nextAmmoRegenTime) return;
		nextAmmoRegenTime = Time.time + port.item.ammoRegenRate;
		if (AmmoCount() + port.item.ammoRegenAmount <= Inventory.AmmoLimit(port.item.ammoType)) {
			Inventory.AddAmmo(port.item.ammoRegenAmount, port.item.ammoType);
			CombatConsole.Write( "+" + port.item.ammoRegenAmount + "\n" + port.item.ammoType, Color.green, transform , "Lesser Hit");
		}
	}

	float nextAmmoRegenTime;
	[System.NonSerialized]
	public static Item regeneratingItem;

	float droneDamageSplit = 0;
	/// <summary>
	/// Stores 1/count as a damage factor; count 3 gives about 0.333.
	/// </summary>
	public void SetDroneDamageSplit(int count) {
		droneDamageSplit = 1f / (count * 1f);
	}

	/// <summary>
	/// Keeps the emitter on even when the projectile has its own child visuals.
	/// </summary>
	public bool keepMyParticles = false;
	/// <summary>
	/// When set, launched drones are added to the owner's pet controller.
	/// </summary>
	public bool dronesJoinFormation = true;
}
