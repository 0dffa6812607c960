using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

[System.Serializable]
public class Template : MonoBehaviour
{
	public Item[] requireItems;
	public int[] requireItemCounts;
	public Metric[] requireMetrics;
	public int[] requireMetricCounts;
	public CurrencyType[] requireCurrency;
	public int[] requireCurrencyCounts;
	public bool oneTimeUse = false;
	
	private Item templateItem;
	[NonSerialized]
	private static Dictionary<string, int> prereqs;
	[NonSerialized]
	public static Item currentItem;
	
	public virtual void Awake()
	{
		templateItem = GetComponent<Item>();
	}
	
	public virtual void SetPending()
	{
		// clear
		InventoryUI.pendingTemplate = this;
		// Every pending dictionary is replaced before anything is added, because the calculation
		// steps below only accumulate into them with +=.
		InventoryUI.pendingTemplatePrereqs = new Dictionary<Template, int>();
		InventoryUI.missingTemplateItems = new Dictionary<Item, int>();
		InventoryUI.pendingTemplateOverflow = new Dictionary<Template, bool>();
		InventoryUI.pendingTemplateMetrics = new Dictionary<Metric, int>();
		InventoryUI.pendingTemplateCurrency = new Dictionary<CurrencyType, int>();
		InventoryUI.havePendingTemplateItems = new Dictionary<Item, int>();
		InventoryUI.missingMetrics = new Dictionary<Metric, int>();
		InventoryUI.missingCurrency = new Dictionary<CurrencyType, int>();
		
		// set
		InventoryUI.pendingTemplatePrereqs[this] = InventoryUI.pendingTemplateQuantity;
		// Prerequisites must be expanded first, because the resource, currency and overflow passes
		// read the quantities it fills in.
		AddPendingPrereqs();
		CalculateResourceCost();
		CalculateCurrencyCost();
		FindOverflowItems();
		// copy warning from overflow into its own string for convenience
		if (InventoryUI.pendingTemplateOverflow.ContainsKey(this))
		{
			List<string> warnings = new List<string>();
			bool warned = false;
			// look in inventory
			int invItems = Zigfrak.playerInventory.GetChargesCount(templateItem.subItem.name);
			// A zero count adds no warning, so templateLimitWarning is set to null when nothing of
			// the sub-item is held anywhere.
			if (invItems != 0)
			{
				warnings.Add(invItems + " charges in inventory");
				warned = true;
			}
			// look in equipment
			int equipItems =
				Zigfrak.playerInventory.equippedInventory.GetChargesCount(templateItem.subItem.name);
			if (equipItems != 0)
			{
				warnings.Add(equipItems + " charges already equipped");
				warned = true;
			}
			// look in bank
			int bankItems = Zigfrak.game.playerBank.GetChargesCount(templateItem.subItem.name);
			if (bankItems != 0)
			{
				warnings.Add(bankItems + " charges in your bank");
				warned = true;
			}
			// if anything has warnings, combine them
			if (warned)
				InventoryUI.templateLimitWarning = "(You have " + string.Join(", ", warnings.ToArray()) + ".)";
			else
				InventoryUI.templateLimitWarning = null;
		}
		SetMissingMetrics();
		SetMissingCurrency();
		// Pruning runs last so the missing-metric and missing-currency passes still see this
		// template's own totals.
		RemovePendingListItems();
	}
	
	private void AddPendingPrereqs()
	{
		for (int i = 0; i < requireItems.Length; i++)
		{
			// if we need n of item, and are making m copies of this template,
			// then multiply n by m to see the full amount required
			Item reqItem = requireItems[i];
			int reqCount = requireItemCounts[i];
			// Scale the per-copy requirement by how many copies of this template are pending; for
			// example 3 per copy times 4 copies needs 12 charges.
			reqCount *= InventoryUI.pendingTemplatePrereqs[this];
			
			// find how much of this item we've already used with other templates
			int iSeenCount = 0;
			if (InventoryUI.havePendingTemplateItems.ContainsKey(reqItem))
				iSeenCount = InventoryUI.havePendingTemplateItems[reqItem];
			
			// look in the inventory for any required item(s)
			int usables = Mathf.Clamp(Zigfrak.playerInventory.GetChargesCount(reqItem.name) - iSeenCount, 0, reqCount);
			reqCount -= usables;
			
			// calculate how many tempate copies would be needed to cover the required charges for this item
			int iCount;
			if (reqItem.stackSize > 1)
				iCount = Mathf.CeilToInt(reqCount * 1f / (reqItem.stackIndex * 1f));
			else
				iCount = reqCount;
			
			// remember how many uses of the item in this prereq template we're using
			if (usables != 0)
				if (InventoryUI.havePendingTemplateItems.ContainsKey(reqItem)) InventoryUI.havePendingTemplateItems[reqItem]	+= usables;
				else InventoryUI.havePendingTemplateItems[reqItem] = usables;
			
			// check to see if this item also has a template that can make it
			Template template = TemplateForItem(reqItem);
			
			// if it doesn't, remember the missing items to display resources needed, otherwise
			// enter that template's pending quantity data into the dictionary
			if (template == null)
				if (InventoryUI.missingTemplateItems.ContainsKey(reqItem))
					InventoryUI.missingTemplateItems[reqItem] += iCount;
				else
					InventoryUI.missingTemplateItems[reqItem] = iCount;
			else
			{
				// The same sub-template can be reached from several parents, so quantities
				// accumulate rather than overwrite before recursing.
				if (InventoryUI.pendingTemplatePrereqs.ContainsKey(template))
					InventoryUI.pendingTemplatePrereqs[template] += iCount;
				else
					InventoryUI.pendingTemplatePrereqs[template] = iCount;
				// Recursion has no depth guard, so a template that requires its own item, directly
				// or through others, never terminates.
				template.AddPendingPrereqs();
			}
		}
	}
	
	private void CalculateResourceCost()
	{
		// iterate through templates we are in need of producing
		List<Template> templates = new List<Template>(InventoryUI.pendingTemplatePrereqs.Keys);
		// Keys are copied to a list before iterating, the same pattern used by the later passes
		// over the shared dictionaries.
		foreach (Template template in templates)
			for (int i = 0; i < template.requireMetrics.Length; i++)
			{
				Metric metric = template.requireMetrics[i];
				// the template's required amount of the metric resource
				// * how many times we need to produce this template = the resource count needed
				int count = template.requireMetricCounts[i] * InventoryUI.pendingTemplatePrereqs[template];
				if (count == 0)
					continue;
				// store the total count for this metric
				if (InventoryUI.pendingTemplateMetrics.ContainsKey(metric))
					InventoryUI.pendingTemplateMetrics[metric] += count;
				else
					InventoryUI.pendingTemplateMetrics[metric] = count;
			}
	}
	
	private void CalculateCurrencyCost()
	{
		// iterate through templates we are in need of producing
		List<Template> templates = new List<Template>(InventoryUI.pendingTemplatePrereqs.Keys);
		foreach (Template template in templates)
			for (int i = 0; i < template.requireCurrency.Length; i++)
			{
				CurrencyType currency = template.requireCurrency[i];
				// the template's required amount of the currency resource
				// * how many times we need to produce this template = the resource count needed
				int count = template.requireCurrencyCounts[i] * InventoryUI.pendingTemplatePrereqs[template];
				if (count == 0)
					continue;
				// store the total count for this currency
				if (InventoryUI.pendingTemplateCurrency.ContainsKey(currency))
					InventoryUI.pendingTemplateCurrency[currency] += count;
				else
					InventoryUI.pendingTemplateCurrency[currency] = count;
			}
	}
	
	private void SetMissingMetrics()
	{
		List<Metric> metrics = new List<Metric>(InventoryUI.pendingTemplateMetrics.Keys);
		// iterate through all the required metrics for ALL the templates to compare the totals
		foreach (Metric metric in metrics)
		{
			int inventory = Zigfrak.playerKC.GetMetric(metric);
			int required = InventoryUI.pendingTemplateMetrics[metric];
			// Only shortfalls are recorded; for example 5 held against 8 required stores 3, and a
			// surplus stores nothing.
			int delta = inventory - required;
			if (delta < 0)
				InventoryUI.missingMetrics[metric] = Mathf.Abs(delta);
		}
	}
	
	private void SetMissingCurrency()
	{
		List<CurrencyType> currency = new List<CurrencyType>(InventoryUI.pendingTemplateCurrency.Keys);
		// iterate through all the required currencies for ALL the templates to compare the totals
		foreach (CurrencyType c in currency)
		{
			int inventory = Zigfrak.playerKC.GetCurrency(c);
			int required = InventoryUI.pendingTemplateCurrency[c];
			int delta = inventory - required;
			if (delta < 0)
				InventoryUI.missingCurrency[c] = Mathf.Abs(delta);
		}
	}
	
	private void FindOverflowItems()
	{
		// iterate through templates we are in need of producing
		List<Template> templates = new List<Template>(InventoryUI.pendingTemplatePrereqs.Keys);
		foreach (Template template in templates)
		{
			// see if producing that item would violate the item limit
			Item reqItem = template.TemplateItem();
			// The last argument is false, unlike the one-argument call in CreateItemFromInventory.
			if (Zigfrak.playerInventory.HaveLimitForItem(reqItem.subItem, InventoryUI.pendingTemplatePrereqs[template], false))
				InventoryUI.pendingTemplateOverflow[template] = true;
		}
	}
	
	private void RemovePendingListItems()
	{
		// iterate through templates we are in need of producing to remove templates that need none produced
		List<Template> templates = new List<Template>(InventoryUI.pendingTemplatePrereqs.Keys);
		foreach (Template template in templates)
			if (template.name == this.name || InventoryUI.pendingTemplatePrereqs[template] == 0)
				InventoryUI.pendingTemplatePrereqs.Remove(template);
		// also remove empty metric values
		List<Metric> metrics = new List<Metric>(InventoryUI.pendingTemplateMetrics.Keys);
		foreach (Metric metric in metrics)
			if (InventoryUI.pendingTemplateMetrics[metric] == 0)
				InventoryUI.pendingTemplateMetrics.Remove(metric);
		// also remove empty currency values
		List<CurrencyType> currencies = new List<CurrencyType>(InventoryUI.pendingTemplateCurrency.Keys);
		foreach (CurrencyType currency in currencies)
			if (InventoryUI.pendingTemplateCurrency[currency] == 0)
				InventoryUI.pendingTemplateCurrency.Remove(currency);
		// also remove empty items values
		List<Item> items = new List<Item>(InventoryUI.missingTemplateItems.Keys);
		foreach (Item item in items)
			if (InventoryUI.missingTemplateItems[item] == 0)
				InventoryUI.missingTemplateItems.Remove(item);
		// also remove empty resources values
		List<Item> resources = new List<Item>(InventoryUI.havePendingTemplateItems.Keys);
		foreach (Item resource in resources)
			if (resource.name == templateItem.subItem.name || InventoryUI.havePendingTemplateItems[resource] == 0)
				InventoryUI.havePendingTemplateItems.Remove(resource);
		// also remove empty metrics
		List<Metric> missMetrics = new List<Metric>(InventoryUI.missingMetrics.Keys);
		foreach (Metric missMetric in missMetrics)
			if (InventoryUI.missingMetrics[missMetric] == 0)
				InventoryUI.missingMetrics.Remove(missMetric);
		// also remove empty currency
		List<CurrencyType> missCurrency = new List<CurrencyType>(InventoryUI.missingCurrency.Keys);
		foreach (CurrencyType missCurr in missCurrency)
			if (InventoryUI.missingCurrency[missCurr] == 0)
				InventoryUI.missingCurrency.Remove(missCurr);
	}

	public virtual Item TemplateItem()
	{
		return this.templateItem;
	}
	
	public static Template TemplateForItem(Item item)
	{
		Template template = null;
		// Returns the first template in the player's template slots whose subItem name equals the
		// item's name; null if none matches.
		foreach (Item t in Zigfrak.game.playerTemplates.Slots())
		{
			// sometimes the templates list will have null entries
			if (t == null)
				continue;
			else if (t.subItem == null)
			{
				Debug.LogWarning("BUG: " + t.name + " has no subItem");
				continue;
			}
			// this is a template that can create this item
			else if (t.subItem.name == item.name)
			{
				template = t.GetComponent<Template>();
				break;
			}
		}
		return template;
	}
	
	public virtual void QueueRecursively(int quantity)
	{
		int i;
		for (i = 0; i < requireItems.Length; i++)
		{
			// iterate through the prereq items
			Item reqItem = requireItems[i];
			// see if there's a template for this item
			Template template = TemplateForItem(reqItem);
			// if there is, queue up however many required times
			if (template)
			{
				int reqCount = 0;
				if (InventoryUI.pendingTemplatePrereqs.ContainsKey(template))
					reqCount  = InventoryUI.pendingTemplatePrereqs[template];
				// Sub-templates are queued before this one so their outputs come earlier in the
				// pipeline; the count comes from the last SetPending, and zero queues nothing.
				template.QueueRecursively(reqCount);
			}
		}
		// add this item quantity times
		for (i = 0; i < quantity; i++) ProductionPipeline.items.Add(templateItem);
	}
	
	public virtual bool HaveStuff(Inventory inventory)
	{	
		// first, check level requirements
		if (templateItem.requireLevel > 1 && Zigfrak.playerKC.GetMetric(Metric.Level) < templateItem.requireLevel)
		{
			StatusConsole.Write("Requires level " + templateItem.requireLevel + ":", Zigfrak.game.red, templateItem.subItem);
			return false;
		}
		
		bool ok = true;
		Dictionary<string, int> missing = new Dictionary<string, int>();
		Dictionary<string, int> missingR = new Dictionary<string, int>(); // "R" for "resources"
		int metricsFound;
		int metricCost;
		int charges = 0;
		Template t;
		int ind;
		KillCount kc = Zigfrak.playerKC;
		string metric = null;
		
		// check for limited resources that other waiting templates will consume before this one gets a chance
		if (requireMetrics != null && requireMetrics.Length > 0)
		{
			for (int i = 0; i < requireMetrics.Length; i++) // iterate through template metrics
			{
				metricsFound = kc.GetMetric(requireMetrics[i]);
				metricCost = requireMetricCounts[i];
				// see if any templates would consume the resource needed by this one
				foreach (Item item in ProductionPipeline.items)
				{
					// Other queued templates reserve their costs first; each queued entry
					// subtracts its count once for a matching metric, and the break stops a second
					// match in the same template.
					if (!item || item.type != ItemType.Template)
						continue;
					// don't test this item on itself
					else if (item.transform == transform)
						continue;
						
					t = item.GetComponent<Template>();
					// iterate through item's template metrics
					for (ind = 0; ind < t.requireMetrics.Length; ind++)
					{
						Metric potential = t.requireMetrics[ind];
						// Metric.None marks an empty array cell, so it never matches a
						// requirement.
						if (potential == Metric.None) // empty array cells yield Metric.None, so skip those
							continue;
						// if the metric used by any other item in the production pipeline is the same metric being
						// tested for by this function, subtract from the available count
						else if (potential == requireMetrics[i])
						{
							metricsFound -= t.requireMetricCounts[ind];
							break;
						}
					}
				}
				// see if this template would be able to build
				charges = metricsFound - metricCost;
				if (charges < 0)
				{
					// Splits a CamelCase enum name into words for display; for example "RawOre"
					// becomes "Raw Ore".
					metric = Regex.Replace("" + requireMetrics[i], "(\\B[A-Z])", " $1");
					// The shortfall is stored as a positive number; for example 2 available
					// against a cost of 5 records 3.
					missing[metric] = charges * -1;
					ok = false;
				}
			}
		}

		// check for limited resources that other waiting templates will consume before this one gets a chance
		int currencysFound;
		int currencyCost;
		if (requireCurrency != null && requireCurrency.Length > 0)
		{
			// iterate through template resources
			for (int i = 0; i < requireCurrency.Length; i++)
			{
				CurrencyType currency = requireCurrency[i];
				currencysFound = kc.GetCurrency(currency);
				currencyCost = requireCurrencyCounts[i];
				// see if any templates would consume the resource needed by this one
				foreach (Item item in ProductionPipeline.items)
				{
					if (!item || item.type != ItemType.Template)
						continue;
					// don't test this item on itself
					else if (item.transform == transform)
						continue;
						
					t = item.GetComponent<Template>();
					// iterate through item's template resources
					for (ind = 0; ind < t.requireCurrency.Length; ind++)
					{
						CurrencyType potentialC = t.requireCurrency[ind];
						if (potentialC == CurrencyType.None) // empty array cells yield CurrencyType.None, so skip those
							continue;
						// if the resource being used by any other item in the production pipeline is the
						// same resource being tested for by this function, subtract from the available count
						else if (potentialC == currency)
						{
							currencysFound -= t.requireCurrencyCounts[ind];
							break;
						}
					}
				}
				// see if this template would be able to build
				charges = currencysFound - currencyCost;
				if (charges < 0)
				{
					metric = Regex.Replace("" + requireCurrency[i], "(\\B[A-Z])", " $1");
					missing[metric] = charges * -1;
					ok = false;
				}
			}
		}
		
		Item parent = null;
		int reqCount;
		int havingcharges;
		Dictionary<Item, int> missingItems = new Dictionary<Item, int>();
		
		// fake an sum of overall charges needed by each template in the production pipeline
		// iterate through item resources
		for (int i = 0; i < requireItems.Length; i++)
		{
			parent = requireItems[i];
			reqCount = requireItemCounts[i];
			// Charge availability is computed against the player inventory regardless of the
			// inventory argument.
			havingcharges = Zigfrak.playerInventory.GetChargesCount(parent.name);
			
			// decrement actual charges from the pool we have available so we are at least
			// taking into account any templates at the front of the queue because we
			// run through the entire list before doing anything
			foreach (Item item in ProductionPipeline.items)
			{
				if (!item || item.type != ItemType.Template)
					continue;
				// don't test this item on itself
				else if (item.transform == transform)
					continue;
				
				t = item.GetComponent<Template>();
				
				// iterate through other items
				for (ind = 0; ind < t.requireItems.Length; ind++)
				{
					Item match = t.requireItems[ind];
					if (!match) // empty array cells yield null, so skip those
						continue;
					// if the resource used by any other template in the production pipeline is the
					// same resource being tested for, subtract from the available count
					else if (match.name == parent.name)
					{
						// Each other queued template reserves its count for the first matching
						// required item only.
						havingcharges -= t.requireItemCounts[ind];
						break;
					}
				}
			}
			// see if this template would be able to build
			charges = havingcharges - reqCount;
			if (charges < 0)
			{
				ok = false;
				missingItems[parent] = charges * -1;
			}
		}

		// show missing resources if something is missing
		if (!ok)
		{
			StatusConsole.Write("Missing materials for", Zigfrak.game.red, templateItem.subItem);
			// input errors for metric and currency resources
			foreach (string type in missing.Keys)
			{
				int resourceCount = missing[type];
				string label = type;
				// Adds a plain "s" for plurals when more than one unit is missing.
				if (resourceCount > 1)
					label += "s";
				StatusConsole.Write(templateItem.subItem.name + ": Requires " + resourceCount + " additional " +
					label, Zigfrak.game.yellow);
			}
			// missingR is never filled in this method, so this loop writes nothing.
			foreach (string type2 in missingR.Keys)
			{
				int resourceCount2 = missingR[type2];
				StatusConsole.Write(templateItem.subItem.name + ": Requires " + resourceCount2 + " additional " +
					type2, Zigfrak.game.yellow);
			}
			// this is slightly cheekier in that we may need to display plural item names, none of which have a cost
			// that's greater than one to pollute our buffer (for example, "x explosive charges"), so we check those
			// items for a > 1 stackSize to determine whether to display the "Requires n" message in the plural
			foreach (Item closeEnough in missingItems.Keys)
				if (closeEnough.stackSize > 1)
					StatusConsole.Write(templateItem.subItem.name + ": Requires " + missingItems[closeEnough] +
						" more charges of ", Zigfrak.game.yellow, closeEnough);
				else	
					StatusConsole.Write(templateItem.subItem.name + ": Requires " + missingItems[closeEnough] +
						" additional", Zigfrak.game.yellow, closeEnough);
		}
		
        // clean up stuff
        missing.Clear();
        missing = null;
        missingR.Clear();
        missingR = null;
        missingItems.Clear();
        missingItems = null;
		
		return ok;
	}
	
	public virtual bool CreateItemFromInventory(Inventory inventory)
	{
		bool ok = false;
		// special case -- see if we have enough charges to create the unlimited item already
		if (templateItem.subItem.itemLimit > 0 && inventory.HaveLimitForItem(templateItem.subItem))
			ok = false;
		else if (HaveStuff(Zigfrak.playerInventory))
		{
			KillCount kc = Zigfrak.playerKC;
			// currentItem holds the new item only while AddItem runs, so listeners during that
			// call can see which item was created.
			Item item = Item.Spawn(templateItem.subItem.name);
			// tell the missions that this item was created
			currentItem = item;
			// create in inventory; be careful not to get caught in an accidental loop
			if (!inventory.AddItem(item))
			{
				// A spawned item that cannot be stored is recycled, and no costs are taken.
				item.Recycle();
				StatusConsole.Write("Unable to add item to inventory:", Zigfrak.game.yellow, templateItem.subItem);
				ok = false;
			}
			else
			{
				// clear the current item field
				currentItem = null;
				templateItem.SetLastUsedTime();
				
				// take related resources
				string metric;
				int i = 0;
				if (requireMetrics != null && requireMetrics.Length > 0)
				{
					for (i = 0; i < requireMetrics.Length; i++)
					{
						Metric reqType = requireMetrics[i];
						// Costs are taken only after the item has been added, so a failed add
						// consumes nothing.
						kc.SetMetric(reqType, kc.GetMetric(reqType) - requireMetricCounts[i]);
						metric = Regex.Replace("" + reqType, "(\\B[A-Z])", " $1");
						StatusConsole.Write("Used " + requireMetricCounts[i] + " " + metric);
					}
				}
				if (requireCurrency != null && requireCurrency.Length > 0)
				{
					for (i = 0; i < requireCurrency.Length; i++)
					{
						CurrencyType reqType2 = requireCurrency[i];
						kc.DeductCurrency(reqType2, requireCurrencyCounts[i]);
						metric = Regex.Replace("" + reqType2, "(\\B[A-Z])", " $1");
						StatusConsole.Write("Used " + requireCurrencyCounts[i] + " " + metric);
					}
				}
				// take related charges
				Item parent = null;
				int charges = 0;
				for (i = 0; i < requireItems.Length; i++)
				{
					parent = requireItems[i];
					charges = requireItemCounts[i];
					// decrement items
					Zigfrak.playerInventory.ConsumeCharges(charges, parent.name);
					// write status
					StatusConsole.Write("Used " + charges, parent);
				}
				
				// delete one-shot templates
				if (oneTimeUse)
				{
					// A one-shot template removes itself from the inventory before destroying its
					// GameObject.
					inventory.RemoveItem(templateItem);
					Destroy(gameObject);
				}
				
				ok = true;
			}
		}
		return ok;
	}
}
