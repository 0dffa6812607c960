/*
 * Runs per-unit target selection: it picks a selected target, a hostile combat target, and that
 * target's own combat target, using faction reputation and rules for dummies, imposters, stations,
 * projectiles and docking. OnEnable starts SlowUpdate, which repeatedly runs _SlowUpdate. Each
 * pass tracks entering and leaving combat, sets the player's shared alert status, prunes the
 * static registries, and drops a target that is no longer valid. On timers it rebuilds the hate
 * order (RefreshHateList) and then the sorted target order (RefreshTargetList, then
 * RefreshSmartTargetList for the Smart preference), and auto-acquires from them. Player clicks and
 * target cycling go through TakePlayerInput and NextTarget, and both end in SetTarget.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Boo.Lang.Runtime;
using UnityEngine;

/// <summary>
/// Per-object targeting state. Instances share the static registries, the faction tables, the alert
/// status and the timers that pace shared work.
/// </summary>
[Serializable]
public class TargetAcquire : MonoBehaviour
{
    /// <summary>
    /// Selected transform. It may be friendly or neutral; combatTarget holds whatever this unit
    /// actually fights.
    /// </summary>
    public Transform target;
    /// <summary>
    /// Set by _SetTarget to the selected target's own combatTarget at the moment of selection, and
    /// not updated afterwards.
    /// </summary>
    public Transform targetOfTarget;
    public Faction faction;
    /// <summary>
    /// When false, _SetTarget, ShouldSkipTarget and the refreshes of other units reject this object
    /// as a target.
    /// </summary>
    public bool targetable = true;
    /// <summary>
    /// Value captured in Awake so that ResetStates can restore targetable, the same way as the
    /// other was* fields.
    /// </summary>
    private bool wasTargetable;
    /// <summary>
    /// When true, _SlowUpdate picks targets on its own every 1–2 seconds. It is forced off for the
    /// player, and for stations it follows whether Mission.scenario is set.
    /// </summary>
    public bool autoAcquire = true;
    /// <summary>
    /// Lets auto-acquire switch to an earlier entry of targetOrder even while a target is held. It
    /// also stops NextTarget from returning early when auto-acquiring.
    /// </summary>
    public bool shortAttentionSpan;
    /// <summary>
    /// When set, NextTarget copies the targets of td.dealer's TargetAcquire instead of choosing its
    /// own. It clears itself when the dealer is this transform, is missing, or is inactive.
    /// </summary>
    public bool useDealerTarget;
    /// <summary>
    /// Hostile transform this unit engages. It is either the selected target or, when assisting,
    /// the selected target's combat target.
    /// </summary>
    public Transform combatTarget;
    /// <summary>
    /// Chooses the sort used by RefreshTargetList. None limits _SlowUpdate to combat tracking, and
    /// Player makes the unit follow the player delegate.
    /// </summary>
    public TargetPref targetPref = TargetPref.Smart;
    /// <summary>
    /// Friendly makes the target order draw from non-hostiles and stops auto-acquire from using the
    /// hate order.
    /// </summary>
    public TargetType targetType = TargetType.Hostile;
    public bool drawFriendlies;
    public bool drawHostiles;
    public bool drawOther;
    public float combatTimer;
    /// <summary>
    /// Time.time after which the hate list and target list are rebuilt.
    /// </summary>
    private float nextRefresh;
    /// <summary>
    /// Time.time after which auto-acquire may run again.
    /// </summary>
    private float nextAutoAcquire;
    /// <summary>
    /// Previous InCombat result, so that EnteredCombat and LeftCombat are thrown only when the
    /// state changes.
    /// </summary>
    private bool wasInCombat;
    /// <summary>
    /// Position of the current target in the list that NextTarget cycles through. With the value
    /// -1, forward cycling starts at index 0, because (-1 + 0 + 1) % total is 0.
    /// </summary>
    public int targetIndex = -1;
    /// <summary>
    /// Candidates sorted by targetPref, rebuilt by RefreshTargetList and possibly reordered by
    /// RefreshSmartTargetList.
    /// </summary>
    public List<TargetInfo> targetOrder;
    public int hateIndex;
    /// <summary>
    /// Hate entries keyed by transform. RefreshHateList removes stale, invalid or zero-hate
    /// entries, and the hate values are copied into target infos for the Hated and Smart
    /// preferences.
    /// </summary>
    public Dictionary<Transform, TargetInfo> hateList = new Dictionary<Transform, TargetInfo>();
    /// <summary>
    /// Surviving hate entries sorted with the highest hate first. Auto-acquire and NextTarget
    /// prefer this list when it is non-empty.
    /// </summary>
    public List<TargetInfo> hateOrder;
    /// <summary>
    /// Buffer that RefreshHateList fills over several frames and then assigns to hateOrder once
    /// sorting is complete.
    /// </summary>
    private List<TargetInfo> newHateOrder;
    /// <summary>
    /// Candidates whose faction this unit hates, from the most recent RefreshTargetList.
    /// </summary>
    public List<TargetInfo> hostileList;
    /// <summary>
    /// Candidates that are neutral or friendly to this unit, from the most recent
    /// RefreshTargetList.
    /// </summary>
    public List<TargetInfo> nonHostileList;
    public bool isDummy;
    public bool isImposter;
    public bool isStation;
    private bool wasDummy;
    private bool wasStation;
    private bool wasImposter;
    /// <summary>
    /// Cached in Awake. Many comparisons, including self-rejection in _SetTarget, depend on it, so
    /// Awake must run before targeting.
    /// </summary>
    private Transform myTransform;
    /// <summary>
    /// When non-empty, _SetTarget accepts only a transform whose name matches this string exactly.
    /// </summary>
    public string requireTargetName = string.Empty;
    /// <summary>
    /// Last Time.time at which ShouldShowStats found a reason to show stats; StatsAlpha fades
    /// relative to it.
    /// </summary>
    private float statsTimer;
    /// <summary>
    /// Filled lazily from Zigfrak.game by the player's first _SlowUpdate that gets that far.
    /// </summary>
    [NonSerialized]
    public static GUISkin mySkin;
    [NonSerialized]
    public static GUISkin buttonSkin;
    /// <summary>
    /// TakeDamage found on the rigidbody located by ResetStates. It may be null if no rigidbody was
    /// found.
    /// </summary>
    private TakeDamage td;
    private CombatUnit unit;
    private TargetAcquire tta;
    private KillCount kc;
    private TargetInfo targetInfo;
    /// <summary>
    /// Rigidbody on this object, its parent or its grandparent. It is used for relative velocity
    /// and to find td.
    /// </summary>
    private Rigidbody myRigidbody;
    /// <summary>
    /// Interval between list rebuilds: 0.25 s for the player and 0.5–1 s for others.
    /// </summary>
    private float refreshTime = 2.5f;
    /// <summary>
    /// One-shot flag from PrevTarget. It reverses the next NextTarget cycle and is cleared
    /// afterwards.
    /// </summary>
    private bool tabBackwards;
    [NonSerialized]
    private static float nextTargetsUpdate;
    [NonSerialized]
    private static float drawTargetOrderTimer;
    [NonSerialized]
    private static int updateTargetTypeIndex;
    public string unitPrefix = string.Empty;
    public LockStatus lockStatus;
    /// <summary>
    /// Object under the cursor when the mouse button went down. The release acts only if the same
    /// object is still found.
    /// </summary>
    private Transform pendingTarget;
    /// <summary>
    /// Filtered list built by NextTarget from hateOrder or targetOrder and exposed through
    /// DisplayOrder.
    /// </summary>
    private List<TargetInfo> displayOrder = new List<TargetInfo>();
    [NonSerialized]
    public static AlertStatus alertStatus;
    [NonSerialized]
    public static float alertStatusTime;

    /// <summary>
    /// Lower-triangular reputation table: the row is the higher faction value and the column is the
    /// lower one. Negative means Hated, 0 means Neutral, and 1 or more means Friendly. For example,
    /// factions with values 3 and 1 read row 3, column 1, which is 0, so Neutral. Because the order
    /// is normalised, reputation is symmetric.
    /// </summary>
    [NonSerialized]
    public static UnityScript.Lang.Array factionTable = (UnityScript.Lang.Array) new int[][] { new int[] { 1 }, new int[] { -1, 1 }, new int[] { -1, -1, 1 }, new int[] { 0, 0, -1, 1 }, new int[] { 0, 0, -1, 0, 1 }, new int[] { -1, -1, -1, -1, -1, -1 }, new int[] { -1, -1, 0, -1, -1, -1, 1 }, new int[] { -1, 0, -1, -1, 0, -1, -1, 0 }, new int[] { -1, -1, -1, -1, -1, -1, -1, -1, 1 } };
    /// <summary>
    /// Replaces factionTable once the player's KillCount mission history contains
    /// endgameStartMissionName. It is read the same way.
    /// </summary>
    [NonSerialized]
    public static UnityScript.Lang.Array endgameFactionTable = (UnityScript.Lang.Array) new int[][] { new int[] { 1 }, new int[] { -1, 1 }, new int[] { -1, -1, 1 }, new int[] { -1, -1, -1, 1 }, new int[] { 0, 0, -1, -1, 1 }, new int[] { -1, -1, -1, -1, -1, -1 }, new int[] { -1, -1, 0, -1, -1, -1, 1 }, new int[] { -1, 0, -1, -1, 0, -1, -1, 0 }, new int[] { -1, -1, -1, -1, -1, -1, -1, -1, 1 } };
    [NonSerialized]
    private static string mouseClickAxis = "Left Mouse Click";
    /// <summary>
    /// Registry of targetable components kept by AddTarget and RemoveTarget. Destroyed entries are
    /// removed by the periodic prune in _SlowUpdate.
    /// </summary>
    [NonSerialized]
    public static List<TargetAcquire> allTargets = new List<TargetAcquire>();
    [NonSerialized]
    public static List<Pickup> pickups = new List<Pickup>();
    [NonSerialized]
    public static List<Interactable> interacts = new List<Interactable>();
    /// <summary>
    /// Largest on-screen distance, in pixels, between the mouse and an object's projected position
    /// for a click to reach it.
    /// </summary>
    [NonSerialized]
    public static int clickRange = 50;
    [NonSerialized]
    public static string endgameStartMissionName = "Significant Paydirt (Part 1)";

    /// <summary>
    /// The comparers unbox TargetInfo and sort ascending by one field, except CompareHate. They
    /// feed the List.Sort calls in the refresh coroutines.
    /// </summary>
    public static int CompareName(object x, object y)
    {
        var tgtX = (TargetInfo) x;
        var tgtY = (TargetInfo) y;
        return tgtX.sortName.CompareTo(tgtY.sortName);
    }

    public static int CompareDistance(object x, object y)
    {
        var tgtX = (TargetInfo) x;
        var tgtY = (TargetInfo) y;
        return tgtX.distance.CompareTo(tgtY.distance);
    }

    /// <summary>
    /// Compares y to x, so higher hate sorts first. A hate order of 5, 2, 9 becomes 9, 5, 2.
    /// </summary>
    public static int CompareHate(object x, object y)
    {
        var tgtX = (TargetInfo) x;
        var tgtY = (TargetInfo) y;
        return tgtY.hated.CompareTo(tgtX.hated);
    }

    public static int CompareAngle(object x, object y)
    {
        var tgtX = (TargetInfo) x;
        var tgtY = (TargetInfo) y;
        return tgtX.angle.CompareTo(tgtY.angle);
    }

    public static int CompareVelocity(object x, object y)
    {
        var tgtX = (TargetInfo) x;
        var tgtY = (TargetInfo) y;
        return tgtX.velocity.CompareTo(tgtY.velocity);
    }

    public static int CompareHealth(object x, object y)
    {
        var tgtX = (TargetInfo) x;
        var tgtY = (TargetInfo) y;
        return tgtX.health.CompareTo(tgtY.health);
    }

    public static int CompareHealthPct(object x, object y)
    {
        var tgtX = (TargetInfo) x;
        var tgtY = (TargetInfo) y;
        return tgtX.healthPct.CompareTo(tgtY.healthPct);
    }

    /// <summary>
    /// Ascending by the summed rank from RefreshSmartTargetList, so the lowest total comes first.
    /// </summary>
    public static int CompareSmart(object x, object y)
    {
        var tgtX = (TargetInfo) x;
        var tgtY = (TargetInfo) y;
        return tgtX.smart.CompareTo(tgtY.smart);
    }

    /// <summary>
    /// For the player, wraps _SetTarget with feedback. It removes the highlight from the old
    /// target's unit, plays lock sounds and highlights the new unit by reputation. Other units call
    /// _SetTarget directly. The result is _SetTarget's acceptance flag.
    /// </summary>
    public virtual bool SetTarget(Transform newTarget)
    {
        CombatUnit unit;
        Transform oldTarget;
        Transform oldCombatTarget;
        bool result;
        Reputation reputation;
        bool success;
        if (IsPlayer())
        {
            unit = null;
            // tta still refers to the previous target here, so this turns off the old highlight
            // before _SetTarget replaces tta.
            if (tta != null)
            {
                unit = tta.GetCombatUnit();
                if (unit != null)
                {
                    unit.hl.ConstantOff();
                    if (Zigfrak.game.mainCamera.orthographic)
                        Zigfrak.playerDelegate.hl.ConstantOn(Zigfrak.game.green);
                    else
                        Zigfrak.playerDelegate.hl.ConstantOff();
                }
            }
            // Old values captured so the sound can depend on what changed. If either target or
            // combatTarget differs afterwards, the acquiring sound plays.
            oldTarget = target;
            oldCombatTarget = combatTarget;
            result = this._SetTarget(newTarget);
            if (target == null)
            {
                if (oldTarget != null)
                    Zigfrak.PlayClip(Zigfrak.game.lockLostSound);
            }
            else if ((target != oldTarget) || (combatTarget != oldCombatTarget))
                Zigfrak.PlayClip(Zigfrak.game.lockAcquiringSound);

            // After _SetTarget, tta may be the combat target's component rather than the selected
            // target's, so when assisting it is the combat target's unit that gets highlighted.
            if (tta != null)
            {
                unit = tta.GetCombatUnit();
                if (unit != null)
                {
                    Color color = new Color();
                    // Hated targets get red, friendly targets green, and neutral targets white.
                    reputation = this.ReputationForFaction(tta.faction);
                    if (reputation == Reputation.Hated)
                        color = Zigfrak.game.red;
                    else if (reputation == Reputation.Friendly)
                        color = Zigfrak.game.green;
                    else
                        color = Color.white;
                    unit.hl.ConstantOn(color);
                    if (Zigfrak.game.mainCamera.orthographic)
                        Zigfrak.playerDelegate.hl.ConstantOn(Zigfrak.game.green);
                    else
                        Zigfrak.playerDelegate.hl.ConstantOn(Color.clear);
                }
            }
            success = result;
        }
        else
            success = this._SetTarget(newTarget);
        return success;
    }

    /// <summary>
    /// Validates newTarget and fills target, tta, combatTarget and targetOfTarget. All four are
    /// cleared first, so every rejection path returns false with no target left. Returns true when
    /// a target was set.
    /// </summary>
    public virtual bool _SetTarget(Transform newTarget)
    {
        target = null;
        tta = null;
        combatTarget = null;
        targetOfTarget = null;
        bool haveDelegate = HaveDelegate();
        // An imposter never selects the active player delegate.
        if (isImposter && haveDelegate && (newTarget == Zigfrak.playerDelegate.transform))
            return false;
        if (newTarget && (requireTargetName != string.Empty) && (requireTargetName != newTarget.name))
            return false;
        // Null and self are rejected; this is also how SetTarget(null) clears the target.
        if (!newTarget || (newTarget == myTransform))
            return false;

        target = newTarget;
        tta = target.GetComponent<TargetAcquire>();
        if (tta && !tta.targetable)
        {
            target = null;
            combatTarget = null;
            tta = null;
            return false;
        }
        // ShouldSkipTarget applies the shared visibility rules, such as inactivity, docking,
        // imposter mismatch and projectiles.
        if (tta && ShouldSkipTarget(tta))
        {
            target = null;
            combatTarget = null;
            tta = null;
            return false;
        }

        bool isPlayer = IsPlayer();
        // Only reached with a targetable tta or with none; the else branch handles transforms that
        // have no TargetAcquire, making them both target and combat target.
        if (tta && tta.targetable)
        {
            bool isPlayerWeapon = false;
            if (!isPlayer && td)
            {
                if (haveDelegate && (td.dealer == Zigfrak.playerDelegate.transform))
                    isPlayerWeapon = true;
            }
            // Dummies are targetable only by the player or the player's weapons. Stations target
            // nothing during a scenario. A non-station dummy targets only the delegate. Imposters
            // are untargetable by the player side, and imposters never target the delegate.
            if ((tta.isDummy && !isPlayer && !isPlayerWeapon)
                || (isStation && Mission.scenario)
                || (isDummy && !isStation && haveDelegate && (newTarget != Zigfrak.playerDelegate.transform))
                || (tta.isImposter && (isPlayer || isPlayerWeapon))
                || (isImposter && haveDelegate && (newTarget == Zigfrak.playerDelegate.transform)))
            {
                target = null;
                tta = null;
                combatTarget = null;
                targetOfTarget = null;
                return false;
            }
            targetOfTarget = tta.combatTarget;
            // A hated target becomes the combat target directly.
            if (this.ReputationForFaction(tta.faction) == Reputation.Hated)
            {
                combatTarget = target;
                tta = combatTarget.GetComponent<TargetAcquire>();
            }
            else if (tta.combatTarget)
            {
                TargetAcquire theirTargetTA = tta.combatTarget.GetComponent<TargetAcquire>();
                if (theirTargetTA && (this.ReputationForFaction(theirTargetTA.faction) == Reputation.Hated))
                {
                    bool canAssist = true;
                    if (isPlayer
                        || (theirTargetTA.isDummy && !isPlayer && !isPlayerWeapon)
                        || (isStation && Mission.scenario)
                        || (isDummy && !isStation && haveDelegate && (tta.combatTarget != Zigfrak.playerDelegate.transform))
                        || (theirTargetTA.isImposter && (isPlayer || isPlayerWeapon))
                        || (isImposter && haveDelegate && (tta.combatTarget == Zigfrak.playerDelegate.transform)))
                        canAssist = false;
                    // If assisting is refused, combatTarget stays null from the reset at the top,
                    // while target remains selected.
                    if (canAssist)
                    {
                        combatTarget = tta.combatTarget;
                        tta = combatTarget.GetComponent<TargetAcquire>();
                    }
                }
                else
                    combatTarget = null;
            }
            else
                combatTarget = null;
        }
        else
        {
            target = newTarget;
            tta = null;
            combatTarget = newTarget;
            targetOfTarget = null;
            return true;
        }
        return true;
    }

    /// <summary>
    /// Starts the slow update loop each time the component is enabled.
    /// </summary>
    public virtual void OnEnable()
    {
        TargetAcquire acquire = this;
        base.StartCoroutine(acquire.SlowUpdate());
    }

    /// <summary>
    /// Endless loop. The player runs every 0.125 s; other units wait a random 2.5–5 s so that many
    /// units spread their work. Each pass finishes before the next wait starts.
    /// </summary>
    private IEnumerator SlowUpdate()
    {
        while (true)
        {
            float updateInterval = !this.IsPlayer() ? (2.5f + (UnityEngine.Random.value * 2.5f)) : 0.125f;
            yield return new WaitForSeconds(updateInterval);
            yield return StartCoroutine(this._SlowUpdate());
        }
    }

    /// <summary>
    /// One targeting pass. Steps that clear the target end the pass early, so the list rebuilds and
    /// auto-acquire wait for a later pass.
    /// </summary>
    private IEnumerator _SlowUpdate()
    {
        if (!Zigfrak.game) yield break;
        bool haveDelegate = HaveDelegate();
        // Projectiles and objects without TakeDamage skip combat tracking. Events fire only on a
        // change of state compared with wasInCombat.
        if (td != null && !td.isProjectile)
        {
            bool inCombat = td.InCombat();
            if (wasInCombat && !inCombat)
            {
                wasInCombat = false;
                Zigfrak.Throw(ZigEvent.LeftCombat, gameObject, null);
                if (IsPlayer()) CombatConsole.Write("Leaving Combat", transform);
            }
            else if (!wasInCombat)
            {
                if (inCombat)
                {
                    wasInCombat = true;
                    Zigfrak.Throw(ZigEvent.EnteredCombat, gameObject, null);
                    if (IsPlayer()) CombatConsole.Write("Entering Combat", transform);
                }
            }
        }

        if (targetPref == TargetPref.None)
            yield break;
        // Follow mode. A non-hostile unit shadows the player delegate and copies its combat target
        // directly, bypassing SetTarget. A unit that hates the delegate attacks it through
        // SetTarget. With no usable delegate the target is cleared.
        if (targetPref == TargetPref.Player)
        {
            if (haveDelegate && Zigfrak.playerDelegate.ta.targetable && Zigfrak.playerDelegate.gameObject.activeInHierarchy)
            {
                Reputation reputation = this.ReputationForFaction(Zigfrak.playerDelegate.ta.faction);
                if ((reputation != Reputation.Hated) && ((combatTarget != Zigfrak.playerDelegate.ta.combatTarget) || (target != Zigfrak.playerDelegate.transform)))
                {
                    target = Zigfrak.playerDelegate.transform;
                    combatTarget = Zigfrak.playerDelegate.ta.combatTarget;
                    tta = null;
                    targetOfTarget = null;
                }
                else if ((reputation == Reputation.Hated) && (combatTarget != Zigfrak.playerDelegate.transform))
                    SetTarget(Zigfrak.playerDelegate.transform);
            }
            else
                SetTarget(null);
            yield break;
        }

        // Stations stop auto-acquiring while Mission.scenario is set and resume once it is
        // cleared.
        if (isStation)
        {
            if (autoAcquire && Mission.scenario)
                autoAcquire = false;
            else if (!autoAcquire && !Mission.scenario)
                autoAcquire = true;
        }

        bool isPlayer = IsPlayer();
        // Only the player computes the shared alert status, at most once per hold period. An enemy
        // is any active registered unit that hates the player's faction; the scan stops at the
        // first enemy that is a projectile or in combat.
        if (isPlayer && Time.time > alertStatusTime)
        {
            bool haveEnemies = false;
            bool enemiesInCombat = false;
            var enumerator = UnityScript.Lang.UnityRuntimeServices.GetEnumerator(allTargets);
            while (enumerator.MoveNext())
            {
                TargetAcquire current = (TargetAcquire) enumerator.Current;
                if ((current == null) || !current.gameObject.activeInHierarchy) continue;
                if (current.ReputationForFaction(faction) == Reputation.Hated)
                {
                    haveEnemies = true;
                    TakeDamage damage = current.GetTakeDamage();
                    UnityScript.Lang.UnityRuntimeServices.Update(enumerator, (object) current);
                    if (!damage)
                        continue;
                    if ((damage.isProjectile != false) || (damage.InCombat() != false))
                    {
                        enemiesInCombat = true;
                        break;
                    }
                }
            }
            AlertStatus newAlertStatus = new AlertStatus();
            // Outcome by area reputation. In a hated area: Red with enemies, otherwise Yellow. In
            // a neutral area: Red only when an enemy is engaged, Yellow with idle enemies, Green
            // with none. Otherwise: Red with enemies, else Green.
            if (this.ReputationForFaction(PositionManager.areaFaction) == Reputation.Hated)
            {
                if (haveEnemies)
                {
                    newAlertStatus = AlertStatus.Red;
                }
                else
                {
                    newAlertStatus = AlertStatus.Yellow;
                }
            }
            else if (this.ReputationForFaction(PositionManager.areaFaction) == Reputation.Neutral)
            {
                if (haveEnemies)
                {
                    if (!enemiesInCombat)
                    {
                        newAlertStatus = AlertStatus.Yellow;
                    }
                    else
                    {
                        newAlertStatus = AlertStatus.Red;
                    }
                }
                else
                {
                    newAlertStatus = AlertStatus.Green;
                }
            }
            else if (haveEnemies)
            {
                newAlertStatus = AlertStatus.Red;
            }
            else
            {
                newAlertStatus = AlertStatus.Green;
            }
            // Announced only on change, with holds of 5, 10 or 15 s for Green, Yellow or Red. An
            // unchanged status leaves alertStatusTime alone, so it is checked again on the next
            // pass.
            if (newAlertStatus != alertStatus)
            {
                SubtitleConsole.isAlert = true;
                var status = newAlertStatus;
                if (status == AlertStatus.Green)
                {
                    SubtitleConsole.Write("Alert Status: Green", Zigfrak.game.green);
                    alertStatusTime = Time.time + 5f;
                }
                else if (status == AlertStatus.Yellow)
                {
                    SubtitleConsole.Write("Alert Status: Yellow", Zigfrak.game.yellow);
                    alertStatusTime = Time.time + 10f;
                }
                else if (status == AlertStatus.Red)
                {
                    SubtitleConsole.Write("Alert Status: Red", Zigfrak.game.red);
                    alertStatusTime = Time.time + 15f;
                }
                alertStatus = newAlertStatus;
            }
        }
        // The player always targets by hand, so auto-acquire and dealer mirroring are switched
        // off.
        if (isPlayer)
        {
            if (autoAcquire)
                autoAcquire = false;
            if (useDealerTarget)
                useDealerTarget = false;
        }
        // Prunes destroyed entries from one registry per 3 s, in the order interacts, pickups,
        // allTargets. It then yields a frame.
        if (Time.time > nextTargetsUpdate)
        {
            switch (updateTargetTypeIndex)
            {
            case 0:
                interacts.RemoveAll(new Predicate<Interactable>(Zigfrak.ObjectIsNull));
                break;
            case 1:
                pickups.RemoveAll(new Predicate<Pickup>(Zigfrak.ObjectIsNull));
                break;
            case 2:
                allTargets.RemoveAll(new Predicate<TargetAcquire>(Zigfrak.ObjectIsNull));
                break;
            }
            updateTargetTypeIndex++;
            if (updateTargetTypeIndex > 2)
                updateTargetTypeIndex = 0;
            nextTargetsUpdate = Time.time + 3f;
            yield return null;
        }
        // Each of these checks clears a target that has become untargetable or inactive, and ends
        // the pass.
        if ((tta != null) && !tta.targetable)
        {
            SetTarget(null);
            yield break;
        }
        // Restores a selection from a surviving combat target.
        if ((combatTarget != null) && (target == null))
            SetTarget(combatTarget);
        if ((target != null) && !target.gameObject.activeInHierarchy)
        {
            SetTarget(null);
            yield break;
        }
        if ((combatTarget != null) && !combatTarget.gameObject.activeInHierarchy)
        {
            SetTarget(null);
            yield break;
        }
        // An auto-acquirer holding a target that is not hostile to it drops it when hostiles were
        // found by the last refresh, so auto-acquire can pick a hostile.
        if ((autoAcquire && !useDealerTarget) && (targetType != TargetType.Friendly) && ((target != null) && (tta != null)) && ((tta.ReputationForFaction(faction) != Reputation.Hated) && ((hostileList != null) && (hostileList.Count > 0))))
        {
            SetTarget(null);
            yield break;
        }
        if (isPlayer && (mySkin == null))
        {
            mySkin = Zigfrak.game.nameplateSkin;
            buttonSkin = Zigfrak.game.buttonSkin;
        }
        // Example: a non-player drawing 0.6 waits 0.5 + 0.3 = 0.8 s. That is shorter than its
        // 2.5–5 s pass interval, so in practice it rebuilds on every pass.
        if (Time.time > nextRefresh)
        {
            refreshTime = isPlayer ? 0.25f : (0.5f + (UnityEngine.Random.value * 0.5f));
            nextRefresh = Time.time + refreshTime;
            if ((target == null) || !target.gameObject.activeInHierarchy)
                if (tta != null)
                    SetTarget(null);
            // Friendly-type units re-run SetTarget on the current selection to pick up who it is
            // now fighting.
            if ((tta != null) && (targetType == TargetType.Friendly))
                SetTarget(target);
            // The hate list is rebuilt first because RefreshTargetList copies hate values from it.
            yield return StartCoroutine(RefreshHateList());
            yield return StartCoroutine(RefreshTargetList());
        }
        if (autoAcquire && !(Time.time <= nextAutoAcquire))
        {
            Transform origTarget = null;
            // Walks hate from highest to lowest and stops at the current combat target, so a
            // switch happens only to something hated more. The first entry SetTarget accepts is
            // taken.
            if ((targetType != TargetType.Friendly) && ((hateOrder != null) && (hateOrder.Count > 0)))
            {
                var enumerator2 = UnityScript.Lang.UnityRuntimeServices.GetEnumerator(hateOrder);
                while (enumerator2.MoveNext())
                {
                    TargetInfo current = (TargetInfo) enumerator2.Current;
                    if (current.transform == null) continue;
                    if (current.transform == combatTarget) break;
                    origTarget = combatTarget;
                    if (SetTarget(current.transform))
                    {
                        // Console feedback when the delegate is involved: "Aggro!" when this unit
                        // turns onto the delegate, and "Changed Target" when it turns away from
                        // it.
                        if (haveDelegate && ((current.transform == Zigfrak.playerDelegate.transform) || (origTarget == Zigfrak.playerDelegate.transform)))
                        {
                            string message = null;
                            string style = null;
                            if (origTarget == Zigfrak.playerDelegate.transform)
                                message = "Changed Target";
                            else
                            {
                                style = "Critical Hit";
                                message = "Aggro!";
                            }
                            CombatConsole.Write(message, Color.white, myTransform, style);
                        }
                        break;
                    }
                }
            }
            else if ((shortAttentionSpan && (targetPref != TargetPref.Hated)) && ((targetOrder != null) && (targetOrder.Count > 0)))
            {
                var enumerator3 = UnityScript.Lang.UnityRuntimeServices.GetEnumerator(targetOrder);
                while (enumerator3.MoveNext())
                {
                    TargetInfo current2 = (TargetInfo) enumerator3.Current;
                    if (current2.transform == null) continue;
                    if (current2.transform == target) break;
                    if (SetTarget(current2.transform)) break;
                }
            }
            else if ((targetOrder != null) && (targetOrder.Count > 0))
            {
                if (useDealerTarget)
                    NextTarget();
                else if ((targetType == TargetType.Friendly) && (target == null))
                    NextTarget();
                else if (combatTarget == null)
                    NextTarget();
            }
            // The next auto-acquire happens after a random 1–2 s.
            nextAutoAcquire = Time.time + 1f + UnityEngine.Random.value;
        }
    }

    /// <summary>
    /// Two-phase click. The press records the nearest pickup, otherwise an unused interactable,
    /// otherwise a target. The release acts only when the same object is found again. The button is
    /// ignored while an IMGUI control holds hotControl.
    /// </summary>
    public virtual void TakePlayerInput()
    {
        Pickup pickup = null;
        Interactable interactable = null;
        TargetAcquire acquire = null;
        if (Input.GetButtonDown(mouseClickAxis) && (GUIUtility.hotControl == 0))
        {
            pickup = ScanForPickup();
            if (pickup != null)
            {
                pendingTarget = pickup.transform;
            }
            else
            {
                interactable = ScanForInteractable();
                if ((interactable != null) && !interactable.wasUsed)
                {
                    pendingTarget = interactable.transform;
                }
                else
                {
                    acquire = ScanForTarget();
                    if (acquire != null)
                    {
                        pendingTarget = acquire.transform;
                    }
                }
            }
        }
        else if ((pendingTarget != null) && Input.GetButtonUp(mouseClickAxis))
        {
            // The release re-scans in the same priority order. A release over a different object
            // does nothing and keeps pendingTarget.
            pickup = ScanForPickup();
            if ((pickup != null) && (pickup.transform == pendingTarget))
            {
                // A pickup that also carries an unused Interactable is used as well as clicked.
                Interactable component = pickup.GetComponent<Interactable>();
                if ((component != null) && !component.wasUsed)
                {
                    component.OnUse();
                }
                Zigfrak.Throw(ZigEvent.ClickedPrefab, pickup.gameObject, null);
                pendingTarget = null;
            }
            else
            {
                interactable = ScanForInteractable();
                if ((interactable != null) && (!interactable.wasUsed && (interactable.transform == pendingTarget)))
                {
                    interactable.OnUse();
                    Zigfrak.Throw(ZigEvent.ClickedPrefab, interactable.gameObject, null);
                    pendingTarget = null;
                }
                else
                {
                    // ScanForTarget has side effects, so a release can throw ClickedPrefab for
                    // mineable or current combat targets even without a match.
                    acquire = ScanForTarget();
                    if ((acquire != null) && (acquire.transform == pendingTarget))
                    {
                        SetTarget(acquire.transform);
                        pendingTarget = null;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Finds the clicked target. A physics hit wins when it has a rigidbody, is not this object and
    /// carries TargetAcquire. Otherwise it takes the nearest targetable registered object within
    /// clickRange pixels of the mouse. It may return null.
    /// </summary>
    public virtual TargetAcquire ScanForTarget()
    {
        TargetAcquire component = null;
        Vector3 mousePosition = Input.mousePosition;
        Ray ray = Zigfrak.game.mainCamera.ScreenPointToRay(mousePosition);
        RaycastHit hitInfo = new RaycastHit();
        if (Physics.Raycast(ray, out hitInfo) && hitInfo.transform != myTransform && hitInfo.rigidbody != null)
        {
            TargetAcquire hitTarget = hitInfo.transform.GetComponent<TargetAcquire>();
            if (hitTarget)
                component = hitTarget;
        }
        float closestDistance = new float();
        if (component == null)
        {
            foreach (TargetAcquire candidate in allTargets)
            {
                if (candidate == null) continue;
                if (!candidate.targetable || !candidate.gameObject.activeInHierarchy) continue;
                Vector3 screenPos = Zigfrak.game.mainCamera.WorldToScreenPoint(candidate.transform.position);
                // In perspective view, objects less than one unit in front of the camera, or
                // behind it, are excluded. Zeroing z makes the distance purely on screen. For
                // example, an object at (400,300) with the mouse at (430,340) is 50 px away and
                // qualifies, because the test is <= 50.
                if (Zigfrak.game.mainCamera.orthographic || screenPos.z >= 1)
                {
                    screenPos.z = 0;
                    float distance = Vector3.Distance(screenPos, mousePosition);
                    if (distance <= clickRange)
                    {
                        // The strict < keeps the first of equally distant candidates.
                        if ((component == null) || (distance < closestDistance))
                        {
                            component = candidate;
                            closestDistance = distance;
                        }
                    }
                }
            }
        }
        // Clicking a mineable object sets the mining flag. Clicking a mineable object or the
        // current combat target throws ClickedPrefab.
        if (component)
        {
            TakeDamage td = component.GetTakeDamage();
            if (td.mineable || (component == combatTarget))
            {
                if (td.mineable)
                    TargetAcquireUI.clickedMiningTarget = true;
                Zigfrak.Throw(ZigEvent.ClickedPrefab, component.gameObject, null);
            }
        }
        return component;
    }

    /// <summary>
    /// Same screen-distance search over the pickup registry. It returns the nearest pickup within
    /// clickRange, or null.
    /// </summary>
    public static Pickup ScanForPickup()
    {
        Pickup pickup = null;
        float closestDistance = new float();
        Vector3 mousePosition = Input.mousePosition;
        foreach (Pickup candidate in pickups)
        {
            if ((candidate == null) || !candidate.gameObject.activeInHierarchy) continue;
            Vector3 screenPos = Zigfrak.game.mainCamera.WorldToScreenPoint(candidate.transform.position);
            if (Zigfrak.game.mainCamera.orthographic || screenPos.z >= 1)
            {
                screenPos.z = 0;
                float distance = Vector3.Distance(screenPos, mousePosition);
                if (distance <= clickRange)
                {
                    if ((pickup == null) || (distance < closestDistance))
                    {
                        pickup = candidate;
                        closestDistance = distance;
                    }
                }
            }
        }
        return pickup;
    }

    /// <summary>
    /// Same search over interactables, leaving out any already used.
    /// </summary>
    public static Interactable ScanForInteractable()
    {
        Interactable interactable = null;
        float closestDistance = new float();
        Vector3 mousePosition = Input.mousePosition;
        foreach (Interactable candidate in interacts)
        {
            if (!candidate) continue;
            if (candidate.wasUsed)
                continue;
            Vector3 screenPos = Zigfrak.game.mainCamera.WorldToScreenPoint(candidate.transform.position);
            if (Zigfrak.game.mainCamera.orthographic || screenPos.z >= 1)
            {
                screenPos.z = 0;
                float distance = Vector3.Distance(screenPos, mousePosition);
                if (distance <= clickRange)
                {
                    if ((interactable == null) || (distance < closestDistance))
                    {
                        interactable = candidate;
                        closestDistance = distance;
                    }
                }
            }
        }
        return interactable;
    }

    /// <summary>
    /// Snapshots the inspector flags before ResetStates, which restores them from these copies.
    /// </summary>
    public virtual void Awake()
    {
        myTransform = transform;
        wasDummy = isDummy;
        wasImposter = isImposter;
        wasStation = isStation;
        wasTargetable = targetable;
        ResetStates();
    }

    /// <summary>
    /// Returns the component to its initial state for reuse. It restores flags, empties all lists
    /// and indexes, clears the target, and re-resolves kc, the rigidbody, td and the dealer's
    /// TargetAcquire.
    /// </summary>
    public virtual void ResetStates()
    {
        isDummy = wasDummy;
        isImposter = wasImposter;
        isStation = wasStation;
        targetable = wasTargetable;
        targetIndex = -1;
        targetOrder = null;
        hateIndex = 0;
        hateList.Clear();
        hateOrder = null;
        hostileList = null;
        nonHostileList = null;
        SetTarget(null);
        if (!kc)
            kc = myTransform.GetComponent<KillCount>();
        myRigidbody = myTransform.GetComponent<Rigidbody>();
        // The rigidbody is searched on this object, then its parent, then its grandparent, and td
        // is taken from whichever is found.
        if (!myRigidbody && myTransform.parent)
        {
            myRigidbody = myTransform.parent.GetComponent<Rigidbody>();
            if (!myRigidbody && myTransform.parent.parent)
                myRigidbody = myTransform.parent.parent.GetComponent<Rigidbody>();
        }
        if (myRigidbody)
        {
            td = myRigidbody.GetComponent<TakeDamage>();
            if ((td != null) && td.dealer)
                td.dealerTA = td.dealer.GetComponent<TargetAcquire>();
        }
        unitPrefix = string.Empty;
    }

    public virtual Reputation ReputationForFaction(Faction theirFaction)
    {
        return ReputationForFaction(faction, theirFaction);
    }

    /// <summary>
    /// Returns Neutral when either side is Faction.None. The pair is ordered so that the larger
    /// value picks the row, which makes the result the same whichever side asks.
    /// </summary>
    public static Reputation ReputationForFaction(Faction myFaction, Faction theirFaction)
    {
        Reputation result = Reputation.Neutral;
        if ((myFaction != Faction.None) && (theirFaction != Faction.None))
        {
            Faction higher = new Faction();
            Faction lower = new Faction();
            if (myFaction > theirFaction)
            {
                higher = myFaction;
                lower = theirFaction;
            }
            else
            {
                higher = theirFaction;
                lower = myFaction;
            }
            int[] reputations = null;
            // The endgame table applies once the player's KillCount exists and its history
            // contains the endgame mission.
            if (Zigfrak.playerKC && Zigfrak.playerKC.missionHistory.ContainsKey(endgameStartMissionName))
            {
                object row = endgameFactionTable[(int) higher];
                if (!(row is int[])) row = RuntimeServices.Coerce(row, typeof(int[]));
                reputations = (int[]) row;
            }
            else
            {
                object row = factionTable[(int) higher];
                if (!(row is int[])) row = RuntimeServices.Coerce(row, typeof(int[]));
                reputations = (int[]) row;
            }
            int value = reputations[(int) lower];
            // For example, a table value of -1 gives Hated, 0 gives Neutral, and 1 gives Friendly.
            result = value >= 0 ? value >= 1 ? Reputation.Friendly : Reputation.Neutral : Reputation.Hated;
        }
        return result;
    }

    /// <summary>
    /// Rebuilds hateOrder from hateList. Keys are copied first so that entries can be removed
    /// during the walk. Every 10th entry it yields a frame. An entry survives only if it is active,
    /// recent, targetable, allowed by the dummy and imposter rules, hostile, and has positive hate.
    /// The survivors are sorted by descending hate.
    /// </summary>
    public virtual IEnumerator RefreshHateList()
    {
        bool isPlayer = IsPlayer();
        bool isPlayerWeapon = false;
        if ((isPlayer == false) && (td != null) && (Zigfrak.playerDelegate != null) && (td.dealer == Zigfrak.playerDelegate.transform))
            isPlayerWeapon = true;
        if (newHateOrder != null)
            newHateOrder.Clear();
        else
            newHateOrder = new List<TargetInfo>();
        List<Transform> targets = new List<Transform>(hateList.Keys);
        Transform key = null;
        bool haveDelegate = HaveDelegate();
        int i = new int();
        var enumerator = UnityScript.Lang.UnityRuntimeServices.GetEnumerator(targets);
        while (enumerator.MoveNext())
        {
            key = (Transform) enumerator.Current;
            i++;
            if (i % 10 == 0)
                yield return null;
            if (key == null || !key.gameObject.activeInHierarchy)
            {
                hateList.Remove(key);
                UnityScript.Lang.UnityRuntimeServices.Update(enumerator, (object)key);
                continue;
            }
            TargetInfo targetInfo = hateList[key];
            UnityScript.Lang.UnityRuntimeServices.Update(enumerator, (object) key);
            // Entries older than 8 s are dropped. For example, an entry timed at 100 is removed at
            // Time.time 108.5.
            if (targetInfo.time < (Time.time - 8))
            {
                hateList.Remove(key);
                UnityScript.Lang.UnityRuntimeServices.Update(enumerator, (object) key);
                continue;
            }
            TargetAcquire theirTA = targetInfo.ta;
            if ((theirTA == null) || (theirTA.targetable == false))
            {
                hateList.Remove(key);
                UnityScript.Lang.UnityRuntimeServices.Update(enumerator, (object) key);
                continue;
            }
            if (isDummy && (!isStation) && haveDelegate && key != Zigfrak.playerDelegate.transform)
            {
                hateList.Remove(key);
                UnityScript.Lang.UnityRuntimeServices.Update(enumerator, (object) key);
                continue;
            }
            if (theirTA.isDummy && (!isPlayer) && (!isPlayerWeapon))
            {
                hateList.Remove(key);
                UnityScript.Lang.UnityRuntimeServices.Update(enumerator, (object) key);
                continue;
            }
            if (isImposter && haveDelegate && (key == Zigfrak.playerDelegate.transform))
            {
                hateList.Remove(key);
                UnityScript.Lang.UnityRuntimeServices.Update(enumerator, (object) key);
                continue;
            }
            if (theirTA.isImposter && (isPlayer || isPlayerWeapon))
            {
                hateList.Remove(key);
                UnityScript.Lang.UnityRuntimeServices.Update(enumerator, (object) key);
                continue;
            }
            // Units whose own TakeDamage is not mineable keep only entries that hate them.
            if ((td.mineable == false) && (theirTA.ReputationForFaction(faction) != Reputation.Hated))
            {
                hateList.Remove(key);
                UnityScript.Lang.UnityRuntimeServices.Update(enumerator, (object) key);
                continue;
            }
            TakeDamage thisTD = targetInfo.td;
            // Entries without TakeDamage, and entries whose damage dealer is this transform, are
            // removed.
            if ((thisTD == null) || ((thisTD.isProjectile && (theirTA.targetable == false)) || (thisTD.dealer == myTransform)))
            {
                hateList.Remove(key);
                UnityScript.Lang.UnityRuntimeServices.Update(enumerator, (object) key);
                continue;
            }
            float hate = targetInfo.hated;
            if (hate > 0)
                newHateOrder.Add(targetInfo);
            else
            {
                hateList.Remove(key);
                UnityScript.Lang.UnityRuntimeServices.Update(enumerator, (object) key);
                continue;
            }
        }
        targets.Clear();
        targets = null;
        yield return null;
        // hateOrder is replaced only once the new list is complete and sorted.
        newHateOrder.Sort(new Comparison<TargetInfo>((a, b) => CompareHate(a, b)));
        hateOrder = newHateOrder;
    }

    /// <summary>
    /// Cycles backwards once; the flag is cleared inside NextTarget.
    /// </summary>
    public virtual void PrevTarget()
    {
        tabBackwards = true;
        NextTarget();
    }

    /// <summary>
    /// Chooses the next target. It mirrors the dealer when useDealerTarget applies. Otherwise it
    /// builds displayOrder from hateOrder, or else targetOrder, and either takes the top entry for
    /// the Hated preference or steps from targetIndex with wraparound. Weapons of the player use
    /// TargetBox's list when it has entries. SetTarget receives the choice, or null.
    /// </summary>
    public virtual void NextTarget()
    {
        if (useDealerTarget && td)
        {
            if ((td.dealer == myTransform) || !td.dealerTA || !td.dealerTA.gameObject.activeInHierarchy)
                useDealerTarget = false;
            else
            {
                if (td.dealerTA.target != myTransform)
                    target = td.dealerTA.target;
                if (!IsPlayer() && (td.dealerTA.combatTarget != myTransform))
                    combatTarget = td.dealerTA.combatTarget;
                if (tta != td.dealerTA.tta)
                    tta = td.dealerTA.tta;
                return;
            }
        }
        // An auto-acquiring unit keeps a held target unless it has a short attention span.
        if (autoAcquire && target && !shortAttentionSpan)
            return;
        bool haveDelegate = HaveDelegate();
        bool useTargetBox = false;
        // For the player, manual cycling shows the target order for 1.5 s and turns auto-acquire
        // off.
        if (haveDelegate && (myTransform == Zigfrak.playerDelegate.transform))
        {
            SetDrawTargetOrderTimer(1.5f);
            if (autoAcquire)
                autoAcquire = false;
        }
        if (td && haveDelegate && (td.dealer == Zigfrak.playerDelegate.transform) && TargetBox.current && (TargetBox.current.targets != null) && TargetBox.current.targets.Length > 0)
            useTargetBox = true;
        int count = 0;
        displayOrder.Clear();
        if (useTargetBox == false)
        {
            List<TargetInfo> toCheck = new List<TargetInfo>();
            bool usingHateOrder = false;
            if ((hateOrder != null) && (hateOrder.Count != 0))
            {
                toCheck = hateOrder;
                usingHateOrder = true;
            }
            else
                toCheck = targetOrder;
            // Filters out invalid entries and records the current target's position in
            // targetIndex, so the step below continues from it.
            var enumerator = UnityScript.Lang.UnityRuntimeServices.GetEnumerator(toCheck);
            while (enumerator.MoveNext())
            {
                TargetInfo current = (TargetInfo) enumerator.Current;
                if (current.transform == null) continue;
                if ((current.ta == null) || !current.ta.gameObject.activeInHierarchy || (current.ta.targetable == false))
                    continue;
                displayOrder.Add(current);
                UnityScript.Lang.UnityRuntimeServices.Update(enumerator, (object) current);
                if (current.transform == target)
                    targetIndex = count;
                count++;
            }
            // With no valid entries, a used hate order is emptied. The player gets the target
            // cleared, a message, and the order display hidden.
            if (displayOrder.Count == 0)
            {
                if (usingHateOrder)
                    hateOrder.Clear();
                if (haveDelegate && (myTransform == Zigfrak.playerDelegate.transform))
                {
                    SetTarget(null);
                    StatusConsole.Write("No targets available.");
                    drawTargetOrderTimer = 0;
                }
                return;
            }
        }
        int total = useTargetBox == false ? displayOrder.Count : TargetBox.current.targets.Length;
        TargetInfo tgt = default(TargetInfo);
        Transform newTarget = null;
        // With the Hated preference, the choice is always the first valid entry, which is the most
        // hated one, not the next in the cycle.
        if ((useTargetBox == false) && (targetPref == TargetPref.Hated))
        {
            for (count = 0; count < displayOrder.Count; count++)
            {
                tgt = displayOrder[count];
                if ((tgt.ta == null) || (!tgt.ta.gameObject.activeInHierarchy) || (!tgt.ta.targetable))
                    continue;
                targetIndex = count;
                newTarget = tgt.transform;
                break;
            }
        }
        else
        {
            int index = new int();
            for (count = 0; count < total; count++)
            {
                if (tabBackwards || Input.GetKey(KeyCode.LeftControl))
                {
                    // % keeps the sign in C#, so a negative index is wrapped by adding total. For
                    // example, targetIndex 0 with total 5 and count 0 gives -1, which becomes 4.
                    // Holding LeftControl also reverses direction.
                    index = (targetIndex - count - 1) % total;
                    if (index < 0)
                        index += total;
                }
                else
                    index = (count + targetIndex + 1) % total;
                if (useTargetBox)
                {
                    if (TargetBox.current.targets[index] == null)
                        continue;
                    TakeDamage tgtTD = TargetBox.current.targets[index];
                    if ((tgtTD == null) || !tgtTD.gameObject.activeInHierarchy || !tgtTD.ta.targetable)
                        continue;
                    newTarget = tgtTD.transform;
                }
                else
                {
                    tgt = displayOrder[index];
                    if ((tgt.ta == null) || (!tgt.ta.gameObject.activeInHierarchy) || (!tgt.ta.targetable))
                        continue;
                    newTarget = tgt.transform;
                }
                targetIndex = index;
                break;
            }
            tabBackwards = false;
        }
        // newTarget stays null when no entry qualifies, which clears the target.
        SetTarget(newTarget);
        if (!target)
        {
            if (haveDelegate && (myTransform == Zigfrak.playerDelegate.transform))
            {
                // The TargetBox list is emptied when none of its entries could be used.
                if (useTargetBox)
                    TargetBox.current.targets = new TakeDamage[0];
                StatusConsole.Write("No targets available.");
                drawTargetOrderTimer = 0;
            }
        }
    }

    /// <summary>
    /// Rebuilds hostileList, nonHostileList and targetOrder from a snapshot of allTargets, yielding
    /// every 10th candidate. Each TargetInfo records position, distance, copied hate, health,
    /// relative speed and angle, which the comparers then sort by.
    /// </summary>
    public virtual IEnumerator RefreshTargetList()
    {
        if (allTargets == null)
            yield break;
        if (hostileList != null)
            hostileList.Clear();
        else
            hostileList = new List<TargetInfo>();
        if (nonHostileList != null)
            nonHostileList.Clear();
        else
            nonHostileList = new List<TargetInfo>();
        int i = new int();
        var enumerator = UnityScript.Lang.UnityRuntimeServices.GetEnumerator(allTargets.GetRange(0, allTargets.Count));
        while (enumerator.MoveNext())
        {
            TargetAcquire t = (TargetAcquire) enumerator.Current;
            i++;
            if (i % 10 == 0)
                yield return null;
            if (ShouldSkipTarget(t))
                continue;
            Transform thisTransform = t.transform;
            UnityScript.Lang.UnityRuntimeServices.Update(enumerator, (object) t);
            TakeDamage thisTD = t.GetTakeDamage();
            UnityScript.Lang.UnityRuntimeServices.Update(enumerator, (object) t);
            Faction thisFaction = new Faction();
            thisFaction = t.faction;
            UnityScript.Lang.UnityRuntimeServices.Update(enumerator, (object) t);
            Vector3 thisTransformPos = thisTransform.position;
            float distance = Vector3.Distance(thisTransformPos, myTransform.position);
            TargetInfo newTargetInfo = new TargetInfo(thisTransform.gameObject, thisTD, t, thisTD.GetKillCount());
            UnityScript.Lang.UnityRuntimeServices.Update(enumerator, (object) t);
            newTargetInfo.position = thisTransformPos;
            newTargetInfo.distance = distance;
            if (hateList != null)
            {
                // Hate is copied only for the preferences that use it, and only when positive.
                if ((targetPref == TargetPref.Hated) || (targetPref == TargetPref.Smart))
                {
                    if (hateList.ContainsKey(thisTransform))
                    {
                        TargetInfo info = hateList[thisTransform];
                        if (info.hated > 0)
                            newTargetInfo.hated = info.hated;
                    }
                }
            }
            // The percentage uses health alone, while health adds the shield. For example, 30 of
            // 60 health with 20 shield gives 50% and 50.
            newTargetInfo.healthPct = (thisTD.health / thisTD.maxHealth) * 100;
            newTargetInfo.health = thisTD.health + thisTD.shield;
            // Squared relative speed, set only when both this unit and the candidate have
            // rigidbodies. Otherwise the field keeps its constructed value.
            if ((targetPref == TargetPref.Velocity) || (targetPref == TargetPref.Smart))
            {
                if (myRigidbody)
                {
                    Rigidbody thisRigidbody = thisTransform.GetComponent<Rigidbody>();
                    if (thisRigidbody)
                    {
                        Vector3 vel = myRigidbody.velocity - thisRigidbody.velocity;
                        newTargetInfo.velocity = vel.sqrMagnitude;
                    }
                }
            }
            // Angle from the negated forward of this object, or of its parent when the parent has
            // a WeaponPort. Vector3.Angle gives 0–180, and offsets with a negative dot product get
            // 180 added, so 120° becomes 300. A zero offset keeps 360.
            Vector3 viewVector = thisTransformPos - myTransform.position;
            float angle = 360f;
            if (viewVector != Vector3.zero)
            {
                Vector3 fwd = new Vector3();
                if (transform.parent && transform.parent.GetComponent<WeaponPort>())
                    fwd = transform.parent.forward * -1;
                else
                    fwd = transform.forward * -1;
                angle = Vector3.Angle(viewVector, fwd);
                if (Vector3.Dot(viewVector, fwd) < 0)
                    angle = angle + 180;
            }
            newTargetInfo.angle = angle;
            if (ReputationForFaction(thisFaction) != Reputation.Hated)
                nonHostileList.Add(newTargetInfo);
            else
                hostileList.Add(newTargetInfo);
        }
        yield return null;
        // A projectile with no hostile candidates gets an empty order. Friendly-type units, or any
        // unit with no hostiles, order the non-hostiles; everyone else orders the hostiles.
        if ((hostileList.Count == 0) && td && td.isProjectile)
            targetOrder = new List<TargetInfo>();
        else if ((targetType == TargetType.Friendly) || (hostileList.Count == 0))
            targetOrder = new List<TargetInfo>(nonHostileList);
        else
            targetOrder = new List<TargetInfo>(hostileList);
        // Preferences without a sort of their own, including Smart and Hated, start from the angle
        // order.
        if (targetPref == TargetPref.Angle)
            targetOrder.Sort(new Comparison<TargetInfo>((a, b) => CompareAngle(a, b)));
        else if (targetPref == TargetPref.Distance)
            targetOrder.Sort(new Comparison<TargetInfo>((a, b) => CompareDistance(a, b)));
        else if (targetPref == TargetPref.Velocity)
            targetOrder.Sort(new Comparison<TargetInfo>((a, b) => CompareVelocity(a, b)));
        else if (targetPref == TargetPref.Health)
            targetOrder.Sort(new Comparison<TargetInfo>((a, b) => CompareHealth(a, b)));
        else if (targetPref == TargetPref.Name)
            targetOrder.Sort(new Comparison<TargetInfo>((a, b) => CompareName(a, b)));
        else if (targetPref == TargetPref.HealthPct)
            targetOrder.Sort(new Comparison<TargetInfo>((a, b) => CompareHealthPct(a, b)));
        else
            targetOrder.Sort(new Comparison<TargetInfo>((a, b) => CompareAngle(a, b)));
        if (targetPref == TargetPref.Smart)
            yield return StartCoroutine(RefreshSmartTargetList());
    }

    /// <summary>
    /// Ranks each candidate by angle, distance, velocity (only when this unit has a rigidbody) and
    /// health, sums the ranks into smart, and sorts by that sum. For example, ranks 0+2+1+0=3 lose
    /// to 1+0+0+1=2. It yields between passes.
    /// </summary>
    public virtual IEnumerator RefreshSmartTargetList()
    {
        if (targetOrder == null)
            yield break;
        List<TargetInfo> sortedList = new List<TargetInfo>(targetOrder);
        sortedList.Sort(new Comparison<TargetInfo>((a, b) => CompareAngle(a, b)));
        int i = 0;
        var enumerator = UnityScript.Lang.UnityRuntimeServices.GetEnumerator(sortedList);
        while (enumerator.MoveNext())
        {
            TargetInfo current = (TargetInfo) enumerator.Current;
            // The first pass assigns rather than adds, so earlier smart values do not carry over.
            current.smart = i;
            UnityScript.Lang.UnityRuntimeServices.Update(enumerator, (object) current);
            i++;
        }
        yield return null;
        sortedList.Sort(new Comparison<TargetInfo>((a, b) => CompareDistance(a, b)));
        i = 0;
        var enumerator2 = UnityScript.Lang.UnityRuntimeServices.GetEnumerator(sortedList);
        while (enumerator2.MoveNext())
        {
            TargetInfo current2 = (TargetInfo) enumerator2.Current;
            current2.smart += i;
            UnityScript.Lang.UnityRuntimeServices.Update(enumerator2, (object) current2);
            i++;
        }
        yield return null;
        if (myRigidbody)
        {
            sortedList.Sort(new Comparison<TargetInfo>((a, b) => CompareVelocity(a, b)));
            i = 0;
            var enumerator3 = UnityScript.Lang.UnityRuntimeServices.GetEnumerator(sortedList);
            while (enumerator3.MoveNext())
            {
                TargetInfo current3 = (TargetInfo) enumerator3.Current;
                current3.smart += i;
                UnityScript.Lang.UnityRuntimeServices.Update(enumerator3, (object) current3);
                i++;
            }
        }
        yield return null;
        if (sortedList == null)
            yield break;
        sortedList.Sort(new Comparison<TargetInfo>((a, b) => CompareHealth(a, b)));
        i = 0;
        var enumerator4 = UnityScript.Lang.UnityRuntimeServices.GetEnumerator(sortedList);
        while (enumerator4.MoveNext())
        {
            TargetInfo current4 = (TargetInfo) enumerator4.Current;
            current4.smart += i;
            UnityScript.Lang.UnityRuntimeServices.Update(enumerator4, (object) current4);
            i++;
        }
        yield return null;
        sortedList.Sort(new Comparison<TargetInfo>((a, b) => CompareSmart(a, b)));
        targetOrder = sortedList;
        // For the player, targetIndex is re-found after reordering so that cycling continues from
        // the held target.
        if ((target != null) && (myTransform == Zigfrak.player))
        {
            for (i = 0; i < sortedList.Count; i++)
            {
                TargetInfo info = sortedList[i];
                Transform thisTransform = info.transform;
                if (thisTransform == null)
                    continue;
                if (target == thisTransform)
                {
                    targetIndex = i;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Uses the game camera, otherwise Camera.main. With neither it returns Vector3.zero.
    /// </summary>
    public static Vector3 GetScreenPosition(Transform thisTransform)
    {
        if (Zigfrak.game)
            return GetScreenPosition(thisTransform, Zigfrak.game.mainCamera);
        if (Camera.main)
            return GetScreenPosition(thisTransform, Camera.main);
        return Vector3.zero;
    }

    public static Vector3 GetScreenPosition(Transform thisTransform, Camera thisCam)
    {
        // For a null transform it returns z = -1, the same sign WorldToScreenPoint gives for
        // points behind the camera.
        if (thisTransform == null)
            return new Vector3(0, 0, -1);
        Vector3 position = thisTransform.position;
        Vector3 screenPosition = thisCam.WorldToScreenPoint(position);
        return screenPosition;
    }

    public virtual void SetCombatUnit(CombatUnit thisUnit)
    {
        unit = thisUnit;
    }

    public virtual CombatUnit GetCombatUnit()
    {
        return unit;
    }

    public virtual TakeDamage GetTakeDamage()
    {
        return td;
    }

    public virtual TargetAcquire GetTargetTA()
    {
        return tta;
    }

    public virtual KillCount GetKillCount()
    {
        return kc;
    }

    /// <summary>
    /// True only when a hated combat target's TakeDamage reports the unit disabled. tta is the
    /// combat target's component whenever the combat target is hostile.
    /// </summary>
    public virtual bool HaveDisabledCombatTarget()
    {
        if ((combatTarget == null) || (tta == null))
            return false;
        if (ReputationForFaction(tta.faction) != Reputation.Hated)
            return false;
        TakeDamage damage = tta.GetTakeDamage();
        return (damage != null) && damage.IsUnitDisabled();
    }

    /// <summary>
    /// Ignores null and already-registered entries. The other Add methods do the same, so the
    /// registries hold no duplicates.
    /// </summary>
    public static void AddPickup(Pickup pickup)
    {
        if (!pickup)
            return;
        if (pickups.Contains(pickup))
            return;
        pickups.Add(pickup);
    }

    public static void RemovePickup(Pickup pickup)
    {
        pickups.Remove(pickup);
    }

    public static void AddInteract(Interactable interact)
    {
        if (!interact)
            return;
        if (interacts.Contains(interact))
            return;
        interacts.Add(interact);
    }

    public static void RemoveInteract(Interactable interact)
    {
        interacts.Remove(interact);
    }

    public static void AddTarget(TargetAcquire target)
    {
        if (!target)
            return;
        if (allTargets.Contains(target))
            return;
        allTargets.Add(target);
    }

    public static void RemoveTarget(TargetAcquire target)
    {
        allTargets.Remove(target);
    }

    /// <summary>
    /// Keeps statsTimer current while a reason to show stats holds: orthographic view for the
    /// player, a worn armor item, damage or missing shield, being mineable, in combat or disabled,
    /// or, when the option is on, recent player experience. Stats remain visible for 5 s after the
    /// last reason.
    /// </summary>
    public virtual bool ShouldShowStats()
    {
        bool isPlayer = IsPlayer();
        Item item = ((unit == null) || (unit.armorPort == null)) ? null : unit.armorPort.item;
        if (isPlayer && Zigfrak.game.mainCamera.orthographic)
            this.statsTimer = Time.time;
        else if ((item != null) && (item.durability < item.maxDurability))
            this.statsTimer = Time.time;
        else if (((td.health < td.maxHealth) || (td.shield < td.maxShield)) || (td.mineable || (td.InCombat() || td.IsUnitDisabled())))
            this.statsTimer = Time.time;
        else if (isPlayer && Options.showXPWithStats)
        {
            float lastUpdate = kc.LastUpdate(Metric.Experience);
            if (lastUpdate > this.statsTimer)
                this.statsTimer = lastUpdate;
        }
        return (Time.time < (this.statsTimer + 5));
    }

    /// <summary>
    /// Fully opaque until 4.8 s after statsTimer, then fades to 0 at 5 s. For example, at 4.9 s
    /// Lerp(5,0,0.9) gives 0.5.
    /// </summary>
    public virtual float StatsAlpha()
    {
        return Mathf.Clamp(Mathf.Lerp(5f, 0f, Time.time - (this.statsTimer + 4f)), 0f, 1f);
    }

    /// <summary>
    /// True when t must not be targeted. That covers null, inactive, untargetable or self; the dock
    /// this unit is docked at; for a non-station dummy, anything but the delegate; dummies unless
    /// the asker is the player side; imposter mismatch or imposter–player pairings; no TakeDamage;
    /// and projectiles, which are skipped for non-player units while a delegate exists and always
    /// when not listed in TargetBox.activeProjectiles.
    /// </summary>
    public virtual bool ShouldSkipTarget(TargetAcquire t)
    {
        if ((t == null) || (t.gameObject.activeInHierarchy == false))
            return true;
        if (t.targetable == false)
            return true;
        Transform transform = t.transform;
        if (transform == myTransform)
            return true;
        if (((unit != null) && (unit.dock != null)) && (((unit.dock.dockingState == DockingState.Docked) && (unit.dock.targetDock != null)) && (transform == unit.dock.targetDock.transform)))
            return true;
        bool haveDelegate = HaveDelegate();
        if ((isDummy && (isStation == false)) && (haveDelegate && (transform != Zigfrak.playerDelegate.transform)))
            return true;
        bool isPlayer = IsPlayer();
        bool isPlayerWeapon = false;
        if ((isPlayer == false) && (td != null) && haveDelegate && (td.dealer == Zigfrak.playerDelegate.transform))
            isPlayerWeapon = true;
        if ((t.isDummy && (isPlayer == false)) && (isPlayerWeapon == false))
            return true;
        // Imposters see only imposters, and non-imposters see only non-imposters.
        if (isImposter != t.isImposter)
            return true;
        if (isImposter && (haveDelegate && (transform == Zigfrak.playerDelegate.transform)))
            return true;
        if (t.isImposter && (isPlayer || isPlayerWeapon))
            return true;
        TakeDamage theirTD = t.GetTakeDamage();
        return ((theirTD == null) || ((haveDelegate && (IsPlayer() == false)) && theirTD.isProjectile)) || ((theirTD.isProjectile && (TargetBox.activeProjectiles.Contains(transform) == false)));
    }

    public virtual List<TargetInfo> DisplayOrder()
    {
        return displayOrder;
    }

    /// <summary>
    /// True until drawTargetOrderTimer passes; real time is used so that time scaling does not
    /// affect it.
    /// </summary>
    public static bool ShouldDrawTargetOrder()
    {
        return !(Time.realtimeSinceStartup > drawTargetOrderTimer);
    }

    /// <summary>
    /// Stops one fixed timestep before the display ends.
    /// </summary>
    public static bool ShouldUpdateTargetOrder()
    {
        return (Time.realtimeSinceStartup < (drawTargetOrderTimer - Time.fixedDeltaTime));
    }

    /// <summary>
    /// A positive v shows the order for v seconds of real time. Zero or less sets -1, which hides
    /// it at once.
    /// </summary>
    public static void SetDrawTargetOrderTimer(float v)
    {
        drawTargetOrderTimer = v > 0 ? Time.realtimeSinceStartup + v : -1f;
    }

    public virtual bool HaveDelegate()
    {
        if (Zigfrak.playerDelegate != null)
            return Zigfrak.playerDelegate.gameObject.active;
        return false;
    }

    /// <summary>
    /// True only for the component that is the active delegate's ta.
    /// </summary>
    public virtual bool IsPlayer()
    {
        if (HaveDelegate())
            return this == Zigfrak.playerDelegate.ta;
        return false;
    }

    /// <summary>
    /// Returns the first registered object whose name matches exactly, in registration order, or
    /// null.
    /// </summary>
    public static TargetAcquire GetTargetByName(string name)
    {
        var enumerator = UnityScript.Lang.UnityRuntimeServices.GetEnumerator(allTargets);
        while (enumerator.MoveNext())
        {
            TargetAcquire current = (TargetAcquire) enumerator.Current;
            if (current != null && current.name == name)
                return current;
        }
        return null;
    }
}
