using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>The six mini-games (jobs 36-41): each bought free at the Trading Post and played docked, on the text screen.</summary>
public class MiniGameTests
{
	/// <summary>A new pilot docks at Deep Forward A and buys the game; ready says when its screen is up.
	/// The run's seed is fixed: on some draws the pool of units refills, hiding the board, just as a click comes.</summary>
	sealed class Session : HostTests.Session
	{
		public Session(string game, string ready) : base(HostTests.NewDataFolder(), HostTests.Seed(101))
		{
			Until(HostTests.NewGame + "key F", s => s.Any(l => l.StartsWith("Button: Buy " + game + " (")));
			Until("click Buy " + game, s => s.Contains(ready));
		}
	}

	/// <summary>The command that clicks the button on that line of the screen (by its text, and its place among those of that text).</summary>
	static string Click(List<string> s, int line) { return "click #" + s.Take(line + 1).Count(l => l == s[line]) + " " + s[line].Substring(8) + "\n"; }

	static string Click(List<string> s, string line) { return Click(s, s.IndexOf(line)); }

	/// <summary>The n lines after the game's two boxes (its name and its grid): the cells, in rows.</summary>
	static List<string> Cells(List<string> s, string name, int n) { return s.Skip(s.IndexOf("Box: " + name) + 2).Take(n).ToList(); }

	static bool Rewarded(List<string> s) { return s.Contains("Button: Bomb"); }

	[Fact]
	public void BlackjackPlaysTenRoundsByTheDealerRuleThenRewards()
	{
		string[] ranks = Enum.GetNames(typeof(BlackjackCard));
		int Value(IEnumerable<string> cards)
		{
			int[] v = cards.Select(c => Math.Min(Array.IndexOf(ranks, c) + 1, 10)).ToArray();
			return v.Sum() + (v.Contains(1) && v.Sum() + 10 <= 13 ? 10 : 0);
		}
		using var game = new Session("Blackjack", "Button: Stand");
		int wins = 0, losses = 0;
		for (int round = 1; round <= 10; round++)
		{
			List<string> s = game.Until("frames 1", x => x.Contains("Button: Stand"));
			// The board is not drawn while the pool of units refills; the hand is read where it is.
			s = game.Until(Click(s, "Button: Stand"), x => !x.Any(l => l.StartsWith("Label: Turn:")) && x.Contains("Label: Break Limit: 13"));
			s = game.Until("frames 35", x => x.Contains("Label: Break Limit: 13"), "frames 5");
			List<string> cards = s.Where(l => l.StartsWith("Label: ") && ranks.Contains(l.Substring(7))).Select(l => l.Substring(7)).ToList();
			int player = Value(cards.Take(1)), dealer = Value(cards.Skip(1));
			bool playerWins = dealer != 13 && (dealer > 13 || player > dealer);
			Assert.Equal(playerWins ? "Label: Maverick wins with " + player + "!" : "Label: Dealer wins with " + dealer + "!", s.Last(l => l.Contains(" wins with ")));
			if (playerWins) wins++; else losses++;
		}
		List<string> end = game.Until("frames 1", Rewarded);
		Assert.Contains("Label: Results -- Maverick: " + wins + " | Dealer: " + losses, end);
	}

	[Fact]
	public void BlackjackDealsNoHandAfterTheTenthAndRewardsOnce()
	{
		string hands = string.Concat(Enumerable.Repeat("click Stand\nwait 10\n", 14));
		string s = HostTests.Play(HostTests.NewGame + "key F\nwait 12\nclick Buy Blackjack\nwait 3\n" + hands + "key I\nframes 2\nscreen\n");
		Assert.Single(Regex.Matches(s, "Label: Bomb, level 1"));
		Assert.DoesNotContain("Button: Stand", s);
	}

	[Fact]
	public void CodebreakerScoresGuessesAndRewardsTheSixthCode()
	{
		using var game = new Session("Codebreaker", "Button: Enter");
		var all = Enumerable.Range(0, 27).Select(c => new[] { c / 9, c / 3 % 3, c % 3 }).ToList();
		var scored = new List<(int[] guess, int score)>();
		List<string> s = game.Screen("frames 1");
		for (int turns = 0; !s.Contains("Label: Codes remaining: 0"); turns++)
		{
			Assert.True(turns < 100);
			string codes = s.First(l => l.StartsWith("Label: Codes remaining"));
			int[] guess = all.First(c => scored.All(g => g.guess.Zip(c, (a, b) => a == b ? 1 : 0).Sum() == g.score));
			// A click moves a digit on by one.
			for (int i = 0; i < 3; i++)
				for (int k = 0, at; k < 3 && s[at = s.IndexOf("Box: Codebreaker") + 2 + i] != "Button: " + guess[i]; k++) s = game.Screen(Click(s, at) + "frames 1");
			s = game.Screen(Click(s, "Button: Enter") + "frames 70");
			// A guess is scored by the digits in their places; the next guess is one that agrees with every score so far.
			if (!s.Contains(codes)) Assert.Contains("Label: " + string.Concat(guess) + ": Access code accepted!", s);
			if (!s.Contains(codes) || s.Contains("Label: Attempts remaining: 6")) scored.Clear();
			else scored.Add((guess, int.Parse(Cells(s, "Codebreaker", 8)[7].Substring(7))));
		}
		Assert.True(Rewarded(game.Until("frames 1", Rewarded)));
	}

	[Fact]
	public void RoshamboPlaysTenRoundsEachChoiceBeatingTheNextThenRewards()
	{
		string[] order = { "Rock", "Scissors", "Paper" };
		using var game = new Session("Roshambo", "Button: Rock");
		int wins = 0, losses = 0;
		for (int round = 0; round < 10; round++)
		{
			List<string> s = game.Until("frames 1", x => x.Contains("Button: Rock"));
			string mine = order[round % 3];
			s = game.Screen(Click(s, "Button: " + mine) + "frames 110");
			string theirs = s.Select(l => Regex.Match(l, @"^Label: Computer chooses (\w+)")).Single(m => m.Success).Groups[1].Value;
			int beats = (Array.IndexOf(order, theirs) - Array.IndexOf(order, mine) + 3) % 3;
			Assert.Contains(beats == 0 ? "Label: Tie!" : beats == 1 ? "Label: Maverick wins!" : "Label: Computer wins!", s);
			wins += beats == 1 ? 1 : 0;
			losses += beats == 2 ? 1 : 0;
		}
		List<string> end = game.Until("frames 1", Rewarded);
		Assert.Contains("Label: Results -- Maverick: " + wins + " | Computer: " + losses, end);
		Assert.DoesNotContain("Button: Rock", game.Screen("frames 200"));
	}

	[Fact]
	public void MagicSquaresFlipsAPressedSquareAndItsNeighboursAndRewardsTheSixthClearBoard()
	{
		bool[] Press(bool[] g, int k) => g.Select((v, i) => v ^ (i == k || (i / 3 == k / 3 && Math.Abs(i - k) == 1) || Math.Abs(i - k) == 3)).ToArray();
		// The board is not drawn while the pool of units refills; it is read where it is.
		IEnumerable<string> Shown(bool[] g) => g.Select(v => v ? "Button: 1" : "Button: 0");
		bool Drawn(List<string> x) => x.Contains("Box: Magic Squares") && Cells(x, "Magic Squares", 9).All(l => l.StartsWith("Button: "));
		using var game = new Session("Magic Squares", "Box: Magic Squares");
		List<string> s = game.Screen("frames 1");
		for (int presses = 0; !s.Contains("Label: Codes remaining: 0"); presses++)
		{
			Assert.True(presses < 200);
			s = game.Until("frames 1", Drawn);
			bool[] grid = Cells(s, "Magic Squares", 9).Select(l => l.EndsWith("1")).ToArray();
			int plan = Enumerable.Range(0, 512).First(p => !Enumerable.Range(0, 9).Where(k => (p >> k & 1) == 1).Aggregate(grid, Press).Contains(true));
			int press = Enumerable.Range(0, 9).FirstOrDefault(k => (plan >> k & 1) == 1);
			string codes = s.First(l => l.StartsWith("Label: Codes remaining"));
			s = game.Until(Click(s, s.IndexOf("Box: Magic Squares") + 2 + press) + "frames 40", x => Drawn(x) || x.Contains("Label: Codes remaining: 0"), "frames 5");
			// A click that came while the board was hidden leaves it as it was.
			if (s.Contains(codes) && !Cells(s, "Magic Squares", 9).SequenceEqual(Shown(grid))) Assert.Equal(Shown(Press(grid, press)), Cells(s, "Magic Squares", 9));
		}
		Assert.Contains("Label: Code cracked!", s);
		Assert.True(Rewarded(game.Until("frames 1", Rewarded)));
	}

	[Fact]
	public void MusicalMemoryIsWonByTheNotesHeardAndReplaysAfterAWrongPress()
	{
		using var game = new Session("Musical Memory", "Texture: Grid");
		bool missed = false;
		List<string> s = game.Screen("frames 1");
		for (int round = 1; round <= 6;)
		{
			// The organ plays the sequence so far; Note k is the kth square's note.
			var notes = new List<int>();
			for (; !s.Contains("Label: Turn: Maverick"); s = game.Screen("frames 1"))
				notes.AddRange(s.Where(l => l.StartsWith("Sound: Note ")).Select(l => int.Parse(l.Substring(12)) - 1));
			Assert.Equal(round, notes.Count);
			// One wrong press, on purpose, in the first round.
			if (!missed) notes[0] = (notes[0] + 1) % 9;
			foreach (int n in notes) s = game.Screen(Click(s, s.IndexOf("Texture: Grid") + 1 + n) + "frames 1");
			s = game.Until("frames 1", x => x.Contains("Label: Turn: Organ"), "frames 1");
			Assert.Equal(missed, s.Contains("Label: Round: " + (round + 1)));
			if (missed) round++;
			else Assert.Contains("Label: Try again!", s);
			missed = true;
		}
		Assert.True(Rewarded(game.Until("frames 1", Rewarded)));
	}

	[Fact]
	public void StarFinderResetsAfterAStarIsRevealedAndRewardsAFlaggedBoard()
	{
		bool Near(int a, int b) => Math.Abs(a / 3 - b / 3) <= 1 && Math.Abs(a % 3 - b % 3) <= 1;
		using var game = new Session("Star Finder", "Box: Star Finder");
		bool lost = false;
		List<string> s = game.Screen("frames 1");
		for (int moves = 0; !s.Contains("Label: All sectors correctly identified!"); moves++)
		{
			Assert.True(moves < 200);
			s = game.Until("frames 1", x => x.Contains("Label: Turn: Human") && x.Contains("Box: Star Finder"));
			List<string> cells = Cells(s, "Star Finder", 9);
			int first = s.IndexOf("Box: Star Finder") + 2;
			// One star: it lies where every number shown counts it.
			var star = Enumerable.Range(0, 9).Where(k => cells[k].StartsWith("Button: ") &&
				Enumerable.Range(0, 9).All(j => cells[j].StartsWith("Button: ") || cells[j] == (Near(j, k) ? "Label: 1" : "Label: 0"))).ToList();
			int safe = Enumerable.Range(0, 9).FirstOrDefault(k => cells[k] == "Button: " && !star.Contains(k), -1);
			bool found = star.Count == 1 && cells[star[0]] == "Button: ";
			if (found && !lost)
			{
				// Revealing the star loses: the grid is dealt again, no flags placed.
				s = game.Screen(Click(s, first + star[0]) + "frames 40");
				Assert.Contains("Label: Access violation! Abort or retry.", s);
				s = game.Until("frames 1", x => x.Contains("Box: Star Finder"));
				Assert.Contains("Label: Flags remaining: 1", s);
				Assert.DoesNotContain("Button: *", s);
				lost = true;
				continue;
			}
			string move = found ? Click(s, "Button: Flag") + Click(s, first + star[0]) : Click(s, first + (safe >= 0 ? safe : star[0]));
			s = game.Screen(move + "frames 40");
		}
		Assert.True(lost);
		Assert.True(Rewarded(game.Until("frames 1", Rewarded)));
	}
}
