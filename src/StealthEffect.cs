/*
 * Runs a cloak on the unit that owns this item. While the cloak is engaged, the owner's mesh wears
 * the cloaking materials, its TargetAcquire is untargetable and its highlight stays indigo. Three
 * paths drive the state: OnEvent handles item, jump-drive and unequip events; _SlowUpdate runs
 * every eighth of a second, drops the cloak when conditions fail and can raise it automatically;
 * OnDisable restores everything directly. Only _SlowUpdate fills the cached unit, ta and td, so
 * OnEvent ignores item use until one tick has run. _Engage saves the original materials that
 * _Disengage and OnDisable put back.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class StealthEffect : MonoBehaviour{
	/// <summary>
	/// Captured by _Engage from the owner's renderer. While this is empty, _Disengage refuses to
	/// finish and OnDisable skips restoring.
	/// </summary>
	public Material[] originalMaterials;
    public Material[] cloakingMaterial;
    public bool engaged;
    private Item item;
    public bool playerOnly;
    public CloakingFieldEffectDisabler effectDisabler;
    private Item effectItem;
    private CombatUnit unit;
    private TargetAcquire ta;
    private TakeDamage td;
    public bool tractorHasPriority;
    [System.NonSerialized]
    public static string armorMeshName = "Armor Mesh";
	
    public virtual void DeactivateStealth()
    {
        SetEngaged(false);
    }
    public virtual void Awake()
    {
        item = transform.GetComponent<Item>();
        if (GetComponent<Camera>())
        {
            GetComponent<Camera>().enabled = false;
        }
        Zigfrak.Sub(ZigEvent.UsedItem, gameObject);
        Zigfrak.Sub(ZigEvent.UsedJumpDrive, gameObject);
        Zigfrak.Sub(ZigEvent.UnequippedItem, gameObject);
    }
    public virtual void SetEngaged(bool newState)
    {
        if (!item.owner)
        {
            return;
        }
        // With tractorHasPriority set, an engage request is dropped while any TractorEffect under
        // the owner is engaged. Disengage requests still go through.
        if (tractorHasPriority)
        {
            if (newState)
            {
                var isTractored = false;
                var i = 0;
                var components = item.owner.GetComponentsInChildren(typeof(TractorEffect));
                for (i = 0; i < components.Length; i++)
                {
                    TractorEffect component = (TractorEffect) components[i];
                    if (component.engaged)
                    {
                        isTractored = true;
                        break;
                    }
                }
                if (isTractored)
                {
                    return;
                }
            }
        }
        // The border colour follows the request even when the state does not change, or when the
        // engage or disengage below fails.
        if (newState)
        {
            item.borderColor = Zigfrak.game.yellow;
        }
        else
        {
            item.borderColor = Color.white;
        }
        // engaged flips only when the helper reports success, so a failed _Disengage (no saved
        // materials) leaves the cloak marked on.
        if (!engaged && newState)
        {
            if (_Engage())
            {
                engaged = true;
            }
        }
        else
        {
            if (engaged && !newState)
            {
                if (_Disengage())
                {
                    engaged = false;
                }
            }
        }
    }
	
    public virtual void OnEvent(RegistrarEvent @event)
    {
        // Jump-drive use is handled before the obj1 check, so every subscribed cloak disengages
        // whichever object the event names.
        if (@event.eventName == ZigEvent.UsedJumpDrive)
        {
            SetEngaged(false);
            return;
        }
        if (!@event.obj1)
        {
            return;
        }
        GameObject obj1 = @event.obj1;
        // The remaining events count only when they name this item's own object.
        if (obj1.transform != transform)
        {
            return;
        }
        if (@event.eventName == ZigEvent.UnequippedItem)
        {
            SetEngaged(false);
            return;
        }
        if (@event.eventName != ZigEvent.UsedItem)
        {
            return;
        }
        Item it = obj1.GetComponent<Item>();
        if (!it)
        {
            return;
        }
        if (!unit)
        {
            return;
        }
        // These gates apply only to turning the cloak on; an engaged cloak can always be toggled
        // off here.
        if (!engaged)
        {
            if (unit.dock != null)
            {
                if (unit.dock.dockingState != DockingState.None)
                {
                    it.IssueUsedWhileDockedWarning();
                    return;
                }
            }
            if (unit.td.IsUnitDisabled())
            {
                StatusConsole.Write("Can't cloak while disabled");
                return;
            }
            // Requires four seconds since the last hit. With a hit at 10.0, pressing at 13.5 fails
            // and pressing at 14.0 succeeds.
            if (!(Time.time >= td.LastHit() + 4f))
            {
                StatusConsole.Write("Can't cloak while taking damage!");
                return;
            }
        }
        SetEngaged(!engaged);
    }
    public virtual void OnDisable()
    {
        StopAllCoroutines();
        // engaged is cleared before the early returns, so a disabled cloak is not left marked
        // engaged even when nothing is restored.
        engaged = false;
        if (originalMaterials == null || originalMaterials.Length == 0)
        {
            return;
        }
        if (!item.owner)
        {
            return;
        }
        MeshRenderer r = GetRenderer();
        if (r != null)
        {
            r.materials = originalMaterials;
        }
        unit.hl.ReinitMaterials();
        if (ta)
        {
            ta.targetable = true;
        }
        if (effectItem)
        {
            effectItem.Recycle();
        }
        if (GetComponent<Camera>())
        {
            GetComponent<Camera>().enabled = false;
        }
    }
    public virtual void OnEnable()
    {
        StartCoroutine(SlowUpdate());
    }
    IEnumerator SlowUpdate()
    {
        while (true)
        {
            // Runs about eight times a second.
            yield return new WaitForSeconds(0.125f);
            _SlowUpdate();
        }
    }
    void _SlowUpdate()
    {
        if (!Zigfrak.game)
        {
            return;
        }
        // Ticks do nothing for items not in use by a port, items held by the starter-items or bank
        // holders, and playerOnly items held by anyone but the player.
        if (!item.owner || !item.inUseByPort)
        {
            return;
        }
        if (item.owner == Zigfrak.game.playerStarterItems.transform)
        {
            return;
        }
        if (item.owner == Zigfrak.game.playerBank.transform)
        {
            return;
        }
        if (playerOnly && item.owner != Zigfrak.player)
        {
            return;
        }
        // The CombatUnit is fetched again only when the owner changed. The cached ta and td used
        // by OnEvent and the helpers are refreshed on every tick.
        if (!unit || unit.transform != item.owner)
        {
            unit = item.owner.GetComponent<CombatUnit>();
        }
        Dock dock = unit.dock;
        ta = unit.ta;
        td = unit.td;
        VectorThrust thrust = unit.thrust;
        // Points the unit's thrust back at this cloak on every tick.
        if (thrust && thrust.stealth != this)
        {
            thrust.stealth = this;
        }
        bool isUnitDisabled = td.IsUnitDisabled();
        bool inCombat = false;
        // The player counts as in combat for four seconds after the last combat action; other
        // owners use td.InCombat() instead.
        if ((item.owner == Zigfrak.player))
        {
            inCombat = (Time.time < td.LastCombatAction() + 4f);
        }
        else
        {
            inCombat = td.InCombat();
        }
        bool isAtLeastRequiredArea = item.InRequiredArea();
        if (engaged)
        {
            unit.hl.ConstantOn(Zigfrak.game.indigo);
            if (dock != null)
            {
                // Docking, disablement, combat or leaving the required area drops an active cloak.
                // With no dock, only the last three conditions apply.
                if (dock.dockingState != DockingState.None || (isUnitDisabled || (inCombat || !isAtLeastRequiredArea)))
                {
                    SetEngaged(false);
                }
            }
            else if (isUnitDisabled || (inCombat || !isAtLeastRequiredArea))
            {
                 SetEngaged(false);
            }
        }
        else if (item.IsCooldownOver() && !playerOnly)
        {
            if (dock == null || dock.dockingState == DockingState.None)
            {
                if (!isUnitDisabled && !inCombat)
                {
                    if (isAtLeastRequiredArea)
                    {
                        SetEngaged(true);
                    }
                }
            }
        }
        if (engaged)
        {
            // Untargetability is reapplied on every tick while engaged, not only once in _Engage.
            if (ta.targetable)
            {
                ta.targetable = false;
            }
        }
    }
    MeshRenderer GetRenderer()
    {
        if (item.owner == null)
        {
            return null;
        }
        MeshRenderer myRenderer = item.owner.GetComponent<MeshRenderer>();
        // Falls back to the first direct child whose name equals the owner's name. If neither
        // exists the result is null, and callers then skip the material swap.
        if (myRenderer == null)
        {
            foreach (Transform t in item.owner)
            {
                if (t.name == item.owner.name)
                {
                    myRenderer = t.GetComponent<MeshRenderer>();
                    break;
                }
            }
        }
        return myRenderer;
    }
    bool _Disengage()
    {
        if (originalMaterials == null || originalMaterials.Length == 0)
        {
            return false;
        }
        if (!item.owner)
        {
            return false;
        }
        MeshRenderer theRenderer = GetRenderer();
        if (theRenderer != null)
        {
            theRenderer.materials = originalMaterials;
        }
        unit.hl.ReinitMaterials();
        if (ta)
        {
            ta.targetable = true;
        }
        unit.hl.ConstantOff();
        // The last-used time is stamped here, while _Engage clears it.
        item.SetLastUsedTime();
        if (effectItem)
        {
            effectItem.Recycle();
        }
        if (item.owner == Zigfrak.player)
        {
            if (GetComponent<Camera>())
            {
                GetComponent<Camera>().enabled = false;
            }
        }
        if (item.owner == Zigfrak.player)
        {
            Zigfrak.Flash();
        }
        CombatConsole.Write(this.name + " Fades!", Zigfrak.game.red, item.owner);
        return true;
    }
    bool _Engage()
    {
        if (!item.owner)
        {
            return false;
        }
        // Every component on the owner and its children that has a Disengage method receives this
        // message before the swap.
        item.owner.gameObject.BroadcastMessage("Disengage", SendMessageOptions.DontRequireReceiver);
        MeshRenderer myRenderer = GetRenderer();
        if (myRenderer != null)
        {
            // The originals are saved only when the first material is not already the cloak's, so
            // engaging twice does not overwrite them with cloak materials.
            if (cloakingMaterial[0].name != myRenderer.materials[0].name)
            {
                originalMaterials = myRenderer.materials;
            }
            myRenderer.materials = cloakingMaterial;
        }
        unit.hl.ReinitMaterials();
        if (ta)
        {
            ta.targetable = false;
        }
        unit.hl.ConstantOn(Zigfrak.game.indigo);
        item.ClearLastUsedTime();
        // The buff entry in the player inventory is made only for an active player owner that has
        // no active one already; otherwise a combat-log line is written.
        if (item.owner == Zigfrak.player && item.owner != null && item.owner.gameObject.activeInHierarchy
            && (effectItem == null || !effectItem.gameObject.activeInHierarchy))
        {
            effectItem = Zigfrak.game.genericEffect.ApplyEffect(Zigfrak.playerInventory, 0, this.name + "!");
            effectItem.isDebuff = false;
            effectItem.description = item.description;
            effectItem.image = item.image;
            effectItem.quality = item.quality;
        }
        else
        {
            CombatConsole.Write(item.name + "!", item.owner);
        }
        if (item.owner == Zigfrak.player)
        {
            if (GetComponent<Camera>())
            {
                GetComponent<Camera>().enabled = true;
            }
        }
        if (item.owner == Zigfrak.player && item.owner != null && item.owner.gameObject.activeInHierarchy)
        {
            Zigfrak.Flash();
        }
        // Reuses an existing CloakingFieldEffectDisabler on the owner or adds one, then points it
        // at this cloak.
        if (!effectDisabler)
        {
            effectDisabler = item.owner.GetComponent<CloakingFieldEffectDisabler>();
        }
        if (!effectDisabler)
        {
            effectDisabler = item.owner.gameObject.AddComponent<CloakingFieldEffectDisabler>();
        }
        if (effectDisabler)
        {
            effectDisabler.effect = this;
        }
        return true;
    }
}
