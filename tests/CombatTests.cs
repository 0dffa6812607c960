/*
 * Drives the game end to end with command scripts run through Play and Session from HostTests,
 * then checks the HUD text, messages and save file that come back. Pilot prepares a data folder by
 * playing a new game through to quit and editing lines of the save it leaves, so a later script
 * can resume that pilot. Screens cuts the output on its "--\n" separator, and the tests index the
 * pieces to match the screen commands of their scripts. DamageRuleTests instead builds the damage
 * and XP components directly and calls their rules without running frames. Its xUnit collection
 * keeps the tests in that collection from running in parallel with one another.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using static HostTests;

/// <summary>Fighting from the start (jobs 21-24, 35): the Raider and the Hunter Marauder that Deep Forward A's spawners bring about a minute in.</summary>
public class CombatTests
{
	/// <summary>
	/// Tests that pass a folder from Pilot start with this and resume its saved game through the
	/// Resume Game button; the others start with NewGame.
	/// </summary>
	const string Resume = "frames 120\nclick Resume Game\nframes 600\n";
	/// <summary>
	/// Equips the Pulse Cannon into Port 1 between two F11 presses, then waits 55. The loot box
	/// test turns that wait into 58 with Replace("55", "58"), so 55 must remain the only such
	/// digits in this text.
	/// </summary>
	const string Equip = "key F11\nclick Equip Pulse Cannon\nclick Port 1\nkey F11\nwait 55\n";

	/// <summary>A pilot made by a new game and saved on quit, with the given prefs lines of the save changed.</summary>
	static string Pilot(params string[] set)
	{
		string dir = NewDataFolder(), file = Path.Combine(dir, "Player-BBQ.txt");
		// Playing a new game through to quit leaves the save file that the loop below edits.
		Play(NewGame + "quit\n", dir);
		string text = File.ReadAllText(file);
		foreach (string line in set)
		{
			// The key is everything before the last tab, so "i\tmetric.Experience\t222" gives the
			// key "i\tmetric.Experience". A line that starts with that key and a tab is replaced
			// whole; otherwise the new line is appended.
			string key = line.Substring(0, line.LastIndexOf('\t'));
			text = Regex.IsMatch(text, "(?m)^" + key + "\t") ? Regex.Replace(text, "(?m)^" + key + "\t.*$", line) : text + line + "\n";
		}
		File.WriteAllText(file, text);
		return dir;
	}

	/// <summary>The commands repeated n times.</summary>
	static string Times(int n, string commands) { return string.Concat(Enumerable.Repeat(commands, n)); }

	/// <summary>
	/// The tests read piece i as the output of the i-th screen command in their script.
	/// </summary>
	static string[] Screens(string output) { return output.Split("--\n"); }

	/// <summary>
	/// Gives -1 when no screen contains the text. The range and order checks of the tests then
	/// reject that value.
	/// </summary>
	static int First(string[] screens, string text) { return System.Array.FindIndex(screens, s => s.Contains(text)); }

	[Fact]
	public void TargetingLocksOnAndStepsThroughTheHostilesOnTheHud()
	{
		string[] s = Screens(Play("frames 120\nclick Game Options\nclick Require target lock\nclick Done\nclick New Game\ntype Maverick\nclick Commit\nclick Normal\nframes 600\n"
			+ "wait 58\nscreen\nkey Tab\nframes 2\nscreen\nframes 60\nscreen\nkey BackQuote\nframes 2\nscreen\n", null, Seed(1)));
		// s[0] is taken after wait 58, s[1] right after Tab, s[2] sixty frames later and s[3]
		// after BackQuote. The Raider starts out locked, Tab moves to the Hunter Marauder while
		// its lock is still acquiring, and BackQuote goes back to the Raider.
		Assert.Contains("Label: Incoming ", s[0]);
		// Accepts a block such as Raider, d: 6.3K, v: -12/s and an acquired lock with any further
		// labels, ending in a label of L and digits.
		Assert.Matches("Label: Raider\nLabel: d: 6\\.\\dK\nLabel: v: -?\\d+/s\nLabel: Lock: Acquired(\nLabel: .*)*\nLabel: L\\d+\n", s[0]);
		foreach (string hud in new[] { "Label: tex\n", "Texture: upArrow", "Texture: sideArrow" }) Assert.Contains(hud, s[0]);
		Assert.Contains("Label: Hunter Marauder\n", s[1]);
		Assert.Contains("Label: Lock: Acquiring", s[1]);
		Assert.Contains("Button: Raider\n", s[1]);
		Assert.Contains("Button: Hunter Marauder\n", s[1]);
		Assert.Contains("Label: Lock: Acquired", s[2]);
		Assert.Contains("Label: rightShieldTexture", s[2]);
		Assert.Contains("Label: rightHealthTexture", s[2]);
		Assert.Contains("Label: Raider\nLabel: d: ", s[3]);
	}

	[Fact]
	public void TheCompassDrawsItsHeadingStrips()
	{
		// Either strip may be drawn under its Inverted name, so the pattern accepts both forms.
		Assert.Matches("Texture: horizontalTexture(Inverted)?\nTexture: sideArrow\nTexture: verticalTexture(Inverted)?\n", Play(NewGame + "screen\n"));
	}

	[Fact]
	public void TheTargetedHostileGetsAMarkerOnTheCompass()
	{
		string[] s = Screens(Play(NewGame + "screen\nwait 55\nscreen\n", null, Seed(101)));
		Assert.Contains("Label: Raider\nLabel: d: ", s[1]);
		// Counts each horizontal marker drawn directly before a vertical one. Once the Raider is
		// targeted in s[1], there must be more such pairs than in s[0].
		int Markers(string x) => Regex.Matches(x, "Texture: horizontalMarker\nTexture: verticalMarker\n").Count;
		Assert.True(Markers(s[1]) > Markers(s[0]), s[1]);
	}

	[Fact]
	public void WeaponsAutofireInSiegeModeFireWithTheKeyAndRunOutOfAmmo()
	{
		// With only 12 Pulse rounds, the pilot must be out of ammo by the time Space is held.
		string dir = Pilot("i\tammo.Pulse\t12");
		// s[0] comes right after the F3 that engages siege mode, s[1] to s[16] come every 30
		// frames, s[17] follows the second F3, and s[18] follows holding Space through wait 20.
		string[] s = Screens(Play(Resume + Equip + "key Slash\nclick Place Siege Mode\nclick F3\nkey Slash\nkey F3\nframes 2\nscreen\n" + Times(16, "frames 30\nscreen\n")
			+ "key F3\nframes 2\nscreen\nhold Space\nwait 20\nscreen\n", dir, Seed(11)));
		Assert.Contains("Label: Siege weapons mode engaged", s[0]);
		// At least one of the 16 autofire screens must show a number followed by (Raider).
		Assert.Contains(s.Skip(1).Take(16), x => Regex.IsMatch(x, "Label: \\d+ \\(Raider\\)"));
		Assert.Contains("Label: Manual weapons mode restored", s[17]);
		Assert.Contains("Label: You are out of Pulse ammo!", s[18]);
	}

	[Fact]
	public void KillingTheRaiderScoresTheKillAndXpAndLevelsThePilotUp()
	{
		// 222 XP plus the kill's 4 makes 226. That passes the 225 the first level needs, since
		// DamageRuleTests shows 600 gained leaving 375, so the kill reaches level 2.
		string dir = Pilot("i\tmetric.Experience\t222");
		// Space stays held through the forty rounds of Home and 59 frames. The closing quit writes
		// the save that is read below.
		string output = Play(Resume + Equip + "hold Space\n" + Times(40, "key Home\nframes 59\nscreen\n") + "quit\n", dir, Seed(101));
		Assert.Matches("Label: \\d+ \\(Raider\\)", output);
		Assert.Contains("Raider\n[Disabled]", output);
		Assert.Contains("Label: Raider Destroyed (+4 XP)", output);
		Assert.Contains("Label: You have reached Level 2", output);
		string save = File.ReadAllText(Path.Combine(dir, "Player-BBQ.txt"));
		Assert.Contains("i\tmetric.Kills\t1\n", save);
		Assert.Contains("i\tmetric.Level\t2\n", save);
	}

	[Fact]
	public void ADisabledPilotRecoversWithTheRecoverKeyThenDiesPaysThePenaltyAndRespawns()
	{
		// Starting from 1000 XP, the 25 XP death penalty must leave 975 in the save.
		string dir = Pilot("i\tmetric.Level\t12", "i\tmetric.Experience\t1000", "i\tcurrency.Trade\t4000");
		string[] s = Screens(Play(Resume + "wait 55\n" + Times(90, "key R\nframes 59\nscreen\n") + "quit\n", dir, Seed(11)));
		int disabled = First(s, "Label: Your ship has been disabled"), online = First(s, "Label: Ship systems back online"), last = First(s, "Label: LAST CHANCE!");
		int died = First(s, "Label: Destroyed by "), penalty = First(s, "Label: Death penalty: 100 Credits and 25 XP.");
		// Rejects -1, the result when no screen ever reports the ship as disabled.
		Assert.InRange(disabled, 0, s.Length);
		// R is pressed before every screen, and the recovery message must appear one to six
		// screens after the disabling one.
		Assert.InRange(online, disabled + 1, disabled + 6);
		// The penalty message may share the death's screen, hence <= for that pair.
		Assert.True(online < last && last < died && died <= penalty, string.Join(",", disabled, online, last, died, penalty));
		// After the penalty, some screen must show a distance from 25.0K to 39.9K, as (2[5-9]|3\d)
		// allows.
		Assert.Contains(s.Skip(penalty), x => Regex.IsMatch(x, "Label: d: (2[5-9]|3\\d)\\.\\dK"));
		string save = File.ReadAllText(Path.Combine(dir, "Player-BBQ.txt"));
		Assert.Contains("i\tmetric.Experience\t975\n", save);
	}

	[Fact]
	public void LootFloatsToThePilotPowerupsApplyAtOnceAndTheCrateOpens()
	{
		// s[0] to s[39] are the fight, s[40] is the F11 screen after Space is released, and s[41]
		// is that screen after the Supply Crate is used.
		string[] s = Screens(Play(NewGame + Equip + "hold Space\n" + Times(40, "key Home\nframes 59\nscreen\n") + "release Space\nkey F11\nframes 2\nscreen\nclick Use Supply Crate\nframes 2\nscreen\n", null, Seed(101)));
		string fight = string.Join("", s.Take(40));
		Assert.Contains("Label: pickupMarker", fight);
		Assert.Contains("Label: Powerup!\nLabel:  [\nButton: Shield Boost", fight);
		Assert.Matches("Label: Received \\d+ ", fight);
		Assert.Matches("Label: \\+\\d+ charges of\nLabel:  \\[\nButton: Pulse Ammo", fight);
		Assert.Contains("Button: Use Supply Crate", s[40]);
		Assert.DoesNotContain("Button: Use Supply Crate", s[41]);
		Assert.Contains("Label: Effect Health Pack", s[41]);
	}

	[Fact]
	public void TheRaidersCrateOverItsLimitTurnsIntoCreditsAndTheCratesArmorBoostFitsArmor()
	{
		// The Pilot folder already holds a Supply Crate under inventory.40, so the crate the
		// Raider drops goes over the limit of 1 and is turned into credits.
		string[] s = Screens(Play(Resume + Equip + "hold Space\n" + Times(40, "key Home\nframes 59\nscreen\n") + "release Space\nkey F11\nframes 1\nscreen\nclick Use Supply Crate\nframes 2\nscreen\n", Pilot("s\tinventory.40.name\tSupply Crate"), Seed(11)));
		Assert.Contains(s.Take(40), x => x.Contains("Label: You can't have more than 1\nLabel:  [\nButton: Supply Crate"));
		// Single ensures that only the crate already held is listed, with no second one.
		Assert.Single(Regex.Matches(s[40], "Label: Supply Crate, level 1"));
		// The Raider's credits come to at most 24; the rest is the crate's price.
		Assert.InRange(int.Parse(Regex.Match(s[40], "Label: Inventory, (\\d+) Credits").Groups[1].Value), 60, 200);
		Assert.Contains("Label: Armor: empty", s[40]);
		Assert.Contains("Label: Equipped Armor:\nLabel:  [\nButton: Hull Plating", s[41]);
		Assert.Contains("Button: Unequip Hull Plating (Armor)", s[41]);
	}

	[Fact]
	public void TheLootBoxAKilledMarauderDropsHandsThePilotAllItHolds()
	{
		using (var p = new Session(NewDataFolder(), Seed(11)))
		{
			// The Replace turns the closing wait 55 of Equip into 58, and Tab moves the target
			// before Space is held.
			p.Until(NewGame + Equip.Replace("55", "58") + "key Tab\nframes 2\nhold Space\n", x => x.Contains("[Click to Loot]"), "key Home\nframes 59", 200);
			string s = p.Do("release Space\nkey F\nwait 2\n");
			Assert.Contains("Label: Loot Box(Clone): Opening...", s);
			Assert.Contains("Label: Looting everything from Loot Box", s);
			Assert.Contains("Button: Shield Cell", s);
			Assert.Contains("Button: Alloy", s);
			// Looting must leave no exception text in p.Errors.
			Assert.DoesNotContain("Exception", p.Errors.ToString());
		}
	}

	[Fact]
	public void HitsDrainTheShieldThenWornArmorUntilItBreaksThenTheHull()
	{
		// Hull Plating is worn from the start with durability 300, so the armor can break within
		// the 25 samples.
		string dir = Pilot("i\tmetric.Level\t12", "s\tarmorport.name\tHull Plating", "f\tarmorport.durability\t300");
		// Each sample opens F11 for one frame to take a screen, then closes it for 58 frames of
		// fighting. The lazy match pairs the hull and shield numbers with the nearest following
		// Unequip button or Armor: empty label, and the button means the armor is still worn.
		var state = Screens(Play(Resume + "key F11\nclick Equip Basic Shield\nkey F11\nwait 55\n" + Times(25, "key F11\nframes 1\nscreen\nkey F11\nframes 58\n"), dir))
			.Select(x => Regex.Match(x, "Hull (\\d+)/(\\d+), shield (\\d+)/750\n(.*\n)*?(Button: Unequip Hull Plating|Label: Armor: empty)")).Where(m => m.Success)
			.Select(m => (hull: int.Parse(m.Groups[1].Value), max: int.Parse(m.Groups[2].Value), shield: int.Parse(m.Groups[3].Value), armor: m.Groups[5].Value.StartsWith("Button"))).ToList();
		// FindIndex gives -1 for a stage never reached. Requiring 0 < shieldHit also means the
		// first sample must show the full 750 shield.
		int shieldHit = state.FindIndex(x => x.shield < 750), shieldDown = state.FindIndex(x => x.shield == 0), broken = state.FindIndex(x => !x.armor), hullHit = state.FindIndex(x => x.hull < x.max);
		// The shield must be hit, then emptied, then the armor must break, and the hull must lose
		// health no earlier than the sample where the armor broke.
		Assert.True(0 < shieldHit && shieldHit < shieldDown && shieldDown < broken && broken <= hullHit, string.Join(",", shieldHit, shieldDown, broken, hullHit));
	}

}

/// <summary>The damage rules, run here on objects made here (no frames run).</summary>
[Collection("Engine in this process")]
public class DamageRuleTests
{
	[Fact]
	public void ShieldsTakeTheHitFirstTheRestFallsOnTheHullAndAShieldResistsItsDamageType()
	{
		var td = new GameObject("Hull").AddComponent<TakeDamage>();
		td.maxHealth = td.health = 1000;
		td.maxShield = td.shield = 100;
		td.TakeDamageLite(400, DamageScope.HealthAndShield, "Test", Color.red);
		Assert.Equal(0, td.shield);
		// The 100 shield absorbs part of the 400 hit and is left at 0. The range 600 to 800 is
		// 1000 minus a hit of 300 to 500, plus the 100 the shield took, which allows the hit to
		// land up to a quarter either side of 400.
		Assert.InRange(td.health, 1000 - 500 + 100, 1000 - 300 + 100);
		var generator = new GameObject("Generator");
		generator.SetActive(false);
		td.hasShield = generator.AddComponent<Shield>();
		td.hasShield.mitigation = 0.5f;
		td.hasShield.resistanceType = DamageType.Thermal;
		td.shield = 100;
		// With mitigation 0.5, 40 Kinetic damage costs the shield 20, while 40 Thermal, its
		// resisted type, costs only 10.
		td.LoseShield(40, DamageType.Kinetic);
		Assert.Equal(80, td.shield);
		td.LoseShield(40, DamageType.Thermal);
		Assert.Equal(70, td.shield);
	}

	[Fact]
	public void DamageLeansToTheHigherLevelByAtMostAnEighth()
	{
		// A first level above the second raises the damage and one below lowers it, by at most an
		// eighth. 20 against 5 gives 112.5, 1 against 12 gives 87.5, 7 against 5 stays under the
		// cap at 106.25, and a first level of 0 gives 0.
		Assert.Equal(100f, TakeDamage.ReceivedDamage(100, 5, 5));
		Assert.Equal(112.5f, TakeDamage.ReceivedDamage(100, 20, 5));
		Assert.Equal(87.5f, TakeDamage.ReceivedDamage(100, 1, 12));
		Assert.Equal(106.25f, TakeDamage.ReceivedDamage(100, 7, 5));
		Assert.Equal(0f, TakeDamage.ReceivedDamage(100, 0, 5));
	}

	[Fact]
	public void AnXpGainCarriesOverIntoTheNextLevelOnlyPastThatLevelsThreshold()
	{
		var kc = new GameObject("Pilot").AddComponent<KillCount>();
		kc.AddMetric(Metric.Experience, 600);
		// 600 XP from zero reaches level 2 with 375 left over, so the first level took 225.
		Assert.Equal(2, kc.GetMetric(Metric.Level));
		Assert.Equal(375, kc.GetMetric(Metric.Experience));
	}
}
