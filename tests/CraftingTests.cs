/*
 * Plays two scripted sessions from a new game that first finish the Scrap Run, then checks labels
 * on the captured screens. Paid is the shared prefix, and each test appends its own commands to
 * it. HostTests.Play returns the output of every "screen" command joined by "\n--\n", so after the
 * split screens[i] is the i-th screen in command order. The skills test passes its own data
 * folder, so that a second Play over the same folder resumes the saved game.
 */
using Xunit;

/// <summary>Jobs 33-34, crafting and skills, played from the start; the Scrap Run at Deep Forward A pays the credits, minerals and points they spend.</summary>
public class CraftingTests
{
	/// <summary>
	/// Both tests start from here: F and the 20-second wait reach the station, then the mission is
	/// offered, accepted and handed in, and the later commands spend what it pays.
	/// </summary>
	const string Paid = HostTests.NewGame + "key F\nwait 20\nclick Mission offer Scrap Run\nframes 1\nclick Accept Scrap Run\nframes 1\nclick Hand in Scrap Run\nframes 2\n";

	[Fact]
	public void TemplateIsLearnedRefusedWithoutMaterialsThenCraftedFromSalvage()
	{
		// Typing 2 asks for two Bombs, so the first screen shows the doubled count and the Alloy
		// still missing. The second and third screens come after typing 1 and starting, and then
		// three seconds later. The last two come after the bought crate is broken down, and after
		// the second craft.
		string[] screens = HostTests.Play(Paid + "click Buy Bomb Template\nframes 2\nwait 3\nkey Comma\nframes 2\nclick Craft Bomb\nframes 2\ntype 2\nframes 2\nscreen\n"
			+ "type 1\nclick Start crafting Bomb\nframes 2\nscreen\nwait 3\nscreen\n"
			+ "click Buy Salvage Crate\nframes 2\nkey I\nframes 2\nclick Inspect Salvage Crate\nframes 2\nclick Discombobulate Salvage Crate\nwait 2\nscreen\n"
			+ "key Comma\nframes 2\nclick Craft Bomb\nframes 2\nclick Start crafting Bomb\nwait 3\nscreen\n").Split("\n--\n");
		Assert.Contains("Label: Learned to make Payload:", screens[0]);
		Assert.Contains("Label: Craft Bomb x2", screens[0]);
		Assert.Contains("Label: Missing Alloy x4", screens[0]);
		Assert.Contains("Label: Making Bomb Template, 2s left", screens[1]);
		// Without Alloy the craft is refused, and the message names how many more are required.
		Assert.Contains("Label: Missing materials for", screens[2]);
		Assert.Contains("Label: Bomb: Requires 2 additional", screens[2]);
		Assert.Contains("Label: Discombobulated:", screens[3]);
		Assert.Contains("Button: Alloy", screens[3]);
		// The successful craft reports each material it used up.
		Assert.Contains("Label: Added Payload:", screens[4]);
		Assert.Contains("Label: Used 10 Mineral Resource", screens[4]);
		Assert.Contains("Label: Used 50 Trade", screens[4]);
		Assert.Contains("Label: Used 2", screens[4]);
	}

	[Fact]
	public void SkillsAreLearnedWithPointsRefusedWhenLockedFiredAndKeptAfterARestart()
	{
		// A fresh folder holds this game's save, so the resumed Play below finds what was learned
		// here.
		string dir = HostTests.NewDataFolder();
		string[] screens = HostTests.Play(Paid + "key K\nframes 2\nclick Spec Specialist\nframes 2\nscreen\nclick Learn Specialist None\nframes 2\nclick Learn Specialist Tier1_0\nframes 2\n"
			+ "click Learn Specialist Tier2_1\nframes 2\nscreen\nclick Close specs\nframes 2\nkey V\nframes 30\nscreen\n", dir).Split("\n--\n");
		// The Scrap Run leaves one spec point and one skill point, and Tier1_0 shows as locked
		// until Specialist None is learned.
		Assert.Contains("Label: Spec points: 1, skill points: 1", screens[0]);
		Assert.Contains("Button: Learn Specialist Tier1_0: Hardened Hull (locked)", screens[0]);
		Assert.Contains("Label: Spec points: 0, skill points: 0", screens[1]);
		Assert.Contains("Label: Specialist Tier1_0: Hardened Hull (learned)", screens[1]);
		// Learning None and then Tier1_0 spends both points, so Tier2_1 is refused. After V and 30
		// frames, both the passive hull effect and the 10-second Overdrive are listed.
		Assert.Contains("Label: \"Deep Scan\" requires 2 Skill Points in Specialist.", screens[2]);
		Assert.Contains("Label: Effect Hardened Hull", screens[2]);
		Assert.Contains("Label: Effect Overdrive 10s", screens[2]);
		// A second Play over the same folder resumes the save, and the learned skills and the
		// passive effect are still there.
		string resumed = HostTests.Play("frames 120\nclick Resume Game\nframes 600\nscreen\nkey K\nframes 2\nscreen\n", dir);
		Assert.Contains("Label: Specialist None: Overdrive (learned)", resumed);
		Assert.Contains("Label: Specialist Tier1_0: Hardened Hull (learned)", resumed);
		Assert.Contains("Label: Effect Hardened Hull", resumed);
	}
}
