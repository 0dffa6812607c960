/*
 * Automatically uses an item for its owner when conditions on health, shield, combat, damage,
 * docking or chance hold. OnEnable starts a polling coroutine. Each tick of that coroutine checks
 * ownership, equip state, cooldown, area, level and disabled state, then caches the owner's
 * inventory, dock and TakeDamage. After that, useCase and every additional use case must pass
 * EvaluateThreshold. Armor, overshield and shield apply their effect, and other items are consumed
 * from the inventory.
 */
using UnityEngine;
using Boo.Lang.Runtime;
using UnityScript.Lang;
using System.Collections;

[System.Serializable]
public class AutoUseItem : MonoBehaviour
{
	private Item item;

	public bool npcOnly;

	public AutoUseCase useCase;
	public float threshold;

	public AutoUseCase[] additionalUseCases;
	/// <summary>
	/// Matched to additionalUseCases by index, so it needs at least as many entries.
	/// </summary>
	public float[] additionalThresholds;

	private Inventory inventory;
	private TakeDamage td;
	private Dock dock;

	public bool stationsCanUse;

	public bool requireEquipped;

	public bool messageOnly;
	public string message = string.Empty;

	public virtual void Awake()
	{
		item = (Item)GetComponent(typeof(Item));
	}

	public virtual void OnEnable()
	{
		if (item.owner == Zigfrak.player)
			item.SetLastUsedTime(false);

		StartCoroutine(SlowUpdate());

		return;
	}

	IEnumerator SlowUpdate()
	{
		float sleepTime = 0f;

		//this should take effect once, when items are equipped (used)
		if (item.type == ItemType.Armor || item.type == ItemType.Overshield || item.type == ItemType.Shield)
		{
			// Armor types poll once per item lifetime so their effect is reapplied about when it
			// expires.
			sleepTime = item.timeToLive;
		}
		//otherwise, poll regularly for any unknown conditions
		else
		{
			// The interval is computed once per enable; a 10 second cooldown at 60 fps gives about
			// 2.53 seconds, while a 1 second cooldown clamps up to 0.5.
			sleepTime = Mathf.Clamp(((item.Cooldown() * 0.25f) + (Time.deltaTime * 2)), 0.5f, 5);
		}

		while (true)
		{
			yield return new WaitForSeconds(sleepTime);
			_SlowUpdate();
		}
	}

	void _SlowUpdate()
	{
		//ignore bad/incomplete items
		if (!item)
			return;

		if (!item.owner || !item.ownerInventory)
			return;

		//gotta be equipped?
		if (requireEquipped)
			if (item.inUseByPort == null)
				return;

		//npcOnly
		if (npcOnly && item.owner == Zigfrak.player)
			return;

		//check cooldown
		if ((!item.IsCooldownOver()) || !item.InRequiredArea())
			return;

		//armor / overshield / shield must be in use by a port
		if (item.type == ItemType.Armor || item.type == ItemType.Overshield || item.type == ItemType.Shield)
			if (!item.inUseByPort)
				return;

		if (item.owner == Zigfrak.player)
			if (item.requireLevel > Zigfrak.playerKC.GetMetric(Metric.Level))
				return;

		//check inventory for level req (no peeking)
		inventory = item.ownerInventory;
		if (!inventory.ItemMeetsLevelReq(item))
			return;

		//don't use if we're disabled...
		CombatUnit cu = inventory.combatUnit;

		if (!cu)
			return;

		dock = cu.dock;
		// These are cached here because EvaluateThreshold reads them and needs them set before it
		// runs.
		td = cu.td;

		//check disabled state
		if (!item.canUseWhileDisabled)
			if (td.IsUnitDisabled())
				return;

		if (!stationsCanUse && cu.type == UnitType.Station)
			return;

		if (!EvaluateThreshold(threshold, useCase))
			return;

		//additional cases (and only show if we pass everything)
		if (additionalUseCases != null)
		{
			for (int i = 0; i < additionalUseCases.Length; i++)
				if (!EvaluateThreshold(additionalThresholds[i], additionalUseCases[i]))
					return;
		}
		// The message shows only after every condition passes, and messageOnly stops before using
		// the item.
		if (message != string.Empty)
		{
			SubtitleConsole.Write(message);
			if (messageOnly)
				return;
		}

		//armor is different... "use" it automatically
		if (item.type == ItemType.Armor || item.type == ItemType.Overshield)
		{
			Armor a = GetComponent<Armor>();
			a.ApplyEffect(item.subItem);
		}
		else if (item.type == ItemType.Shield)
		{
			Shield s = GetComponent<Shield>();
			s.ApplyEffect(item.subItem);
		}
		else
			item.ConsumeFromInventory(inventory);
	}

	/// <summary>
	/// Threshold cases compare against a fraction of the maximum; Health with 0.3 and maxHealth 200
	/// passes at health 60 or less. Random treats the threshold as a per-tick chance, damage cases
	/// use a 4 second window after the last hit, and any other case returns false.
	/// </summary>
	public virtual bool EvaluateThreshold(float thisThreshold, AutoUseCase thisUseCase)
	{
		bool canUse = false;
		switch (thisUseCase)
		{
			case AutoUseCase.Health:
				if (td.health <= td.maxHealth * 1f * thisThreshold)
					canUse = true;
				break;

			case AutoUseCase.Shield:
				if (td.shield <= td.maxShield * 1f * thisThreshold)
					canUse = true;
				break;

			case AutoUseCase.HealthAndShield:
				if (td.health + td.shield <= (td.maxHealth + td.maxShield) * 1f * thisThreshold)
					canUse = true;
				break;

			case AutoUseCase.InCombat:
				if (td.InCombat())
					canUse = true;
				break;

			case AutoUseCase.OutOfCombat:
				if (!td.InCombat())
					canUse = true;
				break;

			case AutoUseCase.TakingDamage:
				canUse = Time.time < (td.LastHit() + 4f);
				break;

			case AutoUseCase.NotTakingDamage:
				canUse = Time.time > (td.LastHit() + 4f);
				break;

			case AutoUseCase.Docking:
				if (dock && dock.dockingState == DockingState.Docking)
					canUse = true;
				break;

			case AutoUseCase.Random:
				if (Random.value < thisThreshold)
					canUse = true;
				break;
		}

		return canUse;
	}

	public virtual void Main()
	{
	}

}
