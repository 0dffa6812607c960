/*
 * Plays the mission flow at the station reached from a new game: an offer is accepted and handed
 * in, followed by a timed second part, or it is declined, abandoned or left to fail. Results are
 * checked through captured screens and the saved files. Docked and Accepted build on each other,
 * so every test starts from the same dock and, where needed, an already accepted mission. Screens
 * are split on the -- separator lines in script order.
 */
using System.IO;
using Xunit;

/// <summary>Job 32, missions, played from the start at the Trading Post of Deep Forward A (its MissionEndpoint and stock).</summary>
public class MissionTests
{
	const string Docked = HostTests.NewGame + "key F\nwait 20\n";
	const string Accepted = Docked + "click Mission offer Scrap Run\nframes 1\nclick Accept Scrap Run\nframes 1\n";

	[Fact]
	public void StationOfferIsAcceptedHandedInAndItsTimedFollowUpHandedInRemotely()
	{
		string dir = HostTests.NewDataFolder();
		string[] screens = HostTests.Play(Docked + "click Mission offer Scrap Run\nframes 1\nscreen\nclick Accept Scrap Run\nframes 1\nscreen\nclick Hand in Scrap Run\nframes 2\nscreen\n"
			+ "key I\nframes 2\nscreen\nkey Semicolon\nframes 2\nscreen\nkey F\nwait 3\nscreen\nclick Hand in Scrap Run (Part 2)\nframes 2\nscreen\n", dir).Split("\n--\n");
		Assert.Contains("Label: «Mission List» (L) shows your progress. Sign for this crate of scrap, Maverick, and hand it in.", screens[0]);
		Assert.Contains("Button: Scrap Metal", screens[1]);
		Assert.Contains("Button: Objective Scrap Run (Completed): Hand the scrap in at Deep Forward A.", screens[1]);
		Assert.Contains("Button: Objective Scrap Run (Part 2) (InProgress, 2:00 left): Data Core: 1/2", screens[2]);
		Assert.DoesNotContain("Mission offer Scrap Run", screens[2]);
		// Handing in writes a tier checkpoint that holds the 500 credits and the mission's name.
		string checkpoint = File.ReadAllText(Path.Combine(dir, "Player-BBQ.txt.Tier_00"));
		Assert.Contains("i\tcurrency.Trade\t500", checkpoint);
		Assert.Contains("s\tmissions.0.name\tScrap Run", checkpoint);
		Assert.Contains("Button: Use Bomb", screens[3]);
		foreach (string reward in new[] { "500 Credits", "Experience: 22", "HumanResearch: 5", "MineralResource: 20", "SpecPoint: 1", "SkillPoint: 1" })
			Assert.Contains("Label: " + reward + "\n", screens[4]);
		Assert.Contains("Label: Data Core: 2/2", screens[5]);
		Assert.Contains("Label: Mission: Scrap Run (Part 2) (Completed)", screens[5]);
		Assert.Contains("Label: The Enforcer fleet now controls Deep Forward.", screens[6]);
		Assert.DoesNotContain("Objective Scrap Run", screens[6]);
	}

	[Fact]
	public void TheHandedInCheckpointIsListedInTierSnapshots()
	{
		string dir = HostTests.NewDataFolder();
		HostTests.Play(Accepted + "click Hand in Scrap Run\nframes 2\n", dir);
		Assert.Contains("Button: Maverick (L1/Deep Forward A)\n", HostTests.Play("frames 120\nclick Manage Saves\nframes 10\nclick Tier Snapshots\nframes 10\nscreen\n", dir));
	}

	[Fact]
	public void ResumingDuringTheFollowUpLeavesOneDataCore()
	{
		string dir = HostTests.NewDataFolder();
		// quit ends the first run right after the hand-in, while the follow-up is still running.
		HostTests.Play(Accepted + "click Hand in Scrap Run\nframes 2\nquit\n", dir);
		string s = HostTests.Play("frames 120\nclick Resume Game\nframes 600\nkey I\nframes 2\nscreen\n", dir);
		// After resuming, exactly one Data Core is in the hold, matching the 1/2 count, so
		// resuming added no second core.
		Assert.Single(System.Text.RegularExpressions.Regex.Matches(s, "Label: Data Core, level 1"));
		Assert.Contains("Data Core: 1/2", s);
	}

	[Fact]
	public void MissionSelectorOffersInSpaceWithTheTokensPutIn()
	{
		// Ninety seconds in space bring the offer without docking, with the pilot's call sign put
		// into its text.
		string screen = HostTests.Play(HostTests.NewGame + "wait 90\nscreen\n");
		Assert.Contains("Label: Mission offered: Scrap Run", screen);
		Assert.Contains("Label: «Mission List» (L) shows your progress. Sign for this crate of scrap, Maverick, and hand it in.", screen);
	}

	[Fact]
	public void DeclineLeavesTheOfferAndAbandonRemovesTheMissionAndItsCargo()
	{
		// Declining keeps the offer listed. Abandoning after acceptance removes the objective and
		// the scrap cargo and offers the mission again.
		string[] screens = HostTests.Play(Docked + "click Mission offer Scrap Run\nframes 1\nclick Decline Scrap Run\nframes 1\nscreen\n"
			+ "click Mission offer Scrap Run\nframes 1\nclick Accept Scrap Run\nframes 1\nclick Show Inventory\nframes 1\nclick Abandon Scrap Run\nframes 2\nscreen\n").Split("\n--\n");
		Assert.Contains("Button: Mission offer Scrap Run", screens[0]);
		Assert.DoesNotContain("Objective Scrap Run", screens[0]);
		Assert.Contains("Label: Aborted mission: Scrap Run", screens[1]);
		Assert.DoesNotContain("Use Scrap Metal", screens[1]);
		Assert.DoesNotContain("Objective Scrap Run", screens[1]);
		Assert.Contains("Button: Mission offer Scrap Run", screens[1]);
	}

	[Fact]
	public void MissedTimeFailsTheTimedMission()
	{
		// Waiting 122 seconds runs past the 2:00 limit, so the follow-up shows Failed with its
		// count still at 1/2.
		string screen = HostTests.Play(Accepted + "click Hand in Scrap Run\nframes 2\nwait 122\nscreen\n");
		Assert.Contains("Button: Objective Scrap Run (Part 2) (Failed): Data Core: 1/2", screen);
	}
}
