/*
 * Drives a chase-camera rig and its child camera each physics step. FixedUpdate first picks what
 * to follow: a unit, one of its weapons, a docked partner, a cutscene point or a randomly chosen
 * unit on a timer. It then takes one of three paths: a top-down tactical framing, an establishing
 * orbit, or UpdateLocalPosition, which places the child camera, derives the shared up vectors and
 * rotates the rig. LateUpdate turns mouse axes into smoothed yaw, pitch and roll in moveVector,
 * which the rig applies with Rotate when it is not auto-following. The target fields change only
 * together through SetTarget, SetTargetUnit and SetTargetWeapon, and each of these resets
 * targetSize and the offset blend.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class CameraController : MonoBehaviour {
	
	static string musicBoxName = "Music Box";
	
	/// <summary>
	/// Axis names given to Input.GetAxis in LateUpdate. They must match axes defined in the
	/// project's input settings, because Unity looks axes up by name.
	/// </summary>
	public static string fireAxis = "Left Mouse Click";
	public static string mouseXAxis = "Mouse Horizontal";
	public static string mouseYAxis = "Mouse Vertical";
	public static string mouseScrollAxis = "Mouse Scrollwheel";
	
	static GameObject music;
	static AudioListener listener = null;
	
	/// <summary>
	/// Used twice: deltaTime * torque is the per-frame lerp factor for the steering velocities, and
	/// torque also scales moveVector. At 7.5 and 60 fps the lerp factor is about 0.125.
	/// </summary>
	public float torque = 7.5f;

	/// <summary>
	/// Recomputed every LateUpdate. UpdateLocalPosition forces it false while the unit is docked at
	/// a station.
	/// </summary>
	public static bool useMouseSteering;
	/// <summary>
	/// Set half a second ahead whenever keyboard steering axes are non-zero. While Time.time is
	/// below it, the rig follows the subject's rotation.
	/// </summary>
	public static float keyboardTorqueTimer;
	
	/// <summary>
	/// Final camera up: worldUp blended toward the subject's up.
	/// </summary>
	public static Vector3 up = Vector3.up;
	public static Vector3 worldUp = Vector3.up;
	public static Vector3 playerUp = Vector3.up;
	
	/// <summary>
	/// 1 at stations, otherwise (planetGradient - 0.75) * 4 clamped to 0..1. For example 0.8 gives
	/// 0.2, and anything from 1.0 up gives 1.
	/// </summary>
	public static float distanceGradient = 1;
	public static float deckGradient = 1;
	
	/// <summary>
	/// Eases between 0 and 1 at internalDamping per second, so a full swing takes half a second at
	/// 2. It heads to 0 in tactical mode or when a target is set with _sizeFactor 0, and to 1
	/// otherwise.
	/// </summary>
	public static float fpsDistanceGradient;
	
	public static Quaternion horizonRot;
	/// <summary>
	/// Unit vector from the current nameplate's origin to the system position, flipped when needed
	/// to agree with the subject's up. realPlanetUp keeps the unflipped copy.
	/// </summary>
	public static Vector3 planetUp = Vector3.up;
	public static Vector3 realPlanetUp = Vector3.up;
	public static Vector3 planetOrigin;
	public static float planetScale = 1.0f;
	
	/// <summary>
	/// Rotation the rig slerps toward when following. It is chosen in UpdateLocalPosition.
	/// </summary>
	private Quaternion tempRotation;
	public CameraMode cameraMode;
	public bool snapToTargetOfTarget = false;
	
	private Transform myTransform;
	
	private float yawVelocity;
	private float pitchVelocity;
	private float rollVelocity;
	
	/// <summary>
	/// Euler degrees handed to Transform.Rotate each update. Built in LateUpdate.
	/// </summary>
	private Vector3 moveVector;
	
	private Transform target;
	private CombatUnit targetUnit;
	private Transform targetWeapon = null;
	/// <summary>
	/// Requested zoom level. The lerps divide it by 4, so 4 reaches the far end of each range.
	/// _sizeFactor below is the integer value actually used, and 0 selects the close placements.
	/// </summary>
	public float sizeFactor = 1;
	private int _sizeFactor = 1;
	private TargetAcquire ta;
	
	private Transform targetOfTarget;
	private TargetAcquire ttTA;

	/// <summary>
	/// Time of the next automatic retarget. It is always set 15 to 30 seconds ahead.
	/// </summary>
	public float attractTimer = 0;
	private float exitTimer;
	/// <summary>
	/// Velocity from the previous call, used to extrapolate one step ahead.
	/// </summary>
	private Vector3 prevVelocity;

	private Camera myCamera;
	/// <summary>
	/// Separate camera parented to the target weapon when stickyWeapons is on. The main camera is
	/// turned off while it is active.
	/// </summary>
	public Camera actionCamera;
	/// <summary>
	/// Extrapolated subject velocity, v + (v - prev). For example a previous value of 10 and a
	/// current value of 12 give 14.
	/// </summary>
	private Vector3 cameraVelocity;
	private float fovTarget = 90;
	
	/// <summary>
	/// Child camera's local rotation captured in Start. It is restored whenever there is no shake
	/// or special look-at.
	/// </summary>
	private Quaternion origRotation;
	public bool stickyWeapons;
	/// <summary>
	/// Diagonal of the target collider's bounds, or 1 without a collider.
	/// </summary>
	private float targetSize;
	/// <summary>
	/// shakeAmount scales both the positional jitter and the tilt, with full tilt at 100 because
	/// the lerp factor is shakeAmount * 0.01. It falls by 1 / shakeDecay per second, so 5 with a
	/// decay of 2 reaches zero in 10 seconds. A decay of 0 means no decay.
	/// </summary>
	public static float shakeAmount;
	public static float shakeDistance;
	public static float shakeSpeed;
	public static float shakeDecay;
	
	public static bool invertY = false;
	/// <summary>
	/// Decided in LateUpdate and applied to Cursor.lockState at the end of UpdateLocalPosition.
	/// </summary>
	private bool lockCursor;
	
	/// <summary>
	/// When true, LateUpdate keeps the cursor locked whatever the mouse is doing.
	/// </summary>
	public static bool takingInput;
	/// <summary>
	/// Pushed 4 seconds ahead after a recent combat action on the centred target. Until then the up
	/// vector leans toward the subject's up, and it fades back over the following second.
	/// </summary>
	private float upTimer = 0;
	
	/// <summary>
	/// Caches the transform, the first child Camera and its rest rotation. FixedUpdate returns
	/// early until myCamera exists.
	/// </summary>
	public void Start () {
		tempRotation = Quaternion.identity;
		myTransform = transform;
		myCamera = GetComponentInChildren<Camera>();
		origRotation = myCamera.transform.localRotation;
		
		horizonRot = Quaternion.LookRotation(myTransform.forward, Vector3.up);
	}
	
	/// <summary>
	/// Extrapolates one step ahead. Weapon mode takes the result directly. Other modes lerp toward
	/// it at deltaTime * 16, which is about 0.32 per 0.02 s step, to damp jitter.
	/// </summary>
	public void EaseCameraVelocity(Vector3 v) {
		if(cameraMode == CameraMode.Weapon) {
			cameraVelocity = (v + ((v - prevVelocity)));
			prevVelocity = v;
		} else {
			Vector3 tempVel = (v + ((v - prevVelocity)));
			cameraVelocity = Vector3.Lerp(cameraVelocity, tempVel, Time.deltaTime * 16);
			prevVelocity = v;
		}
	}
	
	/// <summary>
	/// Clears the extrapolation and the offset blend, so the next placement starts at the subject
	/// with no lag.
	/// </summary>
	public void ZeroCameraVelocity() {
		cameraVelocity = Vector3.zero;
		prevVelocity = Vector3.zero;
		cameraOffset = Vector3.zero;
		cameraPrevOffset = Vector3.zero;
	}
	
	/// <summary>
	/// Takes the first Primary port with a spawned instance. If none matches, targetWeapon stays as
	/// it was.
	/// </summary>
	public void FindGun() {
		if(targetUnit == null) return;
		foreach(WeaponPort wpy in targetUnit.inventory.weaponPorts) {
			if(wpy.instance == null) continue;
			if(wpy.portClass != WeaponPortClass.Primary) continue;
			SetTargetWeapon(targetUnit, wpy.instance.transform);
			break;			
		}
	}
	
	//called when actionCamera is activated
	public void LockActionCamera() {
		// With a null targetWeapon this unparents the camera. Otherwise it sits 3 units along the
		// weapon's local up, aligned with it.
		actionCamera.transform.parent = targetWeapon;
		actionCamera.transform.localPosition = new Vector3(0, 3, 0);
		actionCamera.transform.localRotation = Quaternion.identity;
	}
	
	public void FixedUpdate () {				
		if(!myCamera) return;
		if(!Zigfrak.started) return;
		
		//ACTION CAMERA //////////////////////
		if(stickyWeapons && targetWeapon != null && actionCamera.transform.parent != targetWeapon) {
			FindGun();
			LockActionCamera();
		}
		
		// The switch to the action camera happens only while the player delegate is not disabled
		// and a weapon has been found.
		if(stickyWeapons && !actionCamera.gameObject.activeInHierarchy && Zigfrak.playerDelegate != null && !Zigfrak.playerDelegate.td.IsUnitDisabled()) {
			
			if(targetWeapon == null) {
				FindGun();
				LockActionCamera();
			}
			
			if(targetWeapon != null) {
				actionCamera.gameObject.SetActive(true);
				myCamera.gameObject.SetActive(false);
			}
		}
		
		// Falls back to the main camera when there is no weapon, or when sticky mode is off but
		// the action camera is still showing.
		if(targetWeapon == null || (!stickyWeapons && actionCamera.gameObject.activeInHierarchy)) {
			actionCamera.transform.parent = null;
			actionCamera.gameObject.SetActive(false);
			myCamera.gameObject.SetActive(true);
		}
		
		if(actionCamera.gameObject.activeInHierarchy) actionCamera.fieldOfView = myCamera.fieldOfView;
		
		//////////////////////////////////////		
		
		CombatUnit oldTargetUnit = null;
		// An inactive unit that is not the player delegate is dropped, unless sticky weapons keeps
		// it.
		if(targetUnit != null && !Zigfrak.IsPlayerDelegate(targetUnit.transform) && !targetUnit.gameObject.activeInHierarchy && !stickyWeapons) SetTarget(null);
		else {
			if(cameraMode != CameraMode.Cinema) {
				// A unit docked at a station, or in symbiosis, hands the camera to its dock owner.
				// From the next step the dock owner is targetUnit.
				if(targetUnit && targetUnit.dock && targetUnit.dock.targetDock != null && (targetUnit.dock.targetDock.isStation && targetUnit.dock.dockingState == DockingState.Docked || targetUnit.dock.dockingState == DockingState.Symbiosis)) {
					oldTargetUnit = targetUnit.dock.targetDock.GetComponent<CombatUnit>();
					if(oldTargetUnit != null) SetTargetUnit(oldTargetUnit);
					else SetTarget(targetUnit.dock.targetDock.transform);
				}
				else if(targetUnit != null && targetUnit.gameObject.activeInHierarchy) {
					// In weapon mode at _sizeFactor 0 the gun is re-found every step. Otherwise
					// SetTargetUnit refreshes the unit, which also clears targetWeapon and resets
					// targetSize.
					if(cameraMode == CameraMode.Weapon && _sizeFactor == 0 && targetUnit.inventory != null && targetUnit.inventory.weaponPorts != null) {
						FindGun();
						
						if(stickyWeapons) LockActionCamera();						
					}
					else {
						SetTargetUnit(targetUnit);
					}
				}
			}
		}
		
		Transform localTarget = GetTarget();
		// Falls back to the player when there is no active subject.
		if(localTarget == null || !localTarget.gameObject.activeInHierarchy) localTarget = Zigfrak.player;
		
		// GetComponent runs only when the subject changes.
		if(localTarget != null) if(!ta || ta.transform != localTarget) ta = localTarget.GetComponent<TargetAcquire>();
		
		if(cameraMode == CameraMode.Tactical && targetUnit) {
		
			myCamera.transform.localRotation = Quaternion.identity;
			myCamera.transform.localPosition = Vector3.zero;
			
			float distBetween;
			
			// For example sizeFactor 3 gives Options.fov + 5.
			fovTarget = Options.fov + (sizeFactor - 1) * 2.5f;
			myCamera.fieldOfView = Mathf.MoveTowards(myCamera.fieldOfView, fovTarget, Time.deltaTime * 30.0f);
			
			Vector3 midPoint;
			// Frames the midpoint between the unit and its own target, or a point 10 units ahead
			// of the subject.
			if(targetUnit.ta.target) midPoint = (localTarget.position + targetUnit.ta.target.position) * 0.5f;
			else midPoint = localTarget.position + localTarget.forward * 10;
			
			// Orthographic size runs from 15000 to 150000 as sizeFactor goes 0 to 4, so 2 gives
			// 82500. It is raised to 0.625 of the horizontal xz gap, so a gap of 200000 needs
			// 125000.
			distBetween = Mathf.Lerp(15000, 150000, sizeFactor * 1.0f / 4.0f);
			
			if(targetUnit.ta.target) distBetween = Mathf.Max(distBetween, Vector2.Distance(
						new Vector2(targetUnit.ta.target.position.x, targetUnit.ta.target.position.z), new Vector2(localTarget.position.x, localTarget.position.z)) * 0.625f);

			myCamera.orthographicSize = Mathf.MoveTowards(myCamera.orthographicSize, distBetween, Time.deltaTime * 75000);
			
			myTransform.position = Vector3.MoveTowards(myTransform.position, midPoint, Time.deltaTime * 75000);
			// Pitch runs from 45 to 90 degrees with zoom, and yaw is offset 22.5 degrees per zoom
			// step. The Time.time % 180 * -2 term spins the view a full turn every 180 seconds,
			// then wraps.
			myTransform.rotation = Quaternion.RotateTowards(myTransform.rotation, Quaternion.Euler(Mathf.Lerp(45, 90, sizeFactor * 1.0f / 4.0f), 45 + sizeFactor * 22.5f + Time.time % 180 * -2, 0), Time.deltaTime * 180);
			
		} else {
			
			////////////////////////////////////////////////////////////
			// Determine target (if any) and target stats			
			if(localTarget) {
				
				// ourShip makes the velocity below come from the dock partner's rigidbody.
				bool ourShip = false;
				if(targetUnit && targetUnit.dock && targetUnit.dock.targetDock) {
					Dock ld = targetUnit.dock.targetDock;
					// Docked: no secondary target. Symbiosis: the partner's target. Any other dock
					// state: the dock itself.
					if(ld.dockingState == DockingState.Docked) {
						targetOfTarget = null;
						ttTA = null;
						ourShip = true;
					} else if(ld.dockingState == DockingState.Symbiosis) {
						targetOfTarget = targetUnit.dock.targetDock.ta.target;
						
						if(targetOfTarget == null) ttTA = null;
						else ttTA = targetOfTarget.GetComponent<TargetAcquire>();
						
						ourShip = true;
					} else {
						targetOfTarget = targetUnit.dock.targetDock.transform;
						ttTA = targetOfTarget.GetComponent<TargetAcquire>();
					}
				} else if(ta && ta.combatTarget != null) {
					targetOfTarget = ta.combatTarget;
					ttTA = targetOfTarget.GetComponent<TargetAcquire>();
				} else if(ta && ta.target != null) {
					targetOfTarget = ta.target;
					ttTA = targetOfTarget.GetComponent<TargetAcquire>();
				} else {
					targetOfTarget = null;
					ttTA = null;
				}
				
				if(ourShip) EaseCameraVelocity(targetUnit.dock.targetDock.GetComponent<Rigidbody>().velocity);
				else if(targetUnit != null && targetUnit.GetComponent<Rigidbody>()) EaseCameraVelocity(targetUnit.GetComponent<Rigidbody>().velocity);
				else EaseCameraVelocity(myCamera.velocity);
			}
			
			////////////////////////////////////////////////////////////
			// If no target, find a target (if attract mode) or get a new one (player combat)				
			if(Zigfrak.game.positionManager.IsJumping() || localTarget == null || !localTarget.gameObject.activeInHierarchy || (cameraMode == CameraMode.Cinema && (targetUnit == null || targetUnit.type != UnitType.Station))) {
				
				if(CutscenePOI.Current() != null) SetTarget(CutscenePOI.Current());
				else if(!target || !target.gameObject.activeInHierarchy || Time.time > attractTimer) {
					attractTimer = Time.time + 15 + Random.value * 15;
					// When the target is the player delegate and its own target is moving faster
					// than 10 units/s (sqrMagnitude over 100), that target becomes the subject and
					// this step ends.
					if(target && Zigfrak.IsPlayerDelegate(target)) {
						if(!ta || ta.transform != target) ta = target.GetComponent<TargetAcquire>();
						if(ta && ta.target) {
							if(ta.target.GetComponent<Rigidbody>().velocity.sqrMagnitude > 100 && ta.target.GetComponent<TargetAcquire>()) {
								oldTargetUnit = ta.target.GetComponent<CombatUnit>();
								if(oldTargetUnit != null) SetTargetUnit(oldTargetUnit);
								else SetTarget(ta.target);
								return;
							}
						}
					}
					GetNewTarget();
				} else if(!target || (CutScene.current && Time.time > attractTimer)) {
					attractTimer = Time.time + 15 + Random.value * 15;
					GetNewTarget();
				}

				if(target == null) return;
			
				float currentDistance = Vector3.Distance(target.position, transform.position);
				float baseFOVMinMax = 0;
				
				float prevFOV = myCamera.fieldOfView;
				// Back-off distance is targetSize * 2.5, kept between targetSize and 5000 +
				// targetSize, so a size of 1000 gives 2500. The target's forward * 5000 is added,
				// and the whole offset orbits world up at 5 degrees per second.
				Vector3 distOffset = (new Vector3(0, 0, Mathf.Clamp(targetSize * 2.5f, targetSize, 5000 + targetSize)));
				distOffset += target.forward * 5000;
				distOffset = Quaternion.AngleAxis(Time.time * 5 % 360, Vector3.up) * distOffset;
				
				if(Zigfrak.game.positionManager.IsJumping()) {
					float tempFOV = 160;
					// During a jump the view widens toward 160 degrees, starting from at least 75.
					if(prevFOV < 75) prevFOV = 75;
					
					prevFOV = Mathf.Lerp(prevFOV, tempFOV, Time.deltaTime * 6);
				} else {
					
					// Layer-9 targets are viewed from PositionManager.current.systemCamera's
					// position at a fixed 60 degree FOV, and the rest of the step is skipped.
					if(target.gameObject.layer == 9) {
						transform.rotation = Quaternion.LookRotation(target.position - PositionManager.current.systemCamera.position);
						myCamera.transform.localRotation = origRotation;
						myCamera.fieldOfView = 60;
						return;
					} else if(currentDistance >= 100000 + targetSize) {
						myCamera.transform.localRotation = origRotation;
						transform.position = target.position + Random.insideUnitSphere * (targetSize + 25000);
						
						if(targetUnit == null || targetUnit.type == UnitType.Large) myCamera.fieldOfView = 35;
						else myCamera.fieldOfView = 17.5f;
						
						transform.rotation = Quaternion.LookRotation(target.position - transform.position);

						return;
					} else if(currentDistance >= 25000 + targetSize) baseFOVMinMax = 2.5f;
					else if(currentDistance >= 17500 + targetSize) baseFOVMinMax = 5;
					else if(currentDistance >= 10000 + targetSize) baseFOVMinMax = 7.5f;
					else if(currentDistance >= 5000 + targetSize) baseFOVMinMax = 15;
					else baseFOVMinMax = 22.5f;
				}
				
				if(baseFOVMinMax != 0) {
					// Large or untyped subjects get four times the offset and FOV, capped at 90.
					if (targetUnit == null || targetUnit.type == UnitType.Large) {
						distOffset *= 4;
						baseFOVMinMax *= 4;				
						
						if(baseFOVMinMax > 90) baseFOVMinMax = 90;
					}
					
					// Moves only internalDamping degrees per second, so the FOV drifts slowly.
					prevFOV = Mathf.MoveTowards(prevFOV, baseFOVMinMax, (Time.deltaTime * internalDamping));
				}
				
				myCamera.fieldOfView = prevFOV;
				
				if(!Zigfrak.game.positionManager.IsJumping()) {
					if(localTarget == null || !localTarget.gameObject.activeInHierarchy) {
						UpdateLocalPosition();
						return;
					}
				}
		
				Vector3 tempTVelocity = Vector3.zero;
				Rigidbody tVelRB = target.GetComponent<Rigidbody>();
				if(tVelRB) tempTVelocity = tVelRB.velocity;
		
				// A factor of deltaTime * 0.01 gives very slow drift toward a point offset from
				// where the subject will be one second ahead.
				transform.position = Vector3.Lerp(transform.position, localTarget.position + tempTVelocity - distOffset, Time.deltaTime * 0.01f);
				Vector3 newPos = transform.position - (localTarget.position + tempTVelocity);
				
				// Guards LookRotation, which cannot take a zero vector.
				if(newPos == Vector3.zero) newPos = Vector3.one;
				else newPos.Normalize();
				
				if(Zigfrak.game.positionManager.IsJumping()) {
					transform.rotation = localTarget.rotation;
					myCamera.transform.localRotation = origRotation;
				} else {
					// The rig turns slowly to the outward direction. The child camera is aimed
					// separately at a point a quarter second of velocity ahead, rolled to the
					// subject's up.
					Quaternion localWorldRot = Quaternion.LookRotation(newPos, worldUp);
					transform.rotation = Quaternion.Slerp(transform.rotation, localWorldRot, Time.deltaTime);
					localWorldRot = Quaternion.LookRotation(localTarget.position + tempTVelocity * 0.25f - myCamera.transform.position, localTarget.up);
					myCamera.transform.rotation = localWorldRot;
				}
			
			} else {
				UpdateLocalPosition();
			}
		}
	}
	
	/// <summary>
	/// (distance / planetScale) * 0.42 clamped to 0..1. For example scale 10 at distance 20 gives
	/// 0.84. It matches the non-star falloff used below.
	/// </summary>
	public static float DeckGradientForPosition(Vector3 position) {
		Vector3 vectorDistance = position - planetOrigin;
		float planetFalloff = 0.42f;
		float calcDeckGradient = Mathf.Clamp01(vectorDistance.magnitude / planetScale * planetFalloff);
		return calcDeckGradient;
	}
	
	/// <summary>
	/// Per-second rate for the offset blend, for fpsDistanceGradient and for the distance-band FOV
	/// drift.
	/// </summary>
	private float internalDamping = 2;
	
	private void UpdateLocalPosition() {
		int yGap = 0;
		int zDistance = 0;
		
		// Sticky weapons force 0. A requested 0 becomes 1 for non-small units, units in symbiosis,
		// or while looking, boosting or disabled. Otherwise the fraction is truncated, so 2.7
		// becomes 2.
		if(stickyWeapons) _sizeFactor = 0;
		else if(sizeFactor == 0 && targetUnit != null && targetUnit.type != UnitType.Small) _sizeFactor = 1;
		else if(sizeFactor == 0 && targetUnit != null && targetUnit.dock != null && targetUnit.dock.dockingState == DockingState.Symbiosis) _sizeFactor = 1;
		else if(LookAtTarget.IsLooking() || Ram.playerIsBoosting || (targetUnit && targetUnit.td.IsUnitDisabled())) {
			if(sizeFactor == 0) _sizeFactor = 1;
			else _sizeFactor = (int)sizeFactor;
		} else _sizeFactor = (int)sizeFactor;
		
		Transform localTarget = GetTarget();
		if(localTarget == null || !localTarget.gameObject.activeInHierarchy) localTarget = Zigfrak.player;
		// The target when set, else the subject. Only its up is used, to decide the local up.
		Transform localNotTarget = target == null ? localTarget : target;
		
		if(localTarget != null) {
			if(myCamera.orthographic) {
				yGap = 0;
				zDistance = 0;
			} else if(targetUnit && targetUnit.type == UnitType.Station) {
				yGap = 12500;
				zDistance = -32000;
				
				myTransform.position = Vector3.Lerp(myTransform.position, localTarget.position + cameraVelocity, Time.deltaTime);
				
			}
			else {
				float refSize = 0;
				
				// Docked pairs frame their midpoint. The depth covers both bounds diagonals:
				// refSize 400 at _sizeFactor 2 gives -0.5 * 400 * 2.75 = -550.
				if(targetUnit && targetUnit.dock && targetUnit.dock.dockingState == DockingState.Docked && targetUnit.dock.targetDock != null && localTarget.GetComponent<Collider>()) {
					refSize = localTarget.GetComponent<Collider>().bounds.size.magnitude + targetUnit.dock.targetDock.transform.GetComponent<Collider>().bounds.size.magnitude;
					
					fovTarget = Options.fov + (_sizeFactor - 1) * 2.5f;
					zDistance = (int)(refSize * -0.5f * (_sizeFactor + 0.75f));
					
					baseYOffset = Mathf.Lerp(baseYOffset, 0.425f, Time.deltaTime);
					
					GameObject otherShip = targetUnit.dock.targetDock.gameObject;
					
					myTransform.position = Vector3.Lerp(myTransform.position, (localTarget.position + otherShip.transform.position) * 0.5f + cameraVelocity, Time.deltaTime);
					
					// Entering a new offset case saves the current offset and restarts the blend
					// from it.
					if(cameraOffsetCase != 3) {
						cameraPrevOffset = cameraOffset;
						cameraOffsetCase = 3;
						cameraOffsetTime = 0;
					}
					
					
				} else {
				
					// Size comes from the box collider's scaled z length, else the bounds
					// diagonal, else 12.5 for the weapon view, else 320.
					BoxCollider tempBox = localTarget.GetComponent<BoxCollider>();
					if(tempBox) refSize = Mathf.Abs(tempBox.size.z) * Mathf.Abs(localTarget.localScale.z);
					else if(localTarget.GetComponent<Collider>()) refSize = localTarget.GetComponent<Collider>().bounds.size.magnitude;
					else if(cameraMode == CameraMode.Weapon && _sizeFactor == 0) refSize = 12.5f;
					else refSize = 320;
					
					Vector3 pTVelocity;
					
					if(cameraMode == CameraMode.Weapon && _sizeFactor == 0) {
						fovTarget = Options.fov;
						// Weapon view: 20 units up and 30 behind the subject.
						pTVelocity = localTarget.up * 20 + localTarget.forward * -30 + cameraVelocity * Time.deltaTime;
						
						if(cameraOffsetCase != 0) {
							cameraPrevOffset = cameraOffset;
							cameraOffsetCase = 0;
							cameraOffsetTime = 0;
						}
					}
					else if(_sizeFactor == 0) {
						fovTarget = Options.fov + 5;
						
						// Close view: above the box by 0.75 of its height and forward by 1/8 of
						// its length.
						if(tempBox) pTVelocity = localTarget.up * (tempBox.size.y * localTarget.localScale.y) * 0.75f + localTarget.forward * (Mathf.Abs(tempBox.size.z) * Mathf.Abs(localTarget.localScale.z) * 0.125f) + cameraVelocity * Time.deltaTime;
						else pTVelocity = localTarget.up * 50 + cameraVelocity * Time.deltaTime;
						
						if(cameraOffsetCase != 1) {
							cameraPrevOffset = cameraOffset;
							cameraOffsetCase = 1;
							cameraOffsetTime = 0;
						}						
					}
					else {
						fovTarget = Options.fov + (_sizeFactor - 1) * 2.5f;
						// Chase depth scales with zoom: refSize 100 at factor 2 gives -125. The
						// height ratio goal runs from 0.425 to 0.625 as the factor goes 1 to 4.
						zDistance = (int)(refSize * -0.5f * (_sizeFactor + 0.5f));
						
						if(targetUnit && targetUnit.thrust.boost) fovTarget += 10.0f;
					
						baseYOffset = Mathf.Lerp(baseYOffset, Mathf.Lerp(0.425f, 0.625f, (_sizeFactor - 1) * 1.0f / (4.0f - 1)), Mathf.SmoothStep(0, 1, cameraOffsetTime));
						
						pTVelocity = cameraVelocity * Time.deltaTime;
						
						if(cameraOffsetCase != 2) {
							cameraPrevOffset = cameraOffset;
							cameraOffsetCase = 2;
							cameraOffsetTime = 0;
						}
					}
					
					// The blend runs 0 to 1 in half a second at damping 2. UpdateTargetSize sets
					// it to 1, so a target change snaps straight to the new offset.
					if(cameraOffsetTime != 1) cameraOffsetTime = Mathf.Clamp01(cameraOffsetTime + (Time.deltaTime * internalDamping));					
					cameraOffset = Vector3.Lerp(cameraPrevOffset, pTVelocity, Mathf.SmoothStep(0, 1, cameraOffsetTime));
					
					myTransform.position = localTarget.position + cameraOffset;
				}
				
				
				// Height is a fraction of depth: 125 * 0.5 gives 62 after the int cast.
				yGap = (int)(Mathf.Abs(zDistance) * (baseYOffset));
				
			}
			
		} else {
			// Without a subject the defaults are 180 up and 320 back per zoom step.
			yGap = 180 * _sizeFactor;
			zDistance = -320 * _sizeFactor;
		}
		
		Vector3 localPos = new Vector3(0, yGap, zDistance);
		
		// The child camera moves at 2.5 times the larger of target and current depth per second,
		// and never slower than 2500. A depth of -2000 gives 5000.
		float localCamDist = Mathf.Max(Mathf.Abs(zDistance), Mathf.Abs(myCamera.transform.localPosition.z)) * 2.5f;
		localCamDist = Mathf.Max(localCamDist, 2500);
		
		myCamera.transform.localPosition = Vector3.MoveTowards(myCamera.transform.localPosition, localPos, (Time.deltaTime * localCamDist));

		if(myCamera.orthographic) myCamera.transform.localRotation = Quaternion.identity;
		else if(shakeAmount != 0) {
			// Perlin values in 0..1 are centred and doubled into -1..1.
			float tShakeRight = Mathf.PerlinNoise(Time.time * shakeSpeed, 0) - 0.5f;
			float tShakeLeft = Mathf.PerlinNoise(0, Time.time * shakeSpeed) - 0.5f;
			float tShakeForward = Mathf.PerlinNoise(5.23f, Time.time * shakeSpeed) - 0.5f;
			
			tShakeRight *= 2;
			tShakeLeft *= 2;
			tShakeForward *= 2;
			
			localPos += (new Vector3(tShakeRight, tShakeLeft, tShakeForward) * shakeDistance) * shakeAmount;
			myCamera.transform.localRotation = Quaternion.Lerp(origRotation, Quaternion.LookRotation(new Vector3(tShakeRight, tShakeLeft, tShakeForward).normalized, myTransform.up), Mathf.Clamp01(shakeAmount * 0.01f));

			if(shakeDecay != 0) shakeAmount = Mathf.MoveTowards(shakeAmount, 0, Time.deltaTime / shakeDecay);
		}
		else myCamera.transform.localRotation = origRotation;

		// Everything below sets up vectors, rotation and the cursor, and is skipped while paused
		// or jumping.
		if(!myCamera) return;
		if(!Zigfrak.started) return;
		if(Time.timeScale == 0) return;
		if(Zigfrak.game.positionManager.IsJumping()) return;
		
		if(PositionManager.current.showMap) {
			if(Cursor.lockState == CursorLockMode.Locked) Cursor.lockState = CursorLockMode.None;
		} else {
			if(ta && targetOfTarget && !ta.target) targetOfTarget = null;
			
			if(localTarget) {
				// The camera renders only the subject's layer.
				myCamera.cullingMask = 1 << localTarget.gameObject.layer;
				
				Nameplate nameplate = PositionManager.currentLocationNameplate;
				Vector3 localUp;
				float planetGradient;
				
				// Picks world up or down, whichever agrees with the reference object's up.
				if(Vector3.Dot(localNotTarget.up, Vector3.up) > 0) localUp = Vector3.up;
				else localUp = -Vector3.up;
				
				// Stations and untyped nameplates give 1. Stars divide by 15 with a 0.333 falloff,
				// so a distance of 30 gives 0.666. Other nameplates use their own scale and 0.42.
				if(nameplate == null) planetGradient = 1;
				else {
					planetOrigin = nameplate.position;
					NameplateType nameplateType = nameplate.type;
					
					if(nameplateType == NameplateType.None) {
						planetScale = 1;
						planetUp = localUp;
						planetGradient = 1;
					} else if(nameplateType == NameplateType.Station) {
						planetScale = 1;
						planetUp = localUp;
						planetGradient = 1;
					} else if(nameplateType == NameplateType.Star) {
						planetScale = 15;
						planetUp = (PositionManager.actualSystemPos - planetOrigin) / planetScale;
						planetGradient = Mathf.Clamp01(planetUp.magnitude * 0.333f);
					} else {
						planetScale = nameplate.scale;
						planetUp = (PositionManager.actualSystemPos - planetOrigin) / planetScale;
						planetGradient = Mathf.Clamp01(planetUp.magnitude * 0.42f);
					}
					
					// Near the origin the direction is too small to normalise.
					if(planetGradient < 0.0001f) planetUp = Vector3.up;
					else planetUp.Normalize();
				}
				
				deckGradient = planetGradient;
				if(nameplate != null && nameplate.type == NameplateType.Station) distanceGradient = 1;
				else distanceGradient = Mathf.Clamp01((planetGradient - 0.75f) * 4);
				
				Transform centerTarget = TargetAcquireUI.lowestCenterTarget;
				float lastCombatAction = targetUnit == null ? 0 : targetUnit.td.LastCombatAction();
				// Extends the up-lean while the unit acted in combat within 4 seconds and the
				// centred target is its combat target.
				if(ta != null && lastCombatAction != 0 && lastCombatAction > Time.time - 4 && centerTarget != null && centerTarget == ta.combatTarget) upTimer = Time.time + 4;
				
				Vector3 targetUp;
				Quaternion targetRot;
				
				// Disabled or docked units keep the rig's own orientation as the reference.
				if(targetUnit && (targetUnit.td.IsUnitDisabled() || targetUnit.dock != null && targetUnit.dock.dockingState == DockingState.Docked)) {
					targetUp = myTransform.up;
					targetRot = myTransform.rotation;
				} else if(target != null) {
					targetUp = target.up;
					targetRot = target.rotation;
				} else {
					targetUp = myTransform.up;
					targetRot = myTransform.rotation;
				}
				
				realPlanetUp = planetUp;
				// Flipping into the reference's hemisphere stops the blends below from turning the
				// view upside down.
				if(Vector3.Dot(targetUp, localUp) < 0) localUp *= -1;
				if(Vector3.Dot(targetUp, planetUp) < 0) planetUp *= -1;
				
				// distanceGradient 0 uses planetUp, 1 uses localUp, and values between mix the
				// two.
				if(myCamera.orthographic) worldUp = Vector3.up;
				else if(distanceGradient == 1) worldUp = localUp;
				else {
					worldUp = planetUp;
					if(distanceGradient != 0) worldUp = Vector3.Lerp(planetUp, localUp, distanceGradient).normalized;
				}
				
				if(myCamera.orthographic) up = Vector3.up;
				else {
					float forwardFalloff = Zigfrak.ForwardFalloff(targetRot, worldUp);
					// Moves at most 1 per second toward 1 while before upTimer, then toward 0 over
					// the next second.
					playerUpGradient = Mathf.MoveTowards(playerUpGradient, Mathf.SmoothStep(0, 1, 1 - Mathf.Clamp01(Time.time - upTimer)), Time.deltaTime);
					up = Vector3.Lerp(worldUp, targetUp, forwardFalloff * playerUpGradient).normalized;
				}
			}
			
			myCamera.fieldOfView = Mathf.MoveTowards(myCamera.fieldOfView, fovTarget, Time.deltaTime * 30.0f);
			
			// Attract and Cinema modes retarget on the timer. Otherwise the rig faces the
			// secondary target or copies the subject's rotation.
			if((cameraMode == CameraMode.Attract || cameraMode == CameraMode.Cinema) && Time.time >= attractTimer) {
				attractTimer = Time.time + 15 + Random.value * 15;
				GetNewTarget();
			} else if(localTarget && targetOfTarget && snapToTargetOfTarget) {
				Vector3 lookDirection = targetOfTarget.position - localTarget.position;
				lookDirection.Normalize();
				tempRotation = Quaternion.LookRotation(lookDirection, myTransform.up);
			} else if(localTarget) tempRotation = localTarget.rotation;
			
			bool dockedAtStation = false;
			Dock unitDock = null;
			if(targetUnit) unitDock = targetUnit.dock;
			if(unitDock) dockedAtStation = unitDock.isStation && unitDock.dockingState == DockingState.Docked;
			
			if(dockedAtStation) useMouseSteering = false;
			
			// Following is forced by the virtual joystick, by sticky weapons, or within 0.5 s of
			// keyboard steering while not mouse-steering.
			bool followTarget = Options.virtualJoystick || stickyWeapons;
			if(!followTarget && !dockedAtStation && !useMouseSteering) {
				if(InputManager.GetAxis(Axis.VerticalAxis) != 0 || InputManager.GetAxis(Axis.HorizontalAxis) != 0 || InputManager.GetAxis(Axis.TwistAxis) != 0) keyboardTorqueTimer = Time.time + 0.5f;
			}
			if(Time.time < keyboardTorqueTimer) followTarget = true;
			
			// Followed rotation slerps at rate 30 for the close views and 15 otherwise. The free
			// branch applies mouse rotation and optional horizon levelling instead.
			if(Time.time > ControlTarget.trickTimer && targetUnit != null && !targetUnit.td.IsUnitDisabled() && (targetOfTarget && snapToTargetOfTarget || followTarget || dockedAtStation)) {
				if(_sizeFactor == 0) myTransform.rotation = Quaternion.Slerp(myTransform.rotation, tempRotation, Time.deltaTime * 30);
				else myTransform.rotation = Quaternion.Slerp(myTransform.rotation, tempRotation, Time.deltaTime * 15);
			} else {
				myTransform.Rotate(moveVector);
				
				if(Options.trackHorizon) {
					float horizonFalloff = Zigfrak.ForwardFalloff(myTransform.rotation, worldUp);
					horizonRot = Quaternion.LookRotation(myTransform.forward, worldUp);
					myTransform.rotation = Quaternion.Lerp(myTransform.rotation, horizonRot, horizonFalloff);
				}
			}
			
			if(lockCursor) Cursor.lockState = CursorLockMode.Locked;
			else Cursor.lockState = CursorLockMode.None;
		}
	}
	
	private float playerUpGradient;
	/// <summary>
	/// Offset blend state. The cases are 0 weapon, 1 close, 2 chase and 3 docked.
	/// </summary>
	private int cameraOffsetCase;
	private Vector3 cameraOffset;
	private Vector3 cameraPrevOffset;
	private float cameraOffsetTime;
	private float baseYOffset;
	
	public void LateUpdate () {
		// Stays 0 unless the mouse branch runs, which also zeroes roll, since roll is multiplied
		// by it.
		float sensitivity = 0;
		
		if(cameraMode == CameraMode.Tactical || target != null && _sizeFactor == 0) {
			if(fpsDistanceGradient != 0) fpsDistanceGradient = Mathf.Clamp01(fpsDistanceGradient - Time.deltaTime * internalDamping);
		}
		else {
			if(fpsDistanceGradient != 1.0f) fpsDistanceGradient = Mathf.Clamp01(fpsDistanceGradient + Time.deltaTime * internalDamping);
		}
		
		float keyboardYaw = 0.0f;
		// hotControl 0 means no IMGUI control owns the mouse.
		if(GUIUtility.hotControl == 0) keyboardYaw = Input.GetAxis(fireAxis);
		useMouseSteering = ToggleMouseMode.ShouldLockCursor() || keyboardYaw > 0;
		
		float yaw = 0;
		float pitch = 0;
		float roll = 0;
		
		if(!myCamera.orthographic) {
			// Mouse look runs without the virtual joystick and sticky weapons, or whenever the
			// unit is disabled.
			if(!Options.virtualJoystick && !stickyWeapons || (targetUnit != null && targetUnit.td.IsUnitDisabled())) {
				sensitivity = Options.sensitivity * 0.01f;
				yaw = Mathf.Clamp(Input.GetAxis(mouseXAxis) * sensitivity, -1, 1);
				pitch = Mathf.Clamp(Input.GetAxis(mouseYAxis) * -sensitivity, -1, 1);
			}
		}
		
		if(invertY) pitch *= -1;
		
		roll = Mathf.Clamp(Input.GetAxis(mouseScrollAxis) * sensitivity, -1, 1);
		
		float mousePosX = Input.mousePosition.x;
		float mousePosY = Input.mousePosition.y;
		float minMouse = 0.01f;
		
		if(takingInput) lockCursor = true;
		else if(useMouseSteering) {
			// Locks only while steering with at least 0.01 of movement and the pointer inside
			// guiWidth by guiHeight.
			if(Mathf.Abs(yaw) >= minMouse || Mathf.Abs(pitch) >= minMouse || Mathf.Abs(roll) >= minMouse) {
				if(!(mousePosX < 0) && !(mousePosX >= Zigfrak.guiWidth) && !(mousePosY < 0) && !(mousePosY >= Zigfrak.guiHeight)) {
					lockCursor = true;
				} else {
					lockCursor = false;
				}
			}
			else {
				lockCursor = false;
			}
		}
		else lockCursor = false;
		
		float tempTorque = Time.deltaTime * torque;
		
		if(lockCursor) {
			yawVelocity = Mathf.Lerp(yawVelocity, yaw, tempTorque);
			pitchVelocity = Mathf.Lerp(pitchVelocity, pitch, tempTorque);
			rollVelocity = Mathf.Lerp(rollVelocity, roll, tempTorque);
		} else {
			yawVelocity = Mathf.Lerp(yawVelocity, 0, tempTorque);
			pitchVelocity = Mathf.Lerp(pitchVelocity, 0, tempTorque);
			rollVelocity = Mathf.Lerp(rollVelocity, 0, tempTorque);
		}
		
		// Yaw and pitch are doubled relative to roll. At full deflection and torque 7.5 that is 15
		// degrees per Rotate.
		moveVector = Vector3.up * torque * yawVelocity * 2;
		moveVector += Vector3.right * torque * pitchVelocity * 2;
		moveVector += Vector3.forward * torque * rollVelocity;
	}
	
	public int SizeFactor() {
		return _sizeFactor;
	}
	
	/// <summary>
	/// A weapon takes precedence over its unit.
	/// </summary>
	public Transform GetTarget() {
		if(targetWeapon != null) return targetWeapon;
		else if(target != null) return target;
		return null;
	}
	
	/// <summary>
	/// Clears the unit and the weapon, so a plain transform is followed.
	/// </summary>
	public void SetTarget(Transform newTarget) {
		target = newTarget;
		targetUnit = null;
		targetWeapon = null;
		
		UpdateTargetSize();
	}
	
	public CombatUnit GetTargetUnit() {
		return targetUnit;
	}
	
	public void SetTargetUnit(CombatUnit newTarget) {
		if(newTarget == null) SetTarget(null);
		else {
			target = newTarget.transform;
			targetUnit = newTarget;
			targetWeapon = null;
			
			UpdateTargetSize();
		}
	}
	
	public void SetTargetWeapon(CombatUnit newTarget, Transform newTargetWeapon) {
		if(newTarget == null) SetTarget(null);
		else {
			target = newTarget.transform;
			targetUnit = newTarget;
			targetWeapon = newTargetWeapon;
			
			UpdateTargetSize();
		}
	}
	
	/// <summary>
	/// Also sets the blend to finished, so the offset jumps to its new value instead of easing.
	/// </summary>
	public void UpdateTargetSize() {
		Collider tempCollider = null;
		if(target != null) tempCollider = target.GetComponent<Collider>();
		
		if(tempCollider != null) targetSize = target.GetComponent<Collider>().bounds.size.magnitude;
		else targetSize = 1;
		
		cameraOffsetTime = 1;
	}
	
	/// <summary>
	/// Priority goes to the cutscene point, then the control target when no cutscene runs, then a
	/// random active unit. The random choice excludes the current target, entries without a
	/// CombatUnit, and the player unit during cutscenes. With no candidates the target is left
	/// unchanged.
	/// </summary>
	public void GetNewTarget() {
		
		if(CutscenePOI.Current() != null) SetTarget(CutscenePOI.Current());
		else if(ControlTarget.current && ControlTarget.current.target && ControlTarget.current.target.gameObject.activeInHierarchy && CutScene.current == null) SetTargetUnit(ControlTarget.current.target);
		else {
			
			List<TargetAcquire> vaT = TargetAcquire.allTargets;
			if(vaT.Count == 0) return;
			
			List<CombatUnit> vaTUnits = new List<CombatUnit>();
			
			foreach(TargetAcquire tAcq in vaT) {
				
				if(!tAcq || tAcq.transform == target || !tAcq.gameObject.activeInHierarchy) continue;
				
				CombatUnit tempShip = tAcq.GetCombatUnit();
				
				if(!tempShip) {
					continue;
				}
				
				if(CutScene.current != null && tempShip == Zigfrak.playerUnit) {
					continue;
				}
				
				vaTUnits.Add(tempShip);
			}
			
			if(vaTUnits.Count == 0) vaTUnits = null;
			else {	
				CombatUnit tempTarget = vaTUnits[Random.Range(0, vaTUnits.Count)];
				
				if(!tempTarget) {
					vaTUnits.Clear();
					vaTUnits = null;
				} else {
					
					vaTUnits.Clear();
					vaTUnits = null;	
				
					CombatUnit newShip = tempTarget.transform.GetComponent<CombatUnit>();
					if(newShip != null) SetTargetUnit(newShip);
					else SetTarget(tempTarget.transform);
					
					// Places the rig 2.5 target sizes along world z from the new target, facing it
					// with a 35 degree lens.
					Vector3 tempPos = new Vector3(0, 0, targetSize * 2.5f);
					myTransform.position = target.position + tempPos;
					myTransform.rotation = Quaternion.LookRotation(target.position - myTransform.position);
						
					myCamera.fieldOfView = 35;
				}	
			}
		}
	}
	
	/// <summary>
	/// Alternates each second between boxing the target and its dock partner.
	/// </summary>
	public void OnDrawGizmos() {
		if(target) {
			Gizmos.color = (Color.green + Color.cyan) * 0.5f;
			if(Time.time % 2 < 1.0f) Gizmos.DrawWireCube(target.position, Vector3.one * 2500);
			else if(targetUnit && targetUnit.dock.targetDock) Gizmos.DrawWireCube(targetUnit.dock.targetDock.transform.position, Vector3.one * 2500);
		}
	}
	
}
