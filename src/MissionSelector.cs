using System.Collections;
using UnityEngine;

[System.Serializable]
public class MissionSelector : MonoBehaviour
{
	public Texture2D splatMap;
	public Mission[] redSet;
	public Mission[] greenSet;
	public Mission[] blueSet;
	/// <summary>
	/// Used as both the coroutine wait and the offer spacing, in seconds.
	/// </summary>
	public float interval = 180;    // Interval between offering missions
	private float nextOffering = 0;
	public int minLevel = 10;
	/// <summary>
	/// Sector coordinates are taken to run from -galaxyRadius to +galaxyRadius on x and z.
	/// </summary>
	private float galaxyRadius = 32000;
	private Mission lastMission = null;
	public bool permitDuringScenario = false;
	public bool permitWhileDisabled = false;
	public bool autoAccept = false;
	System.Collections.Generic.List<Mission> missions;
	Mission missionInstance = null;

	// Restricts this component so it will only offer missions to the Player,
	// not any AI or NPCs.
	public bool requirePlayer = false;

	public bool onlyOnce = false;

	public MissionSelector()
	{
	}

	// Initializes offering missions
	public virtual void OnEnable()
	{
		SetNextOffering();
		StartCoroutine(SlowUpdate());
	}

	void SetNextOffering()
	{
		nextOffering = Time.time + interval;
	}

	IEnumerator SlowUpdate()
	{
		while (true)
		{
			// Checks happen only once per interval, so an offer may come up to nearly two
			// intervals after its due time.
			yield return new WaitForSeconds(interval);
			_SlowUpdate();
		}
	}

	// Check if it's time to offer mission, then offer
	public virtual void _SlowUpdate()
	{
		if (!Zigfrak.game)
			return;

		if (Time.time >= nextOffering) // Interval between offering missions
		{
			// The next slot is set before the checks, so a blocked offer waits a full interval.
			SetNextOffering();

			if (requirePlayer && transform.parent != Zigfrak.player)
				return;

			// Don't add a duplicate mission instance but allow for missionItem to be deleted.
			if (missionInstance)
				return;

			if (!Zigfrak.player ||
                Zigfrak.playerKC.GetMetric(Metric.Level) < minLevel ||
                (!permitWhileDisabled && Zigfrak.playerTD.IsUnitDisabled()) ||
                (!permitWhileDisabled && Zigfrak.playerTD.InCombat()) ||
                Zigfrak.game.positionManager.IsJumping() ||
                InventoryUI.GetPendingMission() != null ||
                (!permitDuringScenario && Mission.scenario != null) ||
                Zigfrak.playerDock.dockingState == DockingState.Docked ||
                SiegeSpawner.currentOffering != null)
			{
				return;
			}

			OfferMission();
		}
	}

	public virtual void OfferMission()
	{
		Color colour = new Color();
		if (splatMap)
		{
			// Calculate pixel to check in splatMap
			float splatX = (Zigfrak.game.positionManager.galaxySector.x + galaxyRadius)
                / (galaxyRadius * 2) * splatMap.width;
			float splatY = (Zigfrak.game.positionManager.galaxySector.z + galaxyRadius)
                / (galaxyRadius * 2) * splatMap.height;

			// Check pixel for colour
			colour = splatMap.GetPixel((int)splatX, (int)splatY);
		}
		else
			colour = Color.white;	// Since there's no splatmap, give all missions a chance

		// Add appropriate missions to the pool
		if (missions != null)
			missions.Clear();
		else missions = new System.Collections.Generic.List<Mission>();

		// Each channel above half opens its set, and white opens all three, so a mission in
		// several sets can be added to the pool more than once.
		if (colour.r > .5f)
		{
			foreach (Mission red in redSet)
			{
				// lastMission is never assigned in this class, so this check has no effect as
				// shown.
				if (!permitDuringScenario && lastMission && red.name == lastMission.name)
				{
					continue;
				}
				if (!AllowMission(red))
				{
					continue; // Don't add it to missions if player can't even accept it
				}
				missions.Add(red);
			}
		}
		if (colour.g > .5f)
		{
			foreach (Mission green in greenSet)
			{
				if (!permitDuringScenario && lastMission && green.name == lastMission.name)
				{
					continue;
				}
				if (!AllowMission(green))
				{
					continue; // Don't add it to missions if player can't even accept it
				}
				missions.Add(green);
			}
		}
		if (colour.b > .5f)
		{
			foreach (Mission blue in blueSet)
			{
				if (!permitDuringScenario && lastMission && blue.name == lastMission.name)
				{
					continue;
				}
				if (!AllowMission(blue))
				{
					continue; // Don't add it to missions if player can't even accept it
				}
				missions.Add(blue);
			}
		}

		if (missions.Count == 0)
		{
			return;
		}

		// Pick a random mission from the pool
		int offeringMission = UnityEngine.Random.Range(0, missions.Count);

		// Reference that mission for convenience!
		Mission scriptRef = missions[offeringMission];

		// Another check for scenario missions because it's not done before pool creation.
		if (Mission.scenario && Mission.scenario.name == scriptRef.name)
			return;

		// Play offering sound clip.
		Zigfrak.PlayClip(Zigfrak.game.missionOfferSound);

		// Load the prefab for the mission object, and its corresponding
		// Mission item from the database.
		if (autoAccept) {
			missionInstance = (Mission)Instantiate(scriptRef);
			missionInstance.name = scriptRef.name;
			Item missionItem = (Item)missionInstance.ItemReference();

			// Add the mission item to the Player's inventory.
			if (Zigfrak.playerInventory.AddItem(missionItem))
			{
				// Mission is accepted and player has room for it.
				// Open briefing window for newly accepted mission
				InventoryUI.SetInspectMission(missionInstance);
				// onlyOnce removes the selector after the first successful offer.
				if (onlyOnce)
					Destroy(gameObject);
			}
			else
			{
				// Mission was not accepted.
				Destroy(missionItem.gameObject);
				missionInstance = null;
			}
		} else {
			// Set pendingMissionObj and pendingMissionItem in InventoryUI.
			InventoryUI.SetPendingMission(scriptRef);

			// Don't offer hint more than once
			if (onlyOnce)
				Destroy(gameObject);
		}
	}

	// Check if the Player is able to accept mission.
	public static bool AllowMission(Mission mission)
	{
		// Reference player's kill history.
		KillCount playerKillCount = Zigfrak.playerKC;

		// Check if player has already accepted mission.
		foreach (Mission acceptedMission in Zigfrak.playerInventory.missions)
		{
			if (!acceptedMission)
				continue;

			if (acceptedMission.name == mission.name)
				return false;
		}

		// Check if mission has already been completed or failed and isn't repeatable.
		if (!mission.isRepeatable && playerKillCount.missionHistory.ContainsKey(mission.name))
			return false;

		// Check if player has completed all prereqs.
		if (mission.prereqs != null && mission.prereqs.Length > 0)
		{
			foreach (Mission preReq in mission.prereqs)
			{
				if (!preReq)
					continue;

				if (!playerKillCount.missionHistory.ContainsKey(preReq.name))
					return false;
			}
		}

		// Check if a mission is appropriate for a player's ship.
		if (!mission.IsShipAppropriate(Zigfrak.playerUnit))
			return false;

		// Check if mission is unfinished and considered unable to be accepted.
		if (mission.isUnfinished)
			return false;

		// Check if a mission requires login and skip
		if (mission.requiresRegistration && MasterMenu.hash == System.String.Empty)
			return false;

		// Check if player is near the location required for the mission.
		if (!mission.InRequiredArea())
			return false;

		return true;
	}

	public virtual void Main()
	{
	}
}
