/*
 * Each galaxy test feeds a script of key, click, frames, wait and screen commands to the HostTests
 * helpers and checks the screen text it gets back. Screens appears to return one entry per screen
 * command, in order, so each index lines up with a point in its script. Seed(101) pins the random
 * galaxy events for the tests that pass it. XmlSpawnTests instead builds an XMLSpawn in this
 * process, calls its Start directly and inspects the children it creates.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static HostTests;

/// <summary>Jobs 13-15 from the start: the star map, jumps, wormholes and scripted jumps; sectors and their
/// fleets; NPC spawning. The galaxy beyond the named places is the game's own generators' (seeded), so its
/// names are fixed: Halcyon (Xenoid) lies 894 from Deep Forward, Frost out of range.</summary>
public class GalaxyTests
{
	/// <summary>Opens the map (which equips the drive, starting its cooldown) and zooms in to the level where systems show.</summary>
	const string MapAtZoom2 = "key M\nframes 3\nkey PageUp\nframes 2\nkey PageUp\nframes 2\n";

	[Fact]
	public void StarMapZoomsAndTheJumpKeyTakesTheShipToATargetInRangeOnly()
	{
		// The five screens are the map at zoom 0, the map after two PageUps, J pressed at once on
		// Frost, J again after 10 seconds, and the map after jumping to Halcyon.
		string[] s = Screens("key M\nframes 3\nscreen\nkey PageUp\nframes 2\nkey PageUp\nframes 2\nscreen\nclick Frost (\nkey J\nframes 2\nscreen\nwait 10\nkey J\nframes 2\nscreen\n"
			+ "click Halcyon (\nkey J\nwait 12\nkey M\nframes 3\nscreen\n");
		Assert.Contains("Label: Star Map: Deep Forward A in Deep Forward (Freerunner), zoom 0, jump range 1000", s[0]);
		Assert.DoesNotContain("Halcyon", s[0]);
		Assert.Contains("Button: Halcyon (894) unexplored", s[1]);
		Assert.Contains("Button: Frost (1312, out of range) unexplored", s[1]);
		// The first press fails on cooldown rather than range, because opening the map equipped
		// the drive and started its cooldown.
		Assert.Contains("Label: Jump failed: FTL drive cooling down (10s)", s[2]);
		// The limit of 1000 is the jump range shown on the first screen.
		Assert.Contains("Label: Jump failed: Frost is out of range (1312 > 1000)", s[3]);
		Assert.Contains("Label: Star Map: Halcyon in Halcyon (Xenoid), zoom 2", s[4]);
		Assert.Contains("Button: Deep Forward (894) Freerunner", s[4]);
	}

	[Fact]
	public void SlipgateSendsTheShipOnToBetaStationWhereItsStationIsSpawned()
	{
		// Closing the map and waiting 10 seconds before J lets the cooldown run out.
		string[] s = Screens("key M\nframes 3\nclick Slipgate\nkey M\nwait 10\nkey J\nwait 3\nscreen\nwait 12\nkey M\nframes 3\nscreen\n");
		Assert.Contains("Label: Slipgate", s[0]);
		Assert.Contains("Label: Star Map: Beta Station in Deep Forward (Freerunner)", s[1]);
		Assert.Contains("Button: Slipgate (0)", s[1]);
	}

	[Fact]
	public void WormholeGeneratorOpensAWormholeToTheJumpTargetOnceUndocked()
	{
		// The first use comes straight after buying, while still docked. Only the second use,
		// after key F and a 10-second wait, is expected to open the wormhole.
		string[] s = Screens("key F\nwait 20\nclick Buy Wormhole Generator\nframes 3\nkey M\nframes 3\nclick Beta Station\nkey M\nframes 3\nkey F11\nframes 3\nclick Use Wormhole Generator\nframes 3\nkey F11\nframes 3\nscreen\n"
			+ "key F\nwait 10\nkey F11\nframes 3\nclick Use Wormhole Generator\nframes 3\nscreen\nkey F11\nwait 15\nscreen\n");
		Assert.Contains("Label: Can't use Wormhole Generator while docked.", s[0]);
		Assert.Contains("Label: A wormhole to Beta Station appears...", s[1]);
		Assert.Contains("Label: Beta Station", s[2]);
		Assert.Contains("Label: Dock", s[2]);
	}

	[Fact]
	public void XenoidSectorShowsItsOwnerOnceVisitedAndSendsItsFleetWithEliteAndBoss()
	{
		// The 150-second wait after the jump gives the sector's fleet time to arrive before the
		// screen taken after Tab.
		string[] s = Screens(MapAtZoom2 + "click Halcyon (\nkey M\nwait 10\nkey J\nwait 150\nkey Tab\nframes 3\nscreen\nkey M\nframes 3\nscreen\n", null, Seed(101));
		Assert.Contains("Button: Elite Raider", s[0]);
		Assert.Contains("Button: Warlord Marauder", s[0]);
		Assert.Contains("Label: Star Map: Halcyon in Halcyon (Xenoid)", s[1]);
	}

	[Fact]
	public void HomesteadsAtmosphereRunsAtHomesteadOnlyAndAgainOnTheWayBack()
	{
		using (var p = new Session(NewDataFolder(), Seed(101)))
		{
			Assert.Contains("Star Map: Halcyon in Halcyon", p.Do(NewGame + "key M\nframes 3\nclick Homestead\nkey M\nwait 10\nkey J\nwait 10\n" + MapAtZoom2
				+ "click Halcyon (\nkey M\nframes 3\nkey J\nwait 12\nkey M\nframes 3\n"));
			// Errors is read and cleared under its lock. Later checks then see only what the
			// return trip logs.
			lock (p.Errors)
			{
				Assert.Contains("have last target Homestead", p.Errors.ToString());
				Assert.DoesNotContain("have last target Halcyon", p.Errors.ToString());
				// Without this clear, the next check would pass on the first visit's log line
				// alone.
				p.Errors.Clear();
			}
			Assert.Contains("Star Map: Homestead in Deep Forward", p.Do("click Homestead\nkey M\nwait 10\nkey J\nwait 10\nkey M\nframes 3\n"));
			lock (p.Errors)
				Assert.Contains("have last target Homestead", p.Errors.ToString());
		}
	}

	[Fact]
	public void SectorOwnerIsKeptInThePilotsPrefsForItsGalaxy()
	{
		string dir = NewDataFolder();
		Play(NewGame, dir);
		// Two owner entries for Deep Forward are added under different galaxy prefixes. The map
		// then shows Enforcer, so only the Nautilus entry (3) takes effect.
		File.AppendAllText(Path.Combine(dir, "Player-BBQ.txt"), "i\tNautilus.Deep Forward\t3\ni\tOtherGalaxy.Deep Forward\t2\n");
		string screen = Play("frames 120\nclick Resume Game\nframes 600\nkey M\nframes 3\nscreen\n", dir);
		Assert.Contains("Label: Star Map: Deep Forward A in Deep Forward (Enforcer)", screen);
		Assert.Contains("Button: Deep Forward (0) Enforcer", screen);
	}

	[Fact]
	public void AHostileNeighboursSkirmishFleetArrivesAtDeepForward()
	{
		// Twenty rounds of a 5-second wait plus a screen cover about 100 seconds of play. The
		// pattern accepts either neighbour's arrival message.
		string output = HostTests.Play(HostTests.NewGame + string.Concat(System.Linq.Enumerable.Repeat("wait 5\nscreen\n", 20)), null, Seed(101));
		Assert.Matches("Label: (A Xenoid fleet|An Enforcer patrol) is closing in!", output);
	}

	[Fact]
	public void ASkirmishLimitOfOneFactionKeepsTheNeighboursFleetsAway()
	{
		// The options are changed from the title screen before NewGame starts the run.
		string output = HostTests.Play("frames 120\nclick Game Options\nclick Skirmish factions -\nclick Skirmish factions -\nclick Done\n"
			+ HostTests.NewGame + string.Concat(System.Linq.Enumerable.Repeat("wait 5\nscreen\n", 20)), null, Seed(101));
		Assert.DoesNotContain(" is closing in!", output);
	}

	[Fact]
	public void HostilesArriveNearThePlayerWithTheIncomingAlertAndAreGoneOnAJump()
	{
		// Only one second after the jump toward Homestead, the alert is expected back at Green.
		string[] s = Screens("key M\nframes 3\nclick Beta Station\nkey M\nwait 10\nkey J\nwait 70\nscreen\nkey Tab\nframes 3\nscreen\nkey M\nframes 3\nclick Homestead\nkey M\nkey J\nwait 1\nscreen\n", null, Seed(101));
		Assert.Contains("Label: Incoming Xenoid units detected", s[0]);
		Assert.Contains("Button: Marauder", s[1]);
		Assert.Contains("Label: Alert Status: Green", s[2]);
	}

}

/// <summary>XMLSpawn run here on a file made here.</summary>
[Collection("Engine in this process")]
public class XmlSpawnTests
{
	[Fact]
	public void XmlSpawnPlacesACopyAtEachCoordsElementOnTheGalaxyLayer()
	{
		string xml = Path.Combine(NewDataFolder(), "stars.xml");
		// The other element has coords-like attributes but a different name, so it must not
		// produce a copy.
		File.WriteAllText(xml, "<map><coords x=\"1\" y=\"-2\" z=\"3.5\"/><other x=\"9\" y=\"9\" z=\"9\"/><coords x=\"0\" y=\"0\" z=\"-40\"/></map>");
		var spawn = new GameObject("Spawn").AddComponent<XMLSpawn>();
		spawn.transform.position = new Vector3(100, 0, 0);
		spawn.xmlPath = xml;
		spawn.prefab = new GameObject("Dust").transform;
		// Start is called by hand because no engine loop runs here.
		spawn.Start();
		var copies = spawn.transform.Cast<Transform>().ToArray();
		// Only the two coords elements yield copies, and they appear as children of the spawner in
		// document order.
		Assert.Equal(2, copies.Length);
		// The attribute values become the local position unchanged, including the fractional 3.5.
		Assert.Equal(new Vector3(1, -2, 3.5f), copies[0].localPosition);
		// The world position is the spawner's (100, 0, 0) plus the local (0, 0, -40), which shows
		// the copies sit in local space under the spawner.
		Assert.Equal(new Vector3(100, 0, -40), copies[1].position);
		Assert.Equal(8, copies[1].gameObject.layer);
	}
}
