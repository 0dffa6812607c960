/*
 * Turns a transform each physics step toward a target point, the camera's view or player input, at
 * a capped rate in degrees per second. FixedUpdate waits until the delay set by Awake or
 * ResetStates has passed, caches position and parent, and calls Steer. Steer chooses a wanted
 * rotation by mode and rotates toward it. For the player's unit it passes the result through
 * AdjustRotation for horizon tracking and aim assist, and for gunners it clamps the local pitch
 * and yaw. Gunners carry previousFocus and previousPos from step to step, so a turret keeps its
 * world aim while its mount turns. Static helpers test for NaN quaternions, near-zero vectors, aim
 * cones and raycast line of sight.
 */
using System;
using UnityEngine;
using Boo.Lang.Runtime;
using UnityScript.Lang;
[Serializable]
public class Guidance : MonoBehaviour
{
    public float damping = 4f;
    public float delayTime;
    /// <summary>
    /// Time when steering starts, set to now plus delayTime; with delayTime 2, FixedUpdate idles
    /// for two seconds.
    /// </summary>
    private float awakeTime;
    public bool useInput = false;
    private Transform myTransform;
    private Transform myParent;
    private Vector3 myPos;
    /// <summary>
    /// Far point the gunner last aimed at; Vector3.zero means none is held, which Steer checks
    /// before reusing it.
    /// </summary>
    private Vector3 previousFocus = Vector3.zero;
    private Vector3 previousPos = Vector3.zero;
    /// <summary>
    /// IsLookingAt reports a hit only when the rotation angle to the point is strictly below this
    /// many degrees.
    /// </summary>
    public float wantShotAngle = 30f;
    /// <summary>
    /// For non-gunners, the largest angle between the parent-forward rotation and the target
    /// rotation at which the unit still turns to the target; for gunners, also the local yaw limit
    /// and the base of the pitch limit.
    /// </summary>
    public float wantTurnAngle = 90f;
    public Vector3 targetPosition;
    public Vector3 crossPosition;
    public float yInput;
    public float pInput;
    public float rInput;
    private Vector3 viewVector;
    public bool @lock = false;
    public int verticalAxis = 1;
    public bool worldUp = false;
    private Rigidbody myRigidbody;
    private bool isPet = false;
    private bool isGunner = false;
    private bool isLarge = false;
    /// <summary>
    /// Eased 0 to 1 factor in AdjustRotation, moving at one unit per second toward 1 with no input
    /// and toward 0 with strong input.
    /// </summary>
    private float negateFalloff;
    [NonSerialized]
    private static CameraController cameraController;
    public virtual void Awake()
    {
        myTransform = transform;
        myRigidbody = myTransform.GetComponent<Rigidbody>();
        awakeTime = Time.time + delayTime;
    }
    public virtual void ResetStates()
    {
        awakeTime = Time.time + delayTime;
        isPet = false;
        // A target 1000 units straight ahead keeps the unit facing forward until a real target is
        // assigned.
        targetPosition = transform.position + transform.forward * 1000;
        viewVector = transform.forward * 1;
        // Zero here tells Steer that no held gunner aim exists.
        previousFocus = Vector3.zero;
        previousPos = Vector3.zero;
    }
    public virtual bool IsPet() { return isPet; }
    public virtual void IsPet(bool v) { isPet = v; }
    public virtual void FixedUpdate()
    {
        if (!Zigfrak.game)
        {
            return;
        }
        if (Time.time >= awakeTime)
        {
            // Pets skip steering entirely, though the camera reference is still not fetched for
            // them.
            if (isPet)
            {
                return;
            }
            if (!cameraController)
            {
                cameraController = Zigfrak.game.cameraController;
            }
            // A rigidbody with free rotation is left to physics; only frozen-rotation bodies or
            // plain transforms are steered.
            if (myRigidbody && !myRigidbody.freezeRotation)
            {
                return;
            }
            // Steer and IsLookingAt read these cached values, so they reflect the latest
            // FixedUpdate, not the live transform.
            myPos = myTransform.position;
            myParent = myTransform.parent;
            Steer();
        }
        return;
    }
    public virtual void Steer()
    {
        if (isGunner)
        {
            Transform grandParent = null;
            if ((grandParent = myTransform.parent) != null)
            {
                grandParent = myTransform.parent.parent;
            }
            // Gunners mounted on the player's unit either relax to rest or hold their previous
            // world aim.
            if (grandParent != null && Zigfrak.IsPlayerDelegate(myTransform.parent.parent))
            {
                if (@lock)
                {
                    // Eases back to the mount's rest orientation at 45 degrees per second and
                    // stores a focus straight ahead, so unlocking resumes from there.
                    myTransform.localRotation = Quaternion.RotateTowards(myTransform.localRotation, Quaternion.identity, 45 * Time.deltaTime);
                    previousFocus = myTransform.position + myTransform.forward * 250000;
                    previousPos = myTransform.position;
                    return;
                }
                else
                {
                    if (previousFocus != Vector3.zero)
                    {
                        // The direction simplifies to previousFocus minus previousPos, the last
                        // world forward times 250000, so the turret keeps its old heading while
                        // the mount turns beneath it.
                        myTransform.rotation = Quaternion.LookRotation(previousFocus + (myPos - previousPos) - myPos, myTransform.parent.up);
                    }
                }
            }
        }
        // Any target within 0.9 units on every axis counts as zero, and the current forward is
        // used instead.
        viewVector = targetPosition - myPos;
        if (IsVectorZero(viewVector))
        {
            viewVector = myTransform.forward;
        }
        else
        {
            viewVector.Normalize();
        }
        Vector3 wantForward = new Vector3();
        Quaternion wantRotation = new Quaternion();
        Quaternion wantViewRotation = new Quaternion();
        float wantAngle = 0;
        float wantSpeed = 0;
        Quaternion wantRotation2 = new Quaternion();
        Transform playerParent;
        Vector3 upDir;
        if (myTransform == null)
        {
            return;
        }
        if (myParent != null)
        {
            wantForward = myParent.forward;
        }
        else
        {
            wantForward = myTransform.forward;
        }
        wantRotation = new Quaternion();
        if (myParent != null)
        {
            wantRotation = Quaternion.LookRotation(wantForward, myParent.up);
        }
        else
        {
            wantRotation = Quaternion.LookRotation(wantForward, myTransform.up);
        }
        if (IsUnityRetarded(wantRotation))
        {
            wantRotation = Quaternion.identity;
        }
        wantViewRotation = Quaternion.LookRotation(viewVector, myTransform.up);
        if (IsUnityRetarded(wantViewRotation))
        {
            wantViewRotation = Quaternion.identity;
        }
        // Compared with wantTurnAngle below to decide whether the target lies inside the turn
        // cone.
        wantAngle = Quaternion.Angle(wantRotation, wantViewRotation);
        wantSpeed = default(float);
        // Turn rates in degrees per second; at a 0.02 second step, 180 turns at most 3.6 degrees
        // per step.
        if (isGunner)
        {
            wantSpeed = 240;
        }
        else
        {
            if (isLarge)
            {
                wantSpeed = 15;
            }
            else
            {
                wantSpeed = 180;
            }
        }
        wantRotation2 = new Quaternion();
        if (!(myTransform != null))
        {
            return;
        }
        playerParent = Zigfrak.game.cameraController.GetTarget();
        // Automatic steering, used unless input drives this unit or the player views through this
        // very weapon in Weapon mode.
        if (!useInput && !(Zigfrak.game.cameraController.cameraMode == CameraMode.Weapon && playerParent == myTransform))
        {
            // Aim at the target inside the turn cone, or when there is no parent to fall back to.
            if (wantAngle <= wantTurnAngle || myParent == null)
            {
                upDir = myTransform.up;
                if (isLarge && crossPosition != Vector3.zero)
                {
                    // Up is the normal of the plane through this unit, the target and
                    // crossPosition, keeping the turn in that plane.
                    upDir = Vector3.Cross(transform.position - crossPosition, targetPosition - crossPosition).normalized;
                }
                else
                {
                    if (myParent != null)
                    {
                        upDir = myParent.up;
                    }
                    if (worldUp)
                    {
                        upDir = Vector3.up;
                    }
                }
                Vector3 wantDir = new Vector3();
                // With a parent and a target too close, hold the parent's heading.
                if (myParent != null && IsVectorZero(targetPosition - myPos))
                {
                    wantDir = myParent.forward;
                }
                else
                {
                    if (myParent != null)
                    {
                        wantDir = targetPosition - myPos;
                        if (IsVectorZero(wantDir))
                        {
                            wantDir = myParent.forward;
                        }
                        wantDir.Normalize();
                    }
                    else
                    {
                        wantDir = targetPosition - myPos;
                        if (IsVectorZero(wantDir))
                        {
                            wantDir = myTransform.forward;
                        }
                        wantDir.Normalize();
                    }
                }
                Quaternion now = Quaternion.LookRotation(wantDir, upDir);
                if (IsUnityRetarded(now))
                {
                    now = Quaternion.identity;
                }
                wantRotation2 = now;
            }
            else
            {
                // The parent exists here, since this branch is reached only when myParent is
                // non-null.
                Quaternion parentRotation = Quaternion.LookRotation(myParent.forward, myParent.up);
                wantRotation2 = parentRotation;
            }
        }
        else if (cameraController.cameraMode == CameraMode.Tactical)
        {
            // Tactical mode with input steering leaves the rotation unchanged.
            wantRotation2 = myTransform.rotation;
        }
        else
        {
            if (isGunner && myParent != null)
            {
                RotateFromInput(wantSpeed);
                // Input turns the transform directly; re-aiming its forward against the parent's
                // up removes roll relative to the mount.
                wantRotation2 = Quaternion.LookRotation(myTransform.forward, myTransform.parent.up);
            }
            else
            {
                if (Zigfrak.game.cameraController.cameraMode == CameraMode.Weapon)
                {
                    // Through the weapon camera, follow its forward but keep this unit's own up.
                    wantRotation2 = Quaternion.LookRotation(cameraController.transform.forward, myTransform.up);
                }
                else
                {
                    // Without virtual joystick or sticky weapons the unit follows the camera
                    // directly, except while keyboard steering makes the camera follow the unit;
                    // otherwise input turns it.
                    if (!Options.virtualJoystick && !Zigfrak.game.cameraController.stickyWeapons && Time.time >= CameraController.keyboardTorqueTimer)
                    {
                        wantRotation2 = Quaternion.LookRotation(cameraController.transform.forward, cameraController.transform.up);
                    }
                    else
                    {
                        RotateFromInput(wantSpeed);
                        wantRotation2 = Quaternion.LookRotation(myTransform.forward, myTransform.up);
                    }
                }
            }
        }
        if (myTransform == null)
        {
            return;
        }
        // A NaN wanted rotation ends the step without turning.
        if (IsUnityRetarded(wantRotation2))
        {
            wantRotation2 = Quaternion.identity;
            return;
        }
        // Turns by at most wantSpeed times the step in degrees, landing exactly on the wanted
        // rotation when closer.
        Quaternion lerpRot = Quaternion.RotateTowards(myTransform.rotation, wantRotation2, wantSpeed * Time.deltaTime);
        if (!isLarge)
        {
            // Only the player's unit, or the camera's target, gets horizon tracking and aim
            // assist.
            if (Zigfrak.IsPlayerDelegate(myTransform) || myTransform == playerParent)
            {
                lerpRot = AdjustRotation(lerpRot);
            }
        }
        if (myRigidbody != null)
        {
            myRigidbody.MoveRotation(lerpRot);
        }
        else
        {
            myTransform.rotation = lerpRot;
        }
        // Example: wantTurnAngle 90 gives 56.25, so local pitch in 180 to 303.75 snaps to 303.75,
        // pitch in 12.5 to 180 snaps to 12.5, and yaw 120 becomes 90 while yaw 200 becomes 270;
        // above 120 the pitch bound stays at 75.
        if (isGunner && wantTurnAngle != 0)
        {
            float minLimit = 12.5f;
            float wantDownAngle = wantTurnAngle * 0.625f;
            if (wantDownAngle > 75)
            {
                wantDownAngle = 75;
            }
            Vector3 eulerAngles = myTransform.localRotation.eulerAngles;
            if (eulerAngles.x >= 180 && eulerAngles.x < 360 - wantDownAngle)
            {
                eulerAngles.x = 360 - wantDownAngle;
            }
            else
            {
                if (eulerAngles.x < 180 && eulerAngles.x > minLimit)
                {
                    eulerAngles.x = minLimit;
                }
            }
            if (eulerAngles.y > wantTurnAngle && eulerAngles.y <= 180)
            {
                eulerAngles.y = wantTurnAngle;
            }
            else
            {
                if (eulerAngles.y < 360 - wantTurnAngle && eulerAngles.y >= 180)
                {
                    eulerAngles.y = 360 - wantTurnAngle;
                }
            }
            // Roll is cleared so the turret never tilts sideways on its mount.
            eulerAngles.z = 0;
            Quaternion localRotation = myTransform.localRotation;
            localRotation.eulerAngles = eulerAngles;
            myTransform.localRotation = localRotation;
        }
        if (!isGunner)
        {
            return;
        }
        // Saved for the next step's hold in the unlocked gunner branch.
        previousFocus = myTransform.position + myTransform.forward * 250000;
        previousPos = myTransform.position;
    }
    public static bool IsUnityRetarded(Quaternion rot)
    {
        // True if any component is NaN, as degenerate LookRotation input can produce; callers
        // substitute identity or give up.
        if (!float.IsNaN(rot.x) && !float.IsNaN(rot.y) && !float.IsNaN(rot.z))
        {
            return float.IsNaN(rot.w);
        }
        return true;
    }
    public static bool IsVectorZero(Vector3 pos)
    {
        float posX = Mathf.Abs(pos.x);
        float posY = Mathf.Abs(pos.y);
        float posZ = Mathf.Abs(pos.z);
        // Every axis below 0.9 in magnitude counts as zero, so (0.5, -0.8, 0) is zero but (0.9, 0,
        // 0) is not; a NaN axis also passes this test.
        if (!(posX >= 0.9f) && !(posY >= 0.9f) && !(posZ >= 0.9f))
        {
            return true;
        }
        // Abs turns negative infinity positive, so an infinite axis of either sign counts as zero.
        if (posX == float.PositiveInfinity)
        {
            return true;
        }
        if (posY == float.PositiveInfinity)
        {
            return true;
        }
        return posZ == float.PositiveInfinity;
    }
    public virtual bool IsLookingAt(Vector3 pos)
    {
        // Uses the cached myPos and overwrites the viewVector field, which Steer also writes.
        if (pos == myPos)
        {
            return false;
        }
        bool isLookingAt = false;
        viewVector = pos - myPos;
        if (IsVectorZero(viewVector))
        {
            return false;
        }
        if (myTransform == null)
        {
            return false;
        }
        viewVector.Normalize();
        Quaternion wantRotation = Quaternion.LookRotation(viewVector, myTransform.up);
        if (IsUnityRetarded(wantRotation))
        {
            return false;
        }
        float angle = Quaternion.Angle(myTransform.rotation, wantRotation);
        if (!(angle >= wantShotAngle))
        {
            isLookingAt = true;
        }
        return isLookingAt;
    }
    public static bool LookingAt(Transform thisTransform, Vector3 pos, float shotAngle)
    {
        // Same cone test as IsLookingAt, but for any transform, with its live position and a given
        // angle.
        Vector3 myPos = thisTransform.position;
        if (pos == myPos)
        {
            return false;
        }
        bool isLookingAt = false;
        Vector3 viewVector = pos - myPos;
        if (IsVectorZero(viewVector))
        {
            return false;
        }
        viewVector.Normalize();
        Quaternion wantRotation = Quaternion.LookRotation(viewVector, thisTransform.up);
        if (IsUnityRetarded(wantRotation))
        {
            return false;
        }
        float angle = Quaternion.Angle(thisTransform.rotation, wantRotation);
        if (!(angle >= shotAngle))
        {
            isLookingAt = true;
        }
        return isLookingAt;
    }
    public static bool HaveLineOfSight(Transform thisTransform, Transform thisTarget, Transform thisParent)
    {
        if (!thisTarget)
        {
            return false;
        }
        bool haveLineOfSight = true;
        Vector3 thisPos = thisTransform.position;
        Vector3 targPos = thisTarget.position;
        RaycastHit[] hits = null;
        // Casts exactly to the target's distance, using the main camera's culling mask as the
        // layer mask.
        hits = Physics.RaycastAll(thisPos, targPos - thisPos, Vector3.Distance(targPos, thisPos), Zigfrak.game.mainCamera.cullingMask);
        for (int i = 0; i < hits.Length; i++)
        {
            RaycastHit value = hits[i];
            if (thisParent != null && value.transform == thisParent)
            {
                continue;
            }
            // Hits on the parent, this transform, the target or any trigger are ignored; the first
            // other solid hit blocks sight.
            if (!value.collider.isTrigger && value.transform != thisTransform && value.transform != thisTarget)
            {
                haveLineOfSight = false;
                break;
            }
        }
        // Editor aid: cyan for a clear line, gray for a blocked one.
        Debug.DrawRay(thisTransform.position, thisTarget.position - thisTransform.position, (!haveLineOfSight) ? Color.gray : Color.cyan);
        return haveLineOfSight;
    }
    /// <summary>
    /// No shown member clears this flag or isLarge, and ResetStates leaves them set.
    /// </summary>
    public virtual void IsGunner() { isGunner = true; }
    public virtual void IsLarge() { isLarge = true; }
    public virtual Quaternion AdjustRotation(Quaternion originalRotation)
    {
        Quaternion adjustedRotation = originalRotation;
        // The strongest of the three input axes drives the horizon fade below.
        float input = Mathf.Max(Mathf.Abs(rInput), Mathf.Abs(yInput), Mathf.Abs(pInput));
        if (Options.trackHorizon && !isGunner)
        {
            Vector3 levelForward = originalRotation * Vector3.forward;
            float currentTracking = 1;
            if (Zigfrak.playerDelegate.type != UnitType.Large)
            {
                currentTracking = Zigfrak.ForwardFalloff(originalRotation, CameraController.up);
                // Input 0.05 or less aims the factor at 1, 0.3 at 0.5, and 0.55 or more at 0.
                negateFalloff = Mathf.MoveTowards(negateFalloff, 1 - Mathf.Clamp01((input - 0.05f) * 2), Time.deltaTime);
                currentTracking *= Mathf.SmoothStep(0, 1, negateFalloff);
            }
            // Blends toward a rotation with the same forward but the camera controller's up;
            // player units of type Large get full tracking.
            adjustedRotation = Quaternion.Lerp(adjustedRotation, Quaternion.LookRotation(levelForward, CameraController.up), currentTracking);
        }
        // Aim assist is skipped when off, without a target, without mouse steering, with the
        // target within 5000 units, or when the rangefinder target is past its interact
        // maxDistance with trackingDistance above 1.
        if (!Options.aimAssist || TargetAcquireUI.lowestCenterTarget == null || !CameraController.useMouseSteering || TargetAcquireUI.lowestCenterWorldDist <= 5000 || TargetAcquireUI.lowestCenterTarget == TargetAcquireUI.rangefinderTarget && TargetAcquireUI.lowestCenterInteract != null && TargetAcquireUI.lowestCenterInteract.trackingDistance > 1 && TargetAcquireUI.lowestCenterWorldDist > TargetAcquireUI.lowestCenterInteract.maxDistance)
        {
            return adjustedRotation;
        }
        float snapStrength = TargetAcquireUI.snapStrength * 2;
        float snapRadius = TargetAcquireUI.snapRadius;
        if (Zigfrak.playerDelegate.ta.lockStatus == LockStatus.Acquired && TargetAcquireUI.lowestCenterTarget == Zigfrak.playerDelegate.ta.combatTarget)
        {
            // A locked combat target doubles the rate again and widens the radius by half.
            snapStrength *= 2;
            snapRadius *= 1.5f;
        }
        // Example: radius 100, distance 50 and raw strength 1 clamp to 0.5, and SmoothStep leaves
        // 0.5; at the radius edge the amount is 0.
        float snapAmount = Mathf.SmoothStep(0, 1, TargetAcquireUI.snapStrength * Mathf.Clamp01(1 - TargetAcquireUI.lowestCenterDist / snapRadius));
        Vector3 wantDir = new Vector3();
        Vector3 lookTarget = default(Vector3);
        // A zero intercept means none was computed, so the target's own position is used.
        if (TargetAcquireUI.lowestCenterInfo.interceptPos == Vector3.zero)
        {
            lookTarget = TargetAcquireUI.lowestCenterTarget.position;
        }
        else
        {
            lookTarget = TargetAcquireUI.lowestCenterInfo.interceptPos;
        }
        wantDir = lookTarget - myTransform.position;
        if (IsVectorZero(wantDir))
        {
            return adjustedRotation;
        }
        adjustedRotation = Quaternion.RotateTowards(adjustedRotation, Quaternion.LookRotation(wantDir, myTransform.up), Time.deltaTime * snapAmount * snapStrength);
        return adjustedRotation;
    }
    public virtual void RotateFromInput(float speed)
    {
        // Rotates in local space, yaw about up, pitch about right, roll about forward; yInput 0.5
        // at speed 180 over 0.02 seconds turns 1.8 degrees.
        myTransform.Rotate((Vector3.up * yInput + Vector3.right * pInput + Vector3.forward * rInput) * speed * Time.deltaTime);
    }
}
