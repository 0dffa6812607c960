/*
 * Implements a tractor beam item that picks a target when it receives item-use and click events,
 * checks whether the item may be used, and then, on each physics step, pulls, grapples or
 * teleports that target toward its owner. OnEvent chooses the target and calls SetEngaged, which
 * runs CanUse and records the cooldown state. FixedUpdate then reads the shared target, pickup and
 * engaged fields, drives the beam visual, applies ForceForTarget to rigidbodies or hands pickups
 * to HandleCollision, and disengages when the target is lost. Awake must run first, because it
 * creates the beam and hook and subscribes to events. The unit field is only assigned in OnEvent,
 * before any SetEngaged(true) call shown here, and CanUse relies on that.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class TractorEffect : MonoBehaviour
{
    /// <summary>
    /// The item this effect belongs to: its owner is the ship doing the pulling, and its cooldown
    /// and border color follow engagement.
    /// </summary>
    public Item item;
    /// <summary>
    /// When the target is not a pickup, the pull point is distance units ahead of the owner if
    /// true, or behind it if false.
    /// </summary>
    public bool forward;
    public float distance;
    /// <summary>
    /// Serves two purposes: it is the pull magnitude beyond 50 units, and it is the grapple hook
    /// speed, since travel time is distance divided by force.
    /// </summary>
    public float force;
    /// <summary>
    /// Thing currently being pulled; null means none, and it is cleared on every disengage.
    /// </summary>
    public Transform target;
    public bool engaged;
    /// <summary>
    /// Set when the target is a Pickup; it makes ForceForTarget pull toward the owner itself and
    /// enables teleport delivery and chaining.
    /// </summary>
    Pickup pickup;
    public TractorTarget tractorTarget;
    /// <summary>
    /// When non-empty, clicks and automatic choices only accept objects with exactly this name.
    /// </summary>
    public string requireTargetName;
    public ResourceType requireResourceType;
    /// <summary>
    /// When set, FixedUpdate does nothing unless the owner is the player.
    /// </summary>
    public bool playerOnly;
    public bool cooldownOnDisengage;
    public bool disengageOnCooldown;
    /// <summary>
    /// CanUse refuses targets farther than this from the beam.
    /// </summary>
    public int maxDistance;
    [System.NonSerialized]
    public static Transform npcLootTarget;
    /// <summary>
    /// Lets a player-owned item choose targets automatically on use; clicks are then ignored.
    /// </summary>
    public bool allowAutoForPlayer;
    /// <summary>
    /// Owner's CombatUnit, fetched in OnEvent and read by CanUse and by the docking, hostile and
    /// disabled branches.
    /// </summary>
    CombatUnit unit;
    public bool unstealthOnUse;
    /// <summary>
    /// While the player is on any of these missions, the beam is forced off.
    /// </summary>
    public Mission[] disengageDuringMissions;
    public Beam beamPrefab;
    Beam beam;
    /// <summary>
    /// Radius around the main pickup in which other pickups are dragged along; zero turns chaining
    /// off.
    /// </summary>
    public float chainRadius;
    public int chainLimit;
    /// <summary>
    /// Pickups are delivered through HandleCollision after item.timeToLive seconds instead of being
    /// pulled.
    /// </summary>
    public bool teleport;
    public Transform teleportEffect;
    float teleportTime;
    public bool grapple;
    /// <summary>
    /// Empty child transform that the beam points at while grappling; it is moved from the owner
    /// toward the target.
    /// </summary>
    Transform hook;
    float grappleTime;
    float grappleTravelTime;
    public bool allowWhileDocked;
    public bool allowWhileDisabled;
    public bool ignoreLOS;
    /// <summary>
    /// When true, the player's own manual tractor must be equipped in a port before it works.
    /// </summary>
    public bool requirePortForPlayer = true;

    [System.NonSerialized]
    static string[] teleportMessages = new string[] {"Bloop","Blip","Wink","Poof","Yoink","Pop","Woot","Loot","Snag","Grab","Sloop","Shlorp","Shlunk","Snap","Crackle"};

    public TractorEffect ()
    {
        forward = true;
        distance = 1250;
        force = 1250;
        maxDistance = 50000;
    }

    public virtual void Awake () 
    {
        // The beam is parented at zero local offset, so it starts from this object.
        if (beamPrefab)
        {
            beam = Instantiate(beamPrefab, transform.position, Quaternion.identity);
            beam.transform.parent = transform;
            beam.transform.localPosition = Vector3.zero;
        }

        // These subscriptions route both event types into OnEvent.
        Zigfrak.Sub(ZigEvent.UsedItem, gameObject);
        Zigfrak.Sub(ZigEvent.ClickedPrefab, gameObject);

        if (grapple)
        {
            hook = (new GameObject("Grappling Hook")).transform;
            hook.parent = transform;
            hook.localPosition = Vector3.zero;
            hook.localRotation = Quaternion.identity;
        }
    }

	/// <summary>
	/// Checks range, docking, disabled state, stealth, line of sight and, for the player's tractor,
	/// port equipping, in that order. The first failing check returns false, and warnings are shown
	/// only for player-owned items in a port. Example: with maxDistance 50000, a target 60000 away
	/// fails the first check.
	/// </summary>
	public virtual bool CanUse()
	{
        if (Vector3.Distance(transform.position, target.position) > maxDistance)
        {
            if (item.type == ItemType.Tractor && item.owner == Zigfrak.player && item.inUseByPort != null && !allowAutoForPlayer)
            {
                Zigfrak.PlayClip(Zigfrak.game.errorSound);
                StatusConsole.Write(target.name + ": Out of tractor range (" + TargetAcquireUI.ShortNumber(maxDistance) + ")", Zigfrak.game.red);
            }
            return false;
        }
        else if (!allowWhileDocked && tractorTarget != TractorTarget.Docking && unit.dock.dockingState == DockingState.Docked)
        {
            if (item.owner == Zigfrak.player && item.inUseByPort != null)
            {
                item.IssueUsedWhileDockedWarning();
                Zigfrak.PlayClip(Zigfrak.game.errorSound);
            }
            return false;
        }
        else if (!allowWhileDisabled && unit.td.IsUnitDisabled())
        {
            if (item.owner == Zigfrak.player && item.inUseByPort != null)
                item.IssueDisabledWarning();
            return false;
        }
        else if (unit.thrust && unit.thrust.stealth && unit.thrust.stealth.engaged)
        {
            // With unstealthOnUse, stealth is not a failure: the cloak drops and the remaining
            // checks continue.
            if (unstealthOnUse)
                unit.thrust.stealth.SetEngaged(false);
            else
            {
                if (item.owner == Zigfrak.player && item.inUseByPort != null)
                    item.IssueCloakedWarning();
                // Unlike the other failing checks, this one also switches the beam off.
                SetEngaged(false);
                return false;
            }
        }
        if (!ignoreLOS && !Guidance.HaveLineOfSight (item.owner, target, null))
        {
            if (item.owner == Zigfrak.player && item.inUseByPort != null)
            {
                StatusConsole.Write("Missing line of sight to " + target.name, Zigfrak.game.red);
                Zigfrak.PlayClip(Zigfrak.game.errorSound);
            }
            return false;
        }

        // The player's manual tractor must sit in a port: if the tractor port is empty, the item
        // is equipped there automatically; otherwise the player is prompted, and use fails while
        // the item is still unequipped.
        if (item.type == ItemType.Tractor && item.owner == Zigfrak.player 
            && !allowAutoForPlayer && requirePortForPlayer)
        {
            if (item.inUseByPort == null 
                && Zigfrak.playerUnit.tractorPort.item == null)
                item.ownerInventory.EquipInPort(item, Zigfrak.playerUnit.tractorPort.transform);
            else
                InventoryUI.ShouldPromptToEquipItem(item);
            if (item.inUseByPort == null)
                return false;
        }
		return true;
	}

    /// <summary>
    /// Engaging needs a target and a passing CanUse; it then resets the beam start time, last-used
    /// time and the teleport and grapple timers, and throws EngagedTractor. Any other case clears
    /// target and pickup and either starts or clears the cooldown. engaged takes the requested
    /// value in both cases.
    /// </summary>
    public virtual void SetEngaged (bool @bool)
    {
        if (!Zigfrak.game)
            return;

        if (@bool && target && CanUse())
        {
            beam.UpdateStartTime(item.Cooldown());
            item.SetLastUsedTime();
            teleportTime = 0;
            grappleTime = 0;
            if (hook)
            {
                // Hook flight time in seconds at speed force; for example, 2500 units at force
                // 1250 gives 2.
                grappleTravelTime = Vector3.Distance(transform.position, target.position) / force;
                hook.localPosition = Vector3.zero;
                hook.localRotation = Quaternion.identity;
            }
            if (item.owner == Zigfrak.player)
            {
                Zigfrak.PlayClip(Zigfrak.game.mouseDownBeep);
                item.borderColor = Zigfrak.game.yellow;
            }
            Zigfrak.Throw(ZigEvent.EngagedTractor, item.gameObject, target.gameObject);
        }
        else
        {
            target = null;
            pickup = null;
            if (cooldownOnDisengage)
                item.SetLastUsedTime();
            else
                item.ClearLastUsedTime();
            item.borderColor = Color.white;
        }
        engaged = @bool;
    }

    /// <summary>
    /// Handles only ClickedPrefab and UsedItem. Targets are tried in a fixed order: a clicked
    /// pickup, a clicked interactable, then (on item use only) a pickup by name, resource type or
    /// at random, the docking port, the combat target, and finally a disabled target. The first
    /// branch that applies engages or disengages and returns.
    /// </summary>
    public virtual void OnEvent (RegistrarEvent @event)
    {
        if (!item || !item.owner) return;
        if (!item.InRequiredArea()) return;
        if (!@event.obj1) return;
        if (@event.eventName == ZigEvent.SharedCooldown) return;

        // While the player is on any listed mission, the beam is forced off and the cooldown
        // starts, whatever the event.
        if (disengageDuringMissions != null && disengageDuringMissions.Length > 0)
            foreach (Mission mission in disengageDuringMissions)
            {
                if (mission == null)
                    continue;
                if (!Inventory.IsPlayerOnMission(mission))
                    continue;
                if (target != null)
                    target = null;
                if (beam.target != null)
                    beam.target = null;
                engaged = false;
                item.SetLastUsedTime();
                return;
            }

        Transform targetCandidate = null;

        switch (@event.eventName)
        {
            case ZigEvent.ClickedPrefab:
                // Clicks only steer player-owned items that are not in automatic mode.
                if (item.owner != Zigfrak.player)
                    return;
                if (allowAutoForPlayer)
                    return;
                // A teleport in progress cannot be retargeted.
                if (teleport && engaged)
                    return;
                targetCandidate = @event.obj1.transform;
                if (!string.IsNullOrEmpty(requireTargetName) && requireTargetName != string.Empty 
                    && requireTargetName != targetCandidate.name)
                    return;
                break;

            case ZigEvent.UsedItem:
                // Item use counts only when the used item is this object.
                if (!(@event.obj1.transform == this.transform))
                    return;
                if (teleport && engaged)
                    return;
                break;

            default:
                return;
        }


        // Clicking the current target again, or using the item while engaged, toggles the beam off
        // with an error sound for the player.
        if (engaged && !teleport)
            if (targetCandidate == target || @event.obj1.transform == this.transform)
            {
                SetEngaged(false);
                if (item.owner == Zigfrak.player)
                    Zigfrak.PlayClip(Zigfrak.game.errorSound);
                return;
            }

        // Must be set before SetEngaged, because CanUse reads unit.
        unit = item.owner.GetComponent<CombatUnit>();

        // Pickup branch: a clicked tractorable pickup becomes both pickup and target, while a
        // non-tractorable one disengages.
        if (targetCandidate)
        if (tractorTarget == TractorTarget.None || tractorTarget == TractorTarget.Pickup || tractorTarget == TractorTarget.Resource)
        {
            Pickup clickedPickup = @event.obj1.GetComponent<Pickup>();
            if (clickedPickup)
            {
                if (clickedPickup.tractorable)
                {
                    pickup = clickedPickup;
                    target = targetCandidate;
                    SetEngaged(true);
                }
                else
                    SetEngaged(false);
                return;
            }
        }

        if (targetCandidate)
        if (tractorTarget == TractorTarget.None || tractorTarget == TractorTarget.Interact)
        {
            Interactable interactable = targetCandidate.GetComponent<Interactable>();
            if (interactable)
            {
                target = targetCandidate;
                SetEngaged(true);
                return;
            }
        }

        // The remaining branches run only when the item is used while idle.
        if (engaged || @event.eventName != ZigEvent.UsedItem)
            return;
        // Automatic pickup search applies to NPC owners or to player items in automatic mode; the
        // player's manual tractor falls through to the docking and combat branches.
        if (item.owner != Zigfrak.player || allowAutoForPlayer)
        if (tractorTarget == TractorTarget.None || tractorTarget == TractorTarget.Pickup || tractorTarget == TractorTarget.Resource)
        {
            if (!string.IsNullOrEmpty(requireTargetName) && requireTargetName != string.Empty)
            {
                // A required name takes priority over a resource type, which takes priority over a
                // random pickup; a failed named or typed search disengages and clears the
                // cooldown.
                pickup = GetPickupByName(requireTargetName);
                if (!pickup)
                {
                    SetEngaged(false);
                    item.ClearLastUsedTime();
                    return;
                }
            }
            else
            if (requireResourceType != ResourceType.None)
            {
                pickup = GetPickupByResourceType();
                if (!pickup)
                {
                    SetEngaged(false);
                    item.ClearLastUsedTime();
                    return;
                }
            }
            else
                pickup = RandomPickup();
            if (pickup)
            {
                // Resource-only tractors reject a non-resource or wrong-typed pickup, which the
                // random pick can return.
                if (tractorTarget == TractorTarget.Resource)
                {
                    if (pickup.item.type != ItemType.Resource)
                    {
                        SetEngaged(false);
                        return;
                    }
                    else if (requireResourceType != ResourceType.None && pickup.item.resourceType != requireResourceType)
                    {
                        SetEngaged(false);
                        return;
                    }
                }
                target = pickup.transform;
                SetEngaged(true);
            }
            else
                SetEngaged(false);
            return;
        }

        if (tractorTarget == TractorTarget.None || tractorTarget == TractorTarget.Docking)
        if (unit.dock.dockingState == DockingState.Docking && unit.dock.targetDock)
        if (string.IsNullOrEmpty(requireTargetName) || requireTargetName == string.Empty || requireTargetName == unit.dock.targetDock.name)
        {
            target = unit.dock.targetDock.transform;
            SetEngaged(true);
            return;
        }

        if (tractorTarget == TractorTarget.None || tractorTarget == TractorTarget.Hostile)
        if (unit.ta.combatTarget)
        if (string.IsNullOrEmpty(requireTargetName) || requireTargetName == string.Empty || requireTargetName == unit.ta.combatTarget.name)
        {
            target = unit.ta.combatTarget;
            SetEngaged(true);
            return;
        }

        if (tractorTarget == TractorTarget.None || tractorTarget == TractorTarget.Disabled)
        if (unit.ta.target)
        if (string.IsNullOrEmpty(requireTargetName) || requireTargetName == string.Empty || requireTargetName == unit.ta.target.name)
        {
            // Only a disabled unit can be towed; otherwise the player is told and the beam stays
            // off.
            CombatUnit targetUnit = unit.ta.target.GetComponent<CombatUnit>();
            if (targetUnit && targetUnit.td.IsUnitDisabled())
            {
                target = unit.ta.target;
                SetEngaged(true);
            }
            else
            {
                if (item.owner == Zigfrak.player)
                    StatusConsole.Write(unit.ta.target.name + " can't be towed right now.");
                SetEngaged(false);
            }
        }
    }

    public virtual void Disengage()
    {
        target = null;
        SetEngaged(false);
    }

    /// <summary>
    /// Draws a single entry from TargetAcquire.pickups and returns null, without retrying, if that
    /// entry has no item, is a debuff, is not tractorable, or is mission loot that an NPC may not
    /// take. Mission loot is refused only when its item also disallows NPC tractoring.
    /// </summary>
    public virtual Pickup RandomPickup()
    {
        int length = TargetAcquire.pickups.Count;
        if (length == 0)
            return null;
        int index = UnityEngine.Random.Range(0, length);
        Pickup result = TargetAcquire.pickups[index];

        if (!result.item || result.item.isDebuff)
            return null;

        if (!result.item.allowNpcTractor)
        if (result.isLootForMission || result.item.involvesMission)
            if (item.owner != Zigfrak.player)
                return null;

        return result.tractorable ? result : null;
    }

    /// <summary>
    /// Returns the first active pickup in TargetAcquire.pickups whose name matches exactly, or null
    /// if there is none.
    /// </summary>
    public virtual Pickup GetPickupByName(string pickupName)
    {
        List<Pickup> candidates = new List<Pickup>();
        foreach (Pickup p in TargetAcquire.pickups)
        {
            if (p == null || !p.gameObject.activeInHierarchy)
                continue;
            if (p.name != pickupName)
                continue;
            candidates.Add(p);
            break;
        }
        if (candidates.Count == 0)
            return null;
        Pickup result = candidates[UnityEngine.Random.Range(0, candidates.Count)];
        candidates.Clear();
        candidates = null;
        return result;
    }

    /// <summary>
    /// Returns the first active resource pickup whose type equals requireResourceType, or null if
    /// there is none.
    /// </summary>
    public virtual Pickup GetPickupByResourceType()
    {
        Pickup result = null;
        foreach (Pickup p in TargetAcquire.pickups)
        {
            if (p == null || !p.gameObject.activeInHierarchy || !p.item)
                continue;
            if (p.item.type != ItemType.Resource)
                continue;
            if (p.item.resourceType != requireResourceType)
                continue;
            result = p;
            break;
        }
        return result;
    }

	/// <summary>
	/// Each physics step handles, in order: the mission cut-off, beam visuals, the cooldown
	/// cut-off, hook motion, loss of target, then either pulling or teleport timing, chaining, and
	/// teleport delivery.
	/// </summary>
	public virtual void FixedUpdate ()
	{
        if (!item.owner)
        {
            return;
        }
        if (playerOnly && (item.owner != Zigfrak.player))
            return;

        // Disengaging tractor due to mission.

        if (disengageDuringMissions != null && disengageDuringMissions.Length > 0)
            foreach (Mission mission in disengageDuringMissions)
            {
                if (mission == null)
                    continue;
                if (!Inventory.IsPlayerOnMission(mission))
                    continue;
                if (target != null)
                    target = null;
                if (beam.target != null)
                    beam.target = null;
                engaged = false;
                item.SetLastUsedTime();
                return;
            }

        // A grapple beam points at the hook rather than the target, so the visual follows the
        // hook's flight.
        if (grapple)
        {
            if (target)
            {
                if (beam.target != hook)
                    beam.target = hook;
            }
            else
                beam.target = null;
        }
        else if (beam.target != target)
            beam.target = target;

        // With disengageOnCooldown, the target is dropped once the cooldown ends, and the check
        // below then disengages.
        if (target && target.gameObject.activeInHierarchy)
            if (disengageOnCooldown)
                if (item.IsCooldownOver())
                    target = null;

        if (grapple && target)
        {
            grappleTime += Time.deltaTime;
            // Fraction of the flight completed: 0.5 s into a 2 s flight puts the hook a quarter of
            // the way, and a zero travel time jumps straight to the target. shapeMultiplier stays
            // 0 during flight, then rises to 1 over the next second.
            float lerp = grappleTravelTime != 0 ? Mathf.Clamp01(grappleTime / grappleTravelTime) : 1;
            hook.position = Vector3.Lerp(transform.position, target.position, lerp);
            beam.shapeMultiplier = Mathf.Clamp01(grappleTime - grappleTravelTime);
        }

        // A destroyed or deactivated target ends engagement.
        if (engaged)
        if (!target || !target.gameObject.activeInHierarchy)
        {
            SetEngaged(false);
            return;
        }

        if (!engaged)
            return;
        List<Pickup> teleportPickups = null;
        Vector3 force = Vector3.zero;

        // Nothing is pulled until the hook arrives.
        if (grapple && grappleTime < grappleTravelTime)
            return;
        // Teleport queues the main pickup once teleportTime reaches the item's timeToLive; until
        // then, nothing is pulled.
        if (teleport && pickup != null)
        {
            teleportTime += Time.deltaTime;
            if (teleportTime >= item.timeToLive)
            {
                teleportPickups = new List<Pickup>();
                teleportPickups.Add(pickup);
            }
        }
        else
        {
            // The force is multiplied by mass, so every body gets the same acceleration. A zero
            // force means the target is inside the stop distance, and chaining is also skipped
            // that step.
            force = ForceForTarget(target);
            if (force == Vector3.zero)
                return;
            target.GetComponent<Rigidbody>().AddForce(force * target.GetComponent<Rigidbody>().mass);
        }
        if (pickup && chainRadius != 0)
        {
            beam.extraTargets.Clear();
            // Gathers other pickups around the target, up to chainLimit when it is non-zero, using
            // the camera's culling mask as the layer filter. In teleport mode they are added only
            // on the delivery step; otherwise each gets its own pull.
            Collider[] colliders = Physics.OverlapSphere(target.position, chainRadius, Zigfrak.game.mainCamera.cullingMask);
            int cCount = 0;
            foreach (Collider c in colliders)
            {
                if (c.transform == target.transform)
                    continue;
                Pickup p = c.GetComponent<Pickup>();
                if (p == null)
                    continue;
                if (teleport)
                {
                    if (teleportPickups != null)
                        teleportPickups.Add(p);
                }
                else
                {
                    force = ForceForTarget(c.transform);
                    c.GetComponent<Rigidbody>().AddForce(force * c.GetComponent<Rigidbody>().mass);
                }
                beam.extraTargets.Add(c.transform);
                cCount++;
                if (chainLimit != 0 && cCount == chainLimit)
                    break;
            }
        }

        if (teleportPickups != null)
        {
            foreach (Pickup t in teleportPickups)
            {
                if (teleportEffect != null)
                {
                    // The effect faces away from the owner and is recycled after 0.95 s.
                    Transform effect = Recycler.Activate(teleportEffect, t.transform.position, Quaternion.LookRotation(t.transform.position-transform.position));
                    Recycler.Deactivate(effect.gameObject, 0.95f);
                    // About one delivery in eight shows a random message.
                    if (Random.value < 0.125f)
                    {
                        CombatConsole.Write(teleportMessages[Random.Range(0, teleportMessages.Length)], Color.yellow, t.transform, "Lesser Hit");                        
                    }                        
                }
                // Each queued pickup is handed to HandleCollision with the owner's transform; once
                // all are handled, the beam disengages.
                t.HandleCollision(item.owner.transform);
            }
            teleportPickups.Clear();
            teleportPickups = null;
            SetEngaged(false);
        }

    }

    /// <summary>
    /// Aims at a point one second ahead along the owner's velocity, plus a forward or backward
    /// offset of distance for non-pickups, and subtracts the target's own velocity so the pull
    /// corrects for both motions. Returns zero inside the stop distance, which is 125, or 2500 for
    /// docking tractors.
    /// </summary>
    public virtual Vector3 ForceForTarget(Transform t)
    {
        Vector3 relativeForward = Vector3.zero;
        if (!pickup)
        {
            relativeForward = item.owner.forward * distance;
            if (!forward)
                relativeForward *= -1;
        }
        Vector3 sp = transform.position + item.owner.GetComponent<Rigidbody>().velocity + relativeForward;
        float dist = Vector3.Distance(sp, t.position);
        int stopDist = 125;
        if (tractorTarget == TractorTarget.Docking)
            stopDist = 2500;
        if (dist < stopDist)
            return Vector3.zero;
        Vector3 force = sp - (t.position + t.GetComponent<Rigidbody>().velocity);
        force.Normalize();
        // Beyond 50 units the magnitude is this.force, but pickups within 5000 use the distance
        // itself, so they slow as they close in. Example: a pickup 3000 away gets 3000, while one
        // 8000 away gets force.
        float clampedForce = dist >= 50 ? this.force : dist;
        if (pickup)
            if (dist <= 5000)
                clampedForce = dist;
        force *= clampedForce;
        return force;
    }
}
