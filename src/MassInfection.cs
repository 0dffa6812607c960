/*
 * Converts matching targets once, after the item carrying it is owned by Zigfrak.player. A
 * one-second coroutine waits until the item exists, is active and has that owner. It then walks
 * every registered TargetAcquire, filters each by name or by faction, and applies the configured
 * targetability, faction, spawned item, mutator and station changes. After that single pass the
 * loop exits, so the effect runs again only when OnEnable starts a new coroutine. MakeStationEvil
 * turns a station unit into a Large unit whose child targeting, aiming and gunner parts act as
 * hostile attackers.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class MassInfection : MonoBehaviour{
    public Faction faction;
    public bool setTargetable;
    public Faction setFaction;
    public Item spawnItem;
    public UnitMutator applyMutator;
    public string requireTargetName;
    public bool downgradeStationType;
    private Item item;
	
    public MassInfection() {
		requireTargetName = string.Empty;
	}
	
    public virtual void Awake()
    {
        item = GetComponent<Item>();
    }
    public virtual void OnEnable()
    {
        StartCoroutine(SlowUpdate());
    }
    IEnumerator SlowUpdate()
    {
        while (true)
        {
            yield return new WaitForSeconds(1f);
            if (this.item == null || !this.item.gameObject.activeInHierarchy)
            {
                continue;
            }
            if (this.item.owner != null && this.item.owner == Zigfrak.player)
            {
                foreach (TargetAcquire ta in TargetAcquire.allTargets)
                {
                    if (ta == null || !ta.gameObject.activeInHierarchy)
                    {
                        continue;
                    }
                    // A non-empty requireTargetName replaces the faction filter entirely, so a
                    // target of any faction whose name matches is affected.
                    if (requireTargetName == string.Empty)
                    {
                        if (ta.faction != faction)
                        {
                            continue;
                        }
                    }
                    else
                    {
                        if (ta.name != requireTargetName)
                        {
                            continue;
                        }
                    }
                    CombatUnit unit = ta.GetCombatUnit();
                    if (!unit)
                    {
                        continue;
                    }
                    if (downgradeStationType)
                    {
                        if (unit.type == UnitType.Station)
                        {
                            MakeStationEvil(unit);
                        }
                    }
                    // Targetability is written for every match, so a false setTargetable hides
                    // targets as well. isImposter is cleared only when targets are being made
                    // targetable.
                    ta.targetable = setTargetable;
                    if (setTargetable && ta.isImposter)
                    {
                         ta.isImposter = false;
                    }
                    // The faction change is skipped when setFaction is None or equals the matched
                    // faction, where it would change nothing.
                    if (setFaction != faction && setFaction != Faction.None)
                    {
                        unit.SetFaction((int)setFaction);
                    }
                    if (spawnItem != null)
                    {
                        // This local shadows the field, which is why the field is read through
                        // this.item above. A spawned item that the inventory refuses is recycled
                        // instead of being left loose.
                        Item item = Item.Spawn(spawnItem.name);
                        if (!unit.inventory.AddItem(item))
                        {
                            item.Recycle();
                        }
                    }
                    if (applyMutator != null)
                    {
                        unit.addedMutatorItems = false;
                        unit.Mutate(applyMutator);
                    }
                }
                // Ends the coroutine after one full pass over the targets.
                break;
            }
        }
    }
    
    
    public virtual void MakeStationEvil (CombatUnit unit){
		unit.type = UnitType.Large;
		unit.EquipWeapons();
		unit.ta.targetable = true;
		
		// GetComponentsInChildren also returns components on the unit root and on nested children,
		// so every targeting part becomes an auto-acquiring hostile seeker.
		TargetAcquire[] components = unit.GetComponentsInChildren<TargetAcquire>();
		for (int a = 0; a < components.Length; a++){
			TargetAcquire acquire = components[a];
			acquire.isStation = false;
			acquire.autoAcquire = true;
			acquire.isDummy = false;
			acquire.shortAttentionSpan = true;
			acquire.targetType = TargetType.Hostile;
		}
		
		Guidance[] aims = unit.GetComponentsInChildren<Guidance>();
		for (int a = 0; a < aims.Length; a++){
			Guidance aim = aims[a];
			aim.wantShotAngle = 360;
			aim.wantTurnAngle = 360;
			aim.damping = 40;
		}
		
		Gunner[] gunners = unit.GetComponentsInChildren<Gunner>();
		for (int a = 0; a < gunners.Length; a++){
			// Lifetime is multiplied by 7.5; for example, a ttl of 2 becomes 15.
			gunners[a].ttl *= 7.5f;
		}
		
		// Removes StationRotation from the unit root and hides only the root's MeshRenderer; child
		// renderers are left unchanged.
		StationRotation component = unit.GetComponent<StationRotation>();
		Destroy(component);
		
		MeshRenderer armorRenderer = unit.GetComponent<MeshRenderer>();
		armorRenderer.enabled = false;
	}
}
