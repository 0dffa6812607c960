/*
 * Runs the player's death and respawn. OnDeath starts the _OnDeath coroutine on the game object,
 * because a static method has no MonoBehaviour of its own. The coroutine strips active effects,
 * hides the player, wears down equipped gear, and deducts credits and experience. After a
 * one-second wait it stores two absolute times in the static fields cameraTime and respawnTime.
 * LateUpdate polls those times every frame: it holds a black fade until respawn, switches to the
 * cinema camera, then puts the player back and applies respawnEffects; a value of zero means
 * nothing is pending.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Boo.Lang.Runtime;
using UnityEngine;
using UnityScript.Lang;
[Serializable]
public class ContinueGame : MonoBehaviour
{
	public GUISkin skin;
	public bool drawGUI;
	public bool didSubscribe;
	/// <summary>
	/// Applied on every respawn: powerups are spawned, sent "Apply" and recycled at once, while
	/// other items apply their effect for their own timeToLive.
	/// </summary>
	public Item[] respawnEffects;
	[NonSerialized]
	private static CameraModeToggler toggler;
	[NonSerialized]
	public static float respawnTime;
	[NonSerialized]
	private static float cameraTime;
	public virtual void LateUpdate()
	{
		// Before respawnTime the fade is re-forced to black each frame; with respawnTime at zero,
		// Time.time is already past it, so no fade is forced.
		if (!(Time.time >= respawnTime) && Fader.current != null)
		{
			Fader.current.SetFadeIn(Color.black);
		}
		// cameraTime is set 0.5 s earlier than respawnTime, so the cinema switch happens first;
		// the else means a frame that switches the camera never also respawns.
		if (!(cameraTime <= 0) && !(Time.time <= cameraTime))
		{
			if (!toggler)
			{
				toggler = CameraModeToggler.current;
			}
			toggler.SetToCinema();
			cameraTime = 0;
		}
		else
		{
			if (!(respawnTime <= 0) && !(Time.time <= respawnTime))
			{
				Zigfrak.player.rotation = Quaternion.identity;
				Zigfrak.player.position = PositionManager.origin + new Vector3(5, 5, -25000);
				// Zeroing velocity keeps momentum from before death out of the new life.
				Zigfrak.player.GetComponent<Rigidbody>().velocity = Vector3.zero;
				Zigfrak.player.gameObject.SetActive(true);
				if (Fader.current != null)
				{
					Fader.current.SetFadeOut();
				}
				Zigfrak.Throw(ZigEvent.Spawned, Zigfrak.player.gameObject, null);
				// Clearing respawnTime makes this respawn block run only once per death.
				respawnTime = 0;
				Item item;
				int xM = 0;
				Item[] engaged = respawnEffects;
				int bM = engaged.Length;
				while (xM < bM)
				{
					Item effect = engaged[xM];
					if (effect.type == ItemType.Powerup)
					{
						item = Item.Spawn(effect.name);
						item.SendMessage("Apply", Zigfrak.playerInventory);
						item.Recycle();
						item = null;
					}
					else
					{
						effect.ApplyEffect(Zigfrak.playerInventory, effect.timeToLive);
					}
					xM++;
				}
				Item cloakItem = Zigfrak.playerUnit.cloakPort.item;
				if (cloakItem != null)
				{
					// Raised through ThrowDelayed when the cloak port holds an item, after the
					// Spawned event above.
					Zigfrak.ThrowDelayed(ZigEvent.UsedItem, cloakItem.gameObject, null);
				}
			}
		}
	}
	public static void OnDeath()
	{
		((MonoBehaviour)Zigfrak.game).StartCoroutine(_OnDeath());
	}
	public static IEnumerator _OnDeath()
	{
		Inventory inventory = Zigfrak.playerInventory;
		// The loop walks a copy of the effects, and the original list is cleared after it.
		List<Item> effects = new List<Item>(inventory.effects);
		IEnumerator enumerator = UnityRuntimeServices.GetEnumerator(effects);
		while (enumerator.MoveNext())
		{
			object obj = enumerator.Current;
			if (!(obj is Item))
			{
				obj = RuntimeServices.Coerce(obj, typeof(Item));
			}
			Item effect = (Item)obj;
			if (effect == null)
			{
			}
			else if (effect.transform.parent != ItemRecycler.current.transform)
			{
				effect.Recycle();
				UnityRuntimeServices.Update(enumerator, effect);
			}
		}
		inventory.effects.Clear();
		Zigfrak.player.gameObject.SetActive(false);
		Zigfrak.playerTD.ResetStates();
		float duraHit = default(float);
		IEnumerator enumerator2 = UnityRuntimeServices.GetEnumerator(inventory.equippedInventory.Slots());
		while (enumerator2.MoveNext())
		{
			object obj = enumerator2.Current;
			if (!(obj is Item))
			{
				obj = RuntimeServices.Coerce(obj, typeof(Item));
			}
			Item item = (Item)obj;
			// Only persistent items with a nonzero maximum durability that are engines, weapons or
			// shields take damage.
			if (item == null || !item.persistent || item.maxDurability == 0)
			{
				continue;
			}
			if (item.type != ItemType.Engine && (item.type != ItemType.Weapon && item.type != ItemType.Shield))
			{
				continue;
			}
			// Loss is 15% of the maximum: an item with maxDurability 200 loses 30, so one sitting
			// at 25 drops to -5 and is destroyed.
			duraHit = item.maxDurability * 0.15f;
			UnityRuntimeServices.Update(enumerator2, item);
			item.durability = item.durability - duraHit;
			UnityRuntimeServices.Update(enumerator2, item);
			// A durability of exactly zero also counts as destroyed.
			if (!(item.durability > 0))
			{
				SubtitleConsole.Write(RuntimeServices.op_Addition(RuntimeServices.op_Addition("Your ", item.name), " was destroyed!"), Zigfrak.game.red);
				UnityRuntimeServices.Update(enumerator2, item);
				inventory.Unequip(item);
				UnityRuntimeServices.Update(enumerator2, item);
				inventory.RemoveItem(item);
				UnityRuntimeServices.Update(enumerator2, item);
				item.Recycle();
				UnityRuntimeServices.Update(enumerator2, item);
				// Each damaged item costs one frame, which spreads the work over several frames.
				yield return null;
			}
			else
			{
				yield return null;
			}
		}
		SubtitleConsole.Write("Your equipped items suffer a 15% durability loss.", Zigfrak.game.yellow);
		bool hadDeathPenalty = false;
		string penaltyString = string.Empty;
		int tradeCredits = Zigfrak.playerKC.GetCurrency(CurrencyType.Trade);
		// 2.5% of trade credits, truncated and capped at 10,000,000: 50,000 credits lose 1,250,
		// while 39 credits give 0.975, which truncates to zero and adds no penalty.
		int loseTradeCredits = (int)Mathf.Clamp(tradeCredits * 0.025f, 0, 10000000);
		if (loseTradeCredits != 0)
		{
			Zigfrak.playerKC.DeductCurrency(CurrencyType.Trade, loseTradeCredits);
			hadDeathPenalty = true;
			penaltyString = RuntimeServices.op_Addition(penaltyString, RuntimeServices.op_Addition(TargetAcquireUI.ShortNumber(loseTradeCredits), " Credits"));
		}
		int experience = Zigfrak.playerKC.GetMetric(Metric.Experience);
		// 2.5% of experience, truncated: 1,000 XP loses 25, and under 40 XP nothing is lost.
		int loseExperience = (int)(experience * 0.025f);
		if (loseExperience != 0)
		{
			Zigfrak.playerKC.SetMetric(Metric.Experience, experience - loseExperience);
			if (hadDeathPenalty)
			{
				// Joins both losses into a message of the form "Death penalty: X Credits and Y
				// XP."
				penaltyString = RuntimeServices.op_Addition(penaltyString, " and ");
			}
			hadDeathPenalty = true;
			penaltyString = RuntimeServices.op_Addition(penaltyString, RuntimeServices.op_Addition(TargetAcquireUI.ShortNumber(loseExperience), " XP"));
		}
		if (hadDeathPenalty)
		{
			SubtitleConsole.Write(RuntimeServices.op_Addition(RuntimeServices.op_Addition("Death penalty: ", penaltyString), "."), Zigfrak.game.yellow);
		}
		yield return new WaitForSeconds(1f);
		// Measured after the one-second wait: the cinema camera starts about one second later and
		// the respawn about 1.5 seconds later.
		cameraTime = Time.time + 1f;
		respawnTime = Time.time + 1.5f;
	}
	public virtual void Main()
	{
	}
}
