/*
 * Runs one global queue that discombobulates items, learns templates or crafts from templates, one
 * item at a time on real time. The queue and timing are static, so the enqueue methods and
 * `Update` share them. `Add`, `AddBatched` and `StartLearning` append items and open the pipeline
 * panel. `Update` takes the front item, sets its end time, and once that passes performs the
 * action and awards experience. `Remove` cancels either the running or a queued item.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using UnityScript.Lang;



[Serializable]
public class ProductionPipeline : MonoBehaviour
{
	[NonSerialized] public static Item currentItem;
	[NonSerialized] public static float startTime;
	[NonSerialized] public static float endTime;
	[NonSerialized] public static List<Item> items = new List<Item>();
	[NonSerialized] public static int maxSize = 255;
	[NonSerialized] public static bool queuePrereqs = true;
	public virtual void Awake()
	{
		// The static queue would otherwise keep entries from an earlier instance.
		items.Clear();

		currentItem = null;
	}
	public virtual void Update()
	{
		if (!Zigfrak.playerInventory)						return;

		if (currentItem == null && items.Count > 0)
		{

			currentItem = items[0];

			items.RemoveAt(0);
			// An item that tests false is dropped after being dequeued, and the next frame takes
			// the following entry.
			if (!currentItem)								{ return; }

			startTime 	= Time.realtimeSinceStartup;

			if (currentItem.type == ItemType.Template)
			{

				var cooldown 	= currentItem.cooldown;
				// Each item still queued cuts the cooldown by 10 percent, floored at 0.125 s. For
				// example, a 2 s cooldown with three items waiting gives 2 × 0.9³ = 1.458 s.
				for (var i = 0; i < items.Count; i++) { cooldown *= 0.9F; }

				if (!(cooldown >= 0.125F)) cooldown = 0.125F;
				endTime 	= startTime + cooldown;
				}
			else endTime	= startTime + 1.25F;

			// The status message uses the same three-way split that the completion branch below
			// uses.
			if (currentItem.type != ItemType.Template) { StatusConsole.Write("Discombobulating:", currentItem); 				}
			else if (currentItem.transform.parent == Zigfrak.player)
			{  StatusConsole.Write("Learning:"      , currentItem);                }
			else
			{  StatusConsole.Write("Crafting:"      , currentItem);                }

		}
		else if (currentItem != null && !(Time.realtimeSinceStartup < endTime))
		{
			var done = false;

			if (currentItem.type  != ItemType.Template)					// Discombobulation.
			{
					done = currentItem.Discombobulate();

			} else if (currentItem.transform.parent == Zigfrak.player)  		// Learning a template.
			{
					done = Zigfrak.game.playerTemplates.AddItem(currentItem);
					if (done)
					{
					Zigfrak.playerInventory.RemoveItem(currentItem);

					StatusConsole.Write("Learned to make " + currentItem.subItem.type + ":", Zigfrak.game.green, currentItem.subItem);
					}

			}
			else																// Production.
			{
					var template = currentItem.GetComponent<Template>();
					done 	 = template.CreateItemFromInventory(Zigfrak.playerInventory);
			}

			if (done)
			{
				     // Experience is a fraction of the player's `xpForLevel`, chosen by the
				     // produced item's type and halved for non-templates. For example, 10000 for a
				     // weapon template gives 25, and discombobulating a weapon gives (int)(25 ×
				     // 0.5) = 12.
				     var xp 			= Zigfrak.playerKC.xpForLevel;
				var item  = currentItem.type == ItemType.Template ? currentItem.subItem : currentItem;
				var type = item.type;
				if (type == ItemType.Weapon)  xp = (int)(xp * 0.0025F);
				else if (type == ItemType.Ship)   xp = (int)(xp * 0.005F);
				else if (type == ItemType.Ammo)   xp = (int)(xp * 0.0005F);
				else xp = (int)(xp * 0.00025F);
				if (currentItem.type != ItemType.Template) xp = (int)(xp * 0.5F);
				if (xp > 0) Zigfrak.playerKC.AddMetric(Metric.Experience, xp);
			}

			// Cleared whether or not the action succeeded, so a failed item is dropped and not
			// retried.
			currentItem = null;

		}

	}

	public static void StartLearning(Item item)
	{
	// Ignores an item that is already running or already queued.
	if (items.Count > maxSize)			 StatusConsole.Write("Production pipeline is full!", Zigfrak.game.red);

 	else if (item != currentItem &&
		         !items.Contains(item))
		{
			if (items.Count != 0)	StatusConsole.Write("Going to learn:", item);

			items.Add(item);

			// Scrolls to the top only when the panel was hidden, so an open panel keeps its scroll
			// position.
			if (!InventoryUI.drawPipeline) { InventoryUI.pipelineScrollPosition.y = 0;  }

			InventoryUI.drawPipeline = true;
		}
	}
	/// <summary>
	/// Unlike `StartLearning`, this does not check for duplicates. It rejects a template when the
	/// inventory is already at the limit for the produced item or lacks the materials.
	/// </summary>
	public static bool Add(Item item)
	{
			if (items.Count > maxSize)          { StatusConsole.Write("Production pipeline is full!", Zigfrak.game.red); return false; }

			var template 	= item.GetComponent<Template>();

			if (template)
			{
				if (Zigfrak.playerInventory.HaveLimitForItem(item.subItem)) 	return false;
				if (!template.HaveStuff(Zigfrak.playerInventory))							return false;
			}

			if (items.Count != 0)	StatusConsole.Write("Queued:", item);

			items.Add(item);

			if (!InventoryUI.drawPipeline) { InventoryUI.pipelineScrollPosition.y = 0;  }

			InventoryUI.drawPipeline = true;

			return true;

	}
	/// <summary>
	/// Skips both the template checks and the duplicate check, and reports only whether the queue
	/// had room.
	/// </summary>
	public static bool AddBatched(Item item)
	{
			if (items.Count > maxSize)          			 StatusConsole.Write("Production pipeline is full!", Zigfrak.game.red);

			else
			{

			if (items.Count != 0)	  StatusConsole.Write("Queued:", item);

			items.Add(item);

			if (!InventoryUI.drawPipeline) { InventoryUI.pipelineScrollPosition.y = 0;  }

			InventoryUI.drawPipeline = true;

			return true;
			}

		return false;
	}
	public static void Remove(Item item)
	{
		// Clearing `currentItem` makes the next `Update` start the next queued item.
		if (item == currentItem) { currentItem = null; StatusConsole.Write("Canceled:", Zigfrak.game.red, item); }

		else
		if (items.Remove(item))              																	  StatusConsole.Write("Canceled:", Zigfrak.game.red, item);

	}
	public static bool ContainsName(string itemName) // Test if an item is being produced, or is queued.
	{
		// The queue is scanned only when the running item does not match.
		var 		   inItems 	    = false; if (currentItem != null && currentItem.name == itemName)    { inItems = true; 	}
		else foreach (Item i in items) { if (i.name == itemName)               {inItems = true; break;}                }

		return inItems;
	}
}
