/*
 * Drives a beam item through the states None, Engaging and Engaged. OnEvent handles three events.
 * UsedItem chooses and checks a target and sets Engaging. ClickedPrefab, with engageOnClick,
 * throws a delayed UsedItem for a mineable or hated target. DestroyedTarget clears the cooldown
 * when the last target dies. In Engaging, LateUpdate computes and caps damage once, gathers chain
 * targets near the target, applies damageEffect to each with decaying strength and refreshes the
 * player's cooldown effect. It then stays in Engaged until nextTick. While the player is on a
 * listed mission, that mission overrides both methods.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;
using Object = UnityEngine.Object;

[Serializable]
public class MiningLaserEffect : MonoBehaviour
{
    public Item item;   
    public Transform target;
    /// <summary>
    /// Keeps the last accepted target after target is cleared, so a later DestroyedTarget event can
    /// still be matched against it.
    /// </summary>
    private Transform lastTarget;
    public string requireTargetName;
    public bool targetFriendlies;
    public bool playerOnly;
    public Item damageEffect;
    /// <summary>
    /// Time at which Engaged ends: set in Engaging to the current time plus the effect's time to
    /// live, and set to zero by ClearCooldown.
    /// </summary>
    private float nextTick;
    /// <summary>
    /// Flat damage per engagement, or a multiplier on the target's maximum health or shield when
    /// damageAmountIsPercent is set and damageEffect carries DamageOverTime; 0.1 against 2000 max
    /// health gives 200.
    /// </summary>
    public float damageAmount = 1250;
    public bool damageAmountIsPercent;
    public LaserState state;
    public int maxDistance = 42500;
    private DamageOverTime dot;
    public bool resetOnDestroy = true;
    public Transform overrideTarget;
    public bool engageOnClick;
    public Mission[] disengageDuringMissions;
    public Beam beamPrefab;
    private Beam beam;
    private Item cooldownEffect;
    private string cooldownEffectName;
    /// <summary>
    /// Zero disables this cap; shots owned by the player meet a fixed 5000 cap first.
    /// </summary>
    public float damageCap;
    public float chainRadius;
    /// <summary>
    /// Maximum number of extra chained targets; zero means no limit unless a skill adds to it.
    /// </summary>
    public int chainLimit;
    /// <summary>
    /// Damage multiplier after each chained hit: 1000 becomes 750, then 562, and so on.
    /// </summary>
    public float chainEfficiency = 0.75f;
    private List<Transform> chain = new List<Transform>();
    /// <summary>
    /// Shared throttle for the distance and line-of-sight warnings, allowing at most one every 30
    /// seconds.
    /// </summary>
    private float nextWarningTime;
		
    public bool isMiningLaser;
    public DamageType damageType = DamageType.None;
	
    /// <summary>
    /// Creates the beam as a child at zero local offset and subscribes to the events OnEvent
    /// handles. damageEffect must be set, and dot stays null when it has no DamageOverTime.
    /// </summary>
    public virtual void Awake()
    {
        if (beamPrefab)
        {
            beam = (Beam) Instantiate(beamPrefab, transform.position, Quaternion.identity);
            beam.transform.parent = transform;
            beam.transform.localPosition = Vector3.zero;
        }
        Zigfrak.Sub(ZigEvent.UsedItem, gameObject);
        Zigfrak.Sub(ZigEvent.ClickedPrefab, gameObject);
        Zigfrak.Sub(ZigEvent.DestroyedTarget, gameObject);
        dot = damageEffect.GetComponent<DamageOverTime>();
    }
    
    public virtual void Start()
    {
        cooldownEffectName = "Cooldown: " + name;
    }

    public virtual void OnEvent(RegistrarEvent @event)
    {
        if (!item.owner || !@event.obj1) return;
        if (@event.eventName == ZigEvent.SharedCooldown) return;
        // While the player is on any listed mission, every event is swallowed: the target and beam
        // target are dropped and the item is marked as used.
        if (disengageDuringMissions != null && disengageDuringMissions.Length > 0)
        {
            foreach (Mission disengageDuringMission in disengageDuringMissions)
            {
                if (disengageDuringMission == null) continue;
                if (!Inventory.IsPlayerOnMission(disengageDuringMission)) continue;
                if (target) target = null;
                if (beam.target) beam.target = null;
                item.SetLastUsedTime();
                return;
            }
        }
        
        // Click engagement applies only to the player's own laser, and never while an engagement
        // is still running.
        if (engageOnClick && state != LaserState.Engaged && @event.eventName == ZigEvent.ClickedPrefab && item.owner == Zigfrak.player)
        {
            TakeDamage td = @event.obj1.GetComponent<TakeDamage>();
            // Needs a DamageOverTime effect and a target that is either mineable or of a faction
            // the player hates.
            if (isMiningLaser && dot != null && td != null && td.ta != null && (td.mineable || Zigfrak.playerTA.ReputationForFaction(td.ta.faction) == Reputation.Hated))
            {
                if (item.inUseByPort != null) TargetAcquireUI.clickedMiningTarget = false;
                // Reaches OnEvent later as a UsedItem on this object, so targeting runs through
                // the UsedItem branch below.
                Zigfrak.ThrowDelayed(ZigEvent.UsedItem, gameObject, null);
            }
        }
        else if (resetOnDestroy && lastTarget && @event.eventName == ZigEvent.DestroyedTarget && @event.obj1 == item.owner.gameObject && @event.obj2 == lastTarget.gameObject)
        {
            ClearCooldown();
        }
        else if (@event.eventName == ZigEvent.UsedItem)
        {
            GameObject obj = @event.obj1;
            if (obj != gameObject) return;
            if (state == LaserState.Engaged) return;
            CombatUnit owner = item.ownerInventory.combatUnit;
            if (owner.transform == Zigfrak.player)
            {
                // For the player, a drill goes into an empty drill port on its own, otherwise the
                // player is prompted; use stops if the item is still not in a port. Disruptors
                // follow the same rule.
                if (item.type == ItemType.Drill)
                {
                    if (item.inUseByPort == null && Zigfrak.playerUnit.drillPort.item == null)
                        owner.inventory.EquipInPort(item, owner.drillPort.transform);
                    else
                        InventoryUI.ShouldPromptToEquipItem(item);
                    if (item.inUseByPort == null) return;
                }
                else if (item.type == ItemType.Disruptor)
                {
                    if (item.inUseByPort == null && Zigfrak.playerUnit.disruptorPort.item == null)
                        owner.inventory.EquipInPort(item, owner.disruptorPort.transform);
                    else
                        InventoryUI.ShouldPromptToEquipItem(item);
                    if (item.inUseByPort == null) return;
                }
            }
            
            if (owner.autopilot)
            {
                // An owner that is docking or docked cannot fire; clearing the last-used time
                // keeps the item off cooldown.
                if (owner.autopilot.behavior == AutopilotBehavior.Docking || owner.dock.dockingState == DockingState.Docked)
                {
                    if (owner.transform == Zigfrak.player)
                        if (item.inUseByPort != null) item.IssueUsedWhileDockedWarning();
                    item.ClearLastUsedTime();
                    return;
                }
            }
            // A disabled or cloaked owner cannot fire either. Only the player gets a warning, and
            // only when the item is in a port.
            if (owner.td.IsUnitDisabled())
            {
                if (owner.transform == Zigfrak.player)
                    if (item.inUseByPort != null) item.IssueDisabledWarning();
                item.ClearLastUsedTime();
            }
            else if (owner.thrust != null && owner.thrust.stealth != null && owner.thrust.stealth.engaged)
            {
                if (item.owner == Zigfrak.player)
                    if (item.inUseByPort != null) item.IssueCloakedWarning();
                item.ClearLastUsedTime();
            }
            else
            {
                if (overrideTarget)
                {
                    target = overrideTarget;
                    lastTarget = target;
                }
                else
                {
                    if (!owner.ta.target)
                    {	
                        item.ClearLastUsedTime();
                        return;
                    }
					
                    Transform ttgt = null;
                    TakeDamage td = owner.ta.target.GetComponent<TakeDamage>();
                    if (!td)
                    {
                        item.ClearLastUsedTime();
                        return;
                    }
					
                    // For a mining laser, a mineable target is taken first, whatever its faction.
                    if (owner.ta.target && td.mineable && isMiningLaser)
                        ttgt = owner.ta.target;

                    if (!ttgt)
                    {
                        // With targetFriendlies, the selected target is used when the owner does
                        // not hate its faction, and the combat target is never considered.
                        // Otherwise the combat target is used, for the player only after the lock
                        // is acquired.
                        if (targetFriendlies && owner.ta.target)
                        {
                            TargetAcquire ta = owner.ta.target.GetComponent<TargetAcquire>();
                            if (ta && owner.ta.ReputationForFaction(ta.faction) != Reputation.Hated)
                                ttgt = owner.ta.target;
                        }
                        else if (owner.ta.combatTarget)
                        {
                            if (owner.transform == Zigfrak.player)
                            {
                                if (owner.ta.lockStatus == LockStatus.Acquired)
                                    ttgt = owner.ta.combatTarget;
                            }
                            else
                                ttgt = owner.ta.combatTarget;
                        }
                    }
					
                    if (ttgt)
                        if (requireTargetName == string.Empty || requireTargetName == ttgt.name)
                        {
                            target = ttgt;
                            lastTarget = target;
                        }
                }
                if (target)
                {
                    // Range and line of sight are checked on the final target. Failing either
                    // drops it and, for the player, prints a throttled warning.
                    if (Vector3.Distance(transform.position, target.position) > maxDistance)
                    {
                        if (owner.transform == Zigfrak.player)
                            if (Time.time > nextWarningTime)
                            {
                                StatusConsole.Write(target.name + " is too far away (>" + TargetAcquireUI.ShortNumber(maxDistance) + ")", Zigfrak.game.red);
                                nextWarningTime = Time.time + 30f;
                            }
                        target = null;
                    }
                    else if (!Guidance.HaveLineOfSight(item.owner, target, null))
                    {
                        if (owner.transform == Zigfrak.player)
                            if (Time.time > nextWarningTime)
                            {
                                StatusConsole.Write("Missing line of sight to " + target.name, Zigfrak.game.red);
                                nextWarningTime = Time.time + 30f;
                            }
                        target = null;
                    }
                }
                if (target)
                {
                    item.SetLastUsedTime();
                    state = LaserState.Engaging;
                }
                else
                {
                    item.ClearLastUsedTime();
                    state = LaserState.None;
                }
            }
        }
    }
    
    /// <summary>
    /// Clears only the target; on its next pass LateUpdate returns the state to None.
    /// </summary>
    public virtual void Disengage()
    {
        target = null;
    }
    
    public virtual void LateUpdate()
    {
        float cd = item.CooldownRemaining();
        // The same mission override as in OnEvent, which here also forces the state back to None.
        if (disengageDuringMissions != null && disengageDuringMissions.Length > 0)
        {
            foreach (Mission disengageDuringMission in disengageDuringMissions)
            {
                if (disengageDuringMission == null) continue;
                if (!Inventory.IsPlayerOnMission(disengageDuringMission)) continue;
                if (target) target = null;
                if (beam.target) beam.target = null;
                state = LaserState.None;
                item.SetLastUsedTime();
                return;
            }
        }
        switch (state)
        {
            case LaserState.None:
                if (target) target = null;
                if (beam.target) beam.target = null;
                break;
            case LaserState.Engaging:
                // Points the beam at the target; a missing or inactive target ends the engagement
                // with no damage.
                if (beam.target != target) beam.target = target;
                if (!target || !target.gameObject.activeInHierarchy)
                {
                    state = LaserState.None;
                    break;
                }
                TakeDamage combat = item.ownerInventory.combatUnit.td;
                TakeDamage td = target.GetComponent<TakeDamage>();
                float dmg;
                if (dot && damageAmountIsPercent)
                {
                    DamageScope scope;
                    // The owner's combat unit may change the effect's damage scope before the base
                    // is chosen; 0.05 against 1000 health plus 600 shield in the default case
                    // gives 80.
                    if (combat != null) scope = combat.ScopeModifier(dot.damageScope);
                    else scope = dot.damageScope;
                    switch (scope)
                    {
                        case DamageScope.Health: dmg = (td.maxHealth * damageAmount); break;
                        case DamageScope.Shield: dmg = (td.maxShield * damageAmount); break;
                        default: dmg = ((td.maxHealth + td.maxShield) * damageAmount); break;
                    }
                }
                else dmg = damageAmount;
                // A player's shot over 5000 is cut to 5000 without checking damageCap. Every other
                // case, including player shots up to 5000, is clamped by a nonzero damageCap.
                if (item.owner == Zigfrak.player && dmg > 5000) dmg = 5000;
                else if (damageCap != 0 && dmg > damageCap) dmg = damageCap;
                // Negative damage acts as healing; the state is reset and the step stops only
                // when the target is already full on both health and shield.
                if (dmg < 0 && td.health == td.maxHealth && td.shield == td.maxShield)
                {
                    if (item.owner == Zigfrak.player)
                    {
						StatusConsole.Write("Target is already at full health.");
                        item.ClearLastUsedTime();
                    }
                    state = LaserState.None;
                    break;
                }
                // The chain is rebuilt on each engagement, with the primary target always first.
                chain.Clear();
                beam.extraTargets.Clear();
                chain.Add(target);
                int l = chainLimit;
                // The skill adds four links, so a chainLimit of 0 becomes a limit of 4 rather than
                // no limit.
                if (item.ownerInventory.combatUnit.HasSkillSlot(SkillType.Electrocutioner, SkillSlot.Tier1_2)) l += 4;
                if (chainRadius != 0)
                {
                    // Gathers colliders around the target on the main camera's visible layers,
                    // skipping the target and the owner, until l extras are added or, when l is
                    // zero, all of them.
                    Collider[] cols = Physics.OverlapSphere(target.position, chainRadius, Zigfrak.game.mainCamera.cullingMask);
                    int nr = 0;
                    foreach (Collider col in cols)
                    {
                        if (col.transform == target || col.transform == item.owner) continue;
                        chain.Add(col.transform);
                        nr++;
                        if (l != 0 && nr == l) break;
                    }
                }
                float ttl = item.timeToLive;
                // Mining multiplies damage by 20 after capping and makes the effect last 2.5 times
                // as long, so a capped 5000 becomes 100000 and a 4 second effect lasts 10.
                if (td.mineable && isMiningLaser)
                {
                    dmg *= 20;
                    ttl *= 2.5f;
                }
                nextTick = Time.time + ttl;
                TargetAcquire ta = item.ownerInventory.combatUnit.ta;
                ta.combatTimer = Time.time;
                combat.SetLastShotFired();
                // A chained target takes damage only when the player's reputation toward its
                // faction equals the reputation toward the primary target's faction.
                Reputation repl = Zigfrak.playerTA.ReputationForFaction(td.ta.faction);
                float d = dmg;
                foreach (Transform chainingTo in chain)
                {
                    if (chainingTo == null || !chainingTo.gameObject.activeInHierarchy) continue;
                    TakeDamage chainingTD = target == chainingTo ? td : chainingTo.GetComponent<TakeDamage>();
                    if (chainingTD == null || chainingTD.ta == null) continue;
                    if (target != chainingTo && Zigfrak.playerTA.ReputationForFaction(chainingTD.ta.faction) != repl) continue;
                    Inventory toInventory = chainingTo.GetComponent<Inventory>();
                    Item effect = null;
                    // Targets with an inventory get the effect with the configured damage type;
                    // others get it on their transform.
                    if (toInventory != null)
                        effect = damageEffect.ApplyEffect(toInventory, ttl, damageType);
                    else
                    {
                        effect = damageEffect.ApplyEffect(chainingTo, ttl);
                    }
                    if (effect != null)
                    {
                        // Each applied effect carries the current truncated damage and adds hate
                        // toward the owner. d decays only after a successful application, and the
                        // chain stops once d falls below 1.
                        effect.SetEffectInfo((int) d, combat, chainingTD);
                        TakeDamage.AddHateFromSource(chainingTD.ta, item.ownerInventory.combatUnit.ta, combat, combat.transform, 1);
                        beam.extraTargets.Add(chainingTo.transform);
                        beam.UpdateStartTime(ttl);
                        if (target != chainingTo)
                            CombatConsole.Write("Chain!", Color.white, chainingTo.transform, "Lesser Hit");
                        d *= chainEfficiency;
                        if ((int)d < 1) break;
                    }
                }
                if (item.owner == Zigfrak.player)
                {
                    // The player's cooldown indicator is reused while it is still active and named
                    // for this laser. Otherwise a new one is made, with a description that depends
                    // on resetOnDestroy.
                    if (cooldownEffect == null || !cooldownEffect.gameObject.activeInHierarchy || cooldownEffect.name != cooldownEffectName)
                    {
                        cooldownEffect = Zigfrak.game.genericEffect.ApplyEffect(Zigfrak.playerInventory, item.CooldownRemaining(), cooldownEffectName);
                        if (resetOnDestroy) cooldownEffect.description = "Destroying «" + target.name + "» will clear this cooldown.";
                        else cooldownEffect.description = string.Empty;
                    }
                    cooldownEffect.timeToLive = item.CooldownRemaining();
                    cooldownEffect.isDebuff = true;
                    cooldownEffect.image = item.image;
                }
                state = LaserState.Engaged;
                break;
            case LaserState.Engaged:
                // Once the effect time has passed, the target and beam are cleared, which sends
                // the state back to None below.
                if (Time.time > nextTick)
                {
                    target = null;
                    beam.target = null;
                    beam.extraTargets.Clear();
                }
                if (!target || !target.gameObject.activeInHierarchy) state = LaserState.None;
                break;
        }
    }
    
    /// <summary>
    /// Setting nextTick to zero ends an Engaged state on the next LateUpdate, and the player's
    /// cooldown indicator is removed from the inventory and recycled.
    /// </summary>
    public virtual void ClearCooldown()
    {
        nextTick = 0;
        item.ClearLastUsedTime();
        if (cooldownEffect != null && cooldownEffect.gameObject.activeInHierarchy && cooldownEffect.name == cooldownEffectName)
        {
            Zigfrak.playerInventory.RemoveItem(cooldownEffect);
            cooldownEffect.Recycle();
            cooldownEffect = null;
        }
    }
}
