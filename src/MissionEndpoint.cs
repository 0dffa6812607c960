using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class MissionEndpoint : MonoBehaviour
{
	public Mission[] missions;

	// ====== Static functions =======

	// Hand in the active mission.
	public static void HandinMission(Mission mission)
	{
		// Without a player inventory nothing can be checked or rewarded, so the hand-in is
		// silently dropped.
		Inventory playerInventory = Zigfrak.playerInventory;
		if (!playerInventory)
			return;

		// Check that mission is really complete.
		if (!mission.IsComplete(playerInventory))
		{
			StatusConsole.Write("Mission \"" + mission.name + "\" is not yet complete.");
			return;
		}

		// Draw reward cargo items, if any.
		List<Item> spawnedItems = new List<Item>();
		List<Inventory> rewardInventories = new List<Inventory>();
		bool rewardItemsFit = true;

		// Get reference to the inventory receiving the rewards.
		Inventory rewardInventory;
		// Items go to the bank or the player's cargo, but credits, research and resources further
		// down always go to the player inventory.
		if (mission.sendRewardToBank)
			rewardInventory = Zigfrak.game.playerBank;
		else
			rewardInventory = playerInventory;

		// Get reference to player's kill history.
		KillCount playerKillCount = Zigfrak.playerKC;
		// A key in missionHistory means the mission was handed in before; the value itself is
		// never read here.
		Dictionary<string, bool> missionHistory = playerKillCount.missionHistory;

		// Determine whether to use repeatable rewards.
		bool useRepeatableRewards = mission.useRepeatableRewards && missionHistory.ContainsKey(mission.name);

		// Calculate non-choice rewards.
		Item[] rewardItems;
		// Repeatable rewards apply only from the second hand-in on, and they also skip the choice
		// rewards and all currency, research, resource and metric rewards.
		if (!useRepeatableRewards)
			rewardItems = mission.rewardItems;
		else
			rewardItems = mission.repeatableRewardItems;

		Mission mref = null;
		List<Item> itemStack = new List<Item>();
		Item itemToStack = null;
		if (rewardItems != null && rewardItems.Length != 0)
		{
			foreach (Item reward in rewardItems)
			{
				itemToStack = reward;
				itemStack.Add(itemToStack);
			}
		}
		// Calculate choice rewards.
		if (!useRepeatableRewards && mission.rewardChoiceItems != null && mission.rewardChoiceItems.Length != 0)
		{
			int i;
			for (i = 0; i < mission.rewardChoiceItems.Length; i++)
			{
				// rewardChoiceActive is indexed in step with rewardChoiceItems and must be at
				// least as long.
				if (!mission.rewardChoiceActive[i])
					continue;

				itemStack.Add(mission.rewardChoiceItems[i]);    // Add choice reward to item list.
			}
		}

		// Spawn a copy of each reward item and try to add it to the reward inventory.
		int index;
		for (index = 0; index < itemStack.Count; index++)
		{
			itemToStack = itemStack[index];
			if (itemToStack == null)
				continue;

			// Rewards are spawned as copies by name, so the mission's reward templates are never
			// handed out directly.
			Item itemD = Item.Spawn(itemToStack.name);
			itemD.name = itemToStack.name;

			if (itemToStack.type == ItemType.Mission)
			{
				Mission mReference = itemD.MissionReference();
				// Is this a previously failed narrative that we've just redone?
				if (mReference.prereqs != null && mReference.prereqs.Length > 0)
				{
					// Clear completed follow-ups.
					for (int x = 0; x < mReference.prereqs.Length; x++)
					{
						// Clearing the slot changes the spawned mission's prereq array, so this
						// mission no longer blocks that follow-up in HavePrereqs or AllowMission.
						mref = mReference.prereqs[x];
						if (!mref)
							continue;

						if (mref.name == mission.name)
							mReference.prereqs[x] = null; // mission was in the follow up list, so clear it
					}
				}
			}

			// Containers stay locked until every reward has fit; the unlock pass below reports
			// only locked items as received.
			if (itemD.type == ItemType.Container)
				itemD.locked = true;

			if (rewardInventory.AddItem(itemD))
			{
				if (mission.sendRewardToBank)
					StatusConsole.Write("Deposited in your bank:", itemD);

				if (itemD.type == ItemType.Mission)
				{
					Mission mRef = itemD.MissionReference();
					if (mRef.isMinigame)
						InventoryUI.SetInspectMission(mRef);
				}
			}
			else
			{
				// A starter item that does not fit does not cancel the hand-in.
				if (!itemD.isStarterItem)
					rewardItemsFit = false; // can't give mission reward because there's no room in player's inventory
			}

			// Spawned items and their target inventories are recorded at matching indices so a
			// failed hand-in can undo each add.
			spawnedItems.Add(itemD);
			rewardInventories.Add(rewardInventory);
		}

		// Free up itemStack
		itemStack.Clear();
		itemStack = null;

		itemToStack = null;

		// Unlock all the rewards.
		if (rewardItemsFit)
		{
			foreach (Item item in spawnedItems)
			{
				if (!item.locked)
					continue;

				item.locked = false;
				StatusConsole.Write("Received:", item);
			}
		}

		// Award other rewards only if player picked up mission reward.
		if (rewardItemsFit && useRepeatableRewards)
		{
			// Adding experience from repeatable reward.
			int experience = (int)(mission.repeatableRewardExperience * .01f * playerKillCount.XPForLevel());
			// Repeatable experience is a percentage of the XP needed for the current level, e.g.
			// 25 with XPForLevel 4000 gives 0.25 * 4000 = 1000.
			if (experience != 0)
				playerKillCount.AddMetric(Metric.Experience, experience);
		}
		else if (rewardItemsFit)
		{
			// Adding credits from mission reward
			if (mission.rewardCurrencyAmount > 0)
				playerInventory.AddCredits(mission.rewardCurrencyAmount,
                                           mission.rewardCurrencyType);

			// Adding research from mission reward
			if (mission.rewardResearchAmount > 0)
				playerInventory.AddResearch(mission.rewardResearchType,
                                            mission.rewardResearchAmount, 0);

			// Adding resources received
			int i;
			// rewardResourceAmount must be at least as long as rewardResourceType; the same holds
			// for the metric arrays.
			for (i = 0; i < mission.rewardResourceType.Length; i++)
			{
				ResourceType resourceType = mission.rewardResourceType[i];
				int amount = mission.rewardResourceAmount[i];
				playerInventory.AddResource(resourceType, (int)amount, 0);
			}

			// Adding metrics received
			for (i = 0; i < mission.rewardMetricType.Length; i++)
			{
				Metric metricType = mission.rewardMetricType[i];
				int amount = mission.rewardMetricAmount[i];
				// Experience metrics are percentages of the level's XP as well, e.g. 10 with
				// XPForLevel 2000 gives 200; other metrics are added as stated.
				if (metricType == Metric.Experience)
					amount = (int)(mission.rewardMetricAmount[i] * .01f * playerKillCount.XPForLevel());

				if (amount > 0)
					playerKillCount.AddMetric(metricType, amount);
			}

			// Recorded only on the first-time reward path; a repeatable hand-in leaves the history
			// as it was.
			missionHistory[mission.name] = true;
		}
		else
		{
			// Not enough room for cargo.
			// Take the spawned items back out and recycle them.
			StatusConsole.Write("No space for reward items in inventory, please make room.");
			int i;
			// Every spawned item is removed from the inventory it was given to and recycled,
			// including ones that did fit, so a later attempt starts again from nothing.
			for (i = 0; i < spawnedItems.Count; i++)
			{
				Item inItem = spawnedItems[i];
				Inventory inInventory = rewardInventories[i];

				// remove it from Inventory, but not from itemList
				itemToStack = inItem;
				inInventory.RemoveItem(inItem);
				itemToStack.Recycle();
			}
		}

		spawnedItems.Clear();
		spawnedItems = null;
		rewardInventories.Clear();
		rewardInventories = null;

		// The mission stays in the inventory and no required items are taken, so the player can
		// hand it in again after making room.
		if (!rewardItemsFit)
			return; // don't process completing mission yet, player needs to return to endpoint

		// Remove any prereqs required from the player.
		Item requireItem;
		// The loop runs over requireItems but reads requireItemCounts at the same index, so the
		// two arrays must line up.
		if (mission.requireItemCounts.Length > 0)
		{
			int i;
			for (i = 0; i < mission.requireItems.Length; i++)
			{
				requireItem = mission.requireItems[i];
				string missionName = requireItem.name;

				// Unequip the item if it's in the equipped inventory.
				List<Item> equippedItemList = playerInventory.equippedInventory.GetItems(missionName);
				// Required items are unequipped first so that the deduction below can reach them.
				if (equippedItemList != null)
				{
					foreach (Item theItem in equippedItemList)
						playerInventory.Unequip(theItem);
				}

				// Remove from eligible starterItems
				if (requireItem.isStarterItem)
				{
					Item gsiStarterItem = Zigfrak.game.playerStarterItems.GetItem(missionName);
					if (gsiStarterItem)
					{
						Zigfrak.game.playerStarterItems.RemoveItem(gsiStarterItem);
						Destroy(gsiStarterItem.gameObject);
					}
				}

				// Deduct (consume) the appropriate amount of item charges or currency
				int amount = mission.requireItemCounts[i];
				// A currency requirement costs credits of its type; any other requirement uses up
				// charges of the named item.
				if (requireItem.type == ItemType.Currency)
				{
					playerInventory.DeductCredits(amount, requireItem.currencyType);
					StatusConsole.Write("You pay "
                                      + string.Format(InventoryUI.numberFormat, amount),
                                        requireItem);
				}
				else
					// Remove charges.
					playerInventory.ConsumeCharges(amount, missionName);
			}
		}

		Zigfrak.game.playerStarterItems.PurgeMissionItems(mission.name);
		playerInventory.PurgeMissionItems(mission.name);

		// Finally fully remove the mission from player inventory.
		playerInventory.RemoveItem(mission.ItemReference());
		// Handled after all rewards and deductions, so follow-up checks below still read the
		// mission's fields from this object.
		Destroy(mission.gameObject);
		if (Mission.scenario == mission)
			Mission.scenario = null;

		// Resume game if paused, like if the briefing was paused.
		if (Time.timeScale == 0)
			Zigfrak.ResumeGame();

		// Followup missions.
		// Only assign followup missions that are repeatable or weren't completed already.
		if (mission.followupMission &&
			(mission.followupMission.isRepeatable || !missionHistory.ContainsKey(mission.followupMission.name)))
		{
			// Check to see if followup mission has any prereqs
			// otherwise it's always assigned...
			bool assignMission = true;
			// A follow-up that was handed in before must meet repeatablePrereqs; a new one must
			// meet its normal prereqs, and empty lists let it through.
			if (missionHistory.ContainsKey(mission.followupMission.name))
			{
				if (mission.followupMission.repeatablePrereqs != null &&
                    mission.followupMission.repeatablePrereqs.Length != 0)
				{
					assignMission = HavePrereqs(mission.followupMission.repeatablePrereqs);
				}
			}
			else if (mission.followupMission.prereqs != null && mission.followupMission.prereqs.Length > 0)
				assignMission = HavePrereqs(mission.followupMission.prereqs);

			// Create the new mission...
			if (assignMission)
			{
				// The follow-up is instantiated from the template and keeps the template's name,
				// because history and prereq checks match by name.
				Mission mRef = (Mission)Instantiate(mission.followupMission);
				mRef.name = mission.followupMission.name;
				if (playerInventory.AddItem(mRef.ItemReference()))
					InventoryUI.SetInspectMission(mRef);
				else
				{
					Debug.LogError("Failed to add followup mission \"" + mRef.name + "\"");
					Destroy(mRef.gameObject);
				}
			}
		}
		else
		{
			// Onto the next part of the scenario
			if (Mission.scenario)
				InventoryUI.SetInspectMission(Mission.scenario);
		}

		// Listeners such as MissionItemSpawner despawn items on this event by mission name.
		Zigfrak.Throw(ZigEvent.HandedInMission, mission.gameObject, null);

		Debug.Log("Handed in mission \"" + mission.name + "\" at " + Time.realtimeSinceStartup);

		if (mission.completionBanner != String.Empty)
		{
			// Show the mission completion banner
			GameObject go = new GameObject();
			LocationText locationTextComponent = null;

			locationTextComponent = (LocationText)go.AddComponent(typeof(LocationText));
			locationTextComponent.text = mission.completionBanner;
		}

		if (mission.flipSectorToFaction != Faction.None)
		{
			if (mission.flipSectorName == String.Empty)
				Sector.FlipCurrentSector(mission.flipSectorToFaction);
			else
				Sector.FlipNamedSector(mission.flipSectorName, mission.flipSectorToFaction);
		}

		if (mission.saveCheckpoint)
		{
			// Force save game of current state
			SaveGame.SavePrefs();
			GhettoPrefs.Save();
			// The checkpoint is a copy of the save file that SavePrefs has just filled and Save
			// written, named with the mission's suffix.
			string st = GhettoPrefs.Filename() + "." + mission.saveCheckpointFilename;
			if (System.IO.File.Exists(st))
			{
				// If it exists, rotate out old checkpoint
				GhettoPrefsInstance.RotateFile(st, 5);
				System.IO.File.Delete(st);
			}
			System.IO.File.Copy(GhettoPrefs.Filename(), st); // create checkpoint save file
		}

		// Clear LastChance attempts if changing whether permanent or temporary
		if (mission.clearLastChance)
		{
			Zigfrak.playerTD.ClearLastChance();
		}
	}

	// Check if player has all the required missions.
	public static bool HavePrereqs(Mission[] prereqs)
	{
		bool havePrereqs = true;
		Dictionary<string, bool> missionHistory = Zigfrak.playerKC.missionHistory;
		// Null prereq slots, such as ones cleared on hand-in, are skipped; an empty array counts
		// as met.
		foreach (Mission preReq in prereqs)
		{
			if (!preReq)
				continue;

			if (!missionHistory.ContainsKey(preReq.name))
			{
				havePrereqs = false;
				break;
			}
		}

		return havePrereqs;
	}

	public virtual void Main()
	{
	}
}
