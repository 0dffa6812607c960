/*
 * Runs the game's own tools inside one shared engine process and checks what they produce. The
 * item exporter writes its JSON under a fresh home folder. The Benchmarker profiler sorts its
 * on-screen table by a clicked column and logs misuse to standard error. The galaxy map adds names
 * as it zooms in, and the atmosphere prefab builds a mesh from its height map. The tests share the
 * engine loop and redirect Console.Error, so they must not overlap.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using UnityEngine.Internal;
using Loop = UnityEngine.Internal.Engine;
using Xunit;

/// <summary>
/// Turning off parallelization keeps this collection from running beside any other, because every
/// test drives the same engine frames and static state.
/// </summary>
[CollectionDefinition("Engine in this process", DisableParallelization = true)]
public class EngineInThisProcess { }

/// <summary>The code's own tools (jobs 42-44): the item and unit export, the profiler, the generators.</summary>
[Collection("Engine in this process")]
public class ToolTests
{
	[Fact]
	public void ItemExporterAddedInTheGameWritesTheItemsAndUnitsAsJson()
	{
		// A fresh home: the application data folder (~/.config) does not exist yet.
		string home = HostTests.NewDataFolder();
		// Clearing XDG_CONFIG_HOME sends the export under HOME/.config, which is the folder the
		// next line reads from.
		HostTests.Play(HostTests.NewGame + "add ItemExporter\n", null, ("HOME", home), ("XDG_CONFIG_HOME", ""));
		string json = Path.Combine(home, ".config", "json");
		// Reads one exported file and returns its "aaData" array of records.
		JsonElement Data(string file) => JsonDocument.Parse(File.ReadAllText(Path.Combine(json, file))).RootElement.GetProperty("aaData");
		var items = Data("Item.json").EnumerateArray().Select(i => i.GetProperty("name").GetString()).ToList();
		// Every item resource must be exported by name, except files whose names contain "NPC" or
		// "Unused".
		foreach (string name in Directory.GetFiles(Path.Combine(Loop.ResourcesDir, "items"), "*.json").Select(Path.GetFileNameWithoutExtension))
			if (!name.Contains("NPC") && !name.Contains("Unused")) Assert.Contains(name, items);
		Assert.Contains("Rich Ore", items);
		Assert.Equal("Rich Ore", JsonDocument.Parse(File.ReadAllText(Path.Combine(json, "Cargo", "Ore.json"))).RootElement.GetProperty("variants")[0].GetString());
		Assert.Contains(Data("Toy.json").EnumerateArray(), i => i.GetProperty("name").GetString() == "Blackjack");
		var units = Data("Unit.json").EnumerateArray().Select(u => u.GetProperty("name").GetString()).ToList();
		// The unit export must match the UnitProfile files exactly; sorting both sides makes the
		// order irrelevant.
		Assert.Equal(Directory.GetFiles(Path.Combine(Loop.ResourcesDir, "UnitProfile"), "*.json").Select(Path.GetFileNameWithoutExtension).OrderBy(n => n), units.OrderBy(n => n));
		Assert.Contains(Data("Station.json").EnumerateArray(), u => u.GetProperty("name").GetString() == "Trading Post");
		// JsonDocument.Parse throws on malformed text, so this checks every file is valid JSON,
		// including those in subfolders such as Cargo.
		Assert.All(Directory.GetFiles(json, "*.json", SearchOption.AllDirectories), f => JsonDocument.Parse(File.ReadAllText(f)));
	}

	[Fact]
	public void BenchmarkerListsItsMarksSortedByTheChosenColumnAndLogsAnEndWithoutBegin()
	{
		TextWriter console = Console.Error;
		var log = new StringWriter();
		Console.SetError(log);
		var profiler = new GameObject("Profiler");
		try
		{
			profiler.AddComponent<Benchmarker>();
			// The stray End and the second Begin of "c" cause the error and the warning that are
			// checked at the end.
			Benchmarker.End("never begun");
			Benchmarker.Begin("c");
			Benchmarker.Begin("c");
			Benchmarker.End("c");
			for (int i = 0; i < 35; i++) Loop.Frame();
			// Reads the leading number and converts seconds to milliseconds: "1.5s" gives 1500,
			// "2.3ms" gives 2.3, "40%" gives 40.
			double Value(string text) => double.Parse(text.Split('%', 'm', 's')[0], CultureInfo.InvariantCulture) * (text.EndsWith("ms") || !text.EndsWith("s") ? 1 : 1000);
			foreach (Benchmark column in new[] { Benchmark.Count, Benchmark.Name, Benchmark.Average, Benchmark.Total, Benchmark.Percent })
			{
				// Clicking the "#1" header for a column selects that column as the sort key.
				TextScreen.Click("#1 " + column);
				Loop.Frame();
				// Mark "a" runs once for 6 ms, "b" twice and "c" three times for 2 ms each, so the
				// counts are 1, 2 and 3.
				foreach (string mark in new[] { "a", "b", "b", "c", "c", "c" }) { Benchmarker.Begin(mark); Thread.Sleep(mark == "a" ? 6 : 2); Benchmarker.End(mark); }
				for (int i = 0; i < 35; i++) Loop.Frame();
				List<string> lines = TextScreen.Lines;
				int header = lines.FindLastIndex(l => l.EndsWith(": Total"));
				// Each of the three rows spans five lines after the last total header, and the
				// first seven characters of each line are dropped.
				List<string[]> rows = Enumerable.Range(0, 3).Select(r => lines.Skip(header + 1 + r * 5).Take(5).Select(l => l.Substring(7)).ToArray()).ToList();
				Assert.Equal("Label: " + column, lines[header - 4 + (int)column]);
				if (column == Benchmark.Count) Assert.Equal(new[] { "c", "b", "a" }, rows.Select(r => r[0]));
				else if (column == Benchmark.Name) Assert.Equal(new[] { "a", "b", "c" }, rows.Select(r => r[0]));
				else for (int r = 1; r < 3; r++) Assert.True(Value(rows[r - 1][(int)column]) >= Value(rows[r][(int)column]), string.Join("\n", lines));
			}
			Assert.Contains("Error: Benchmark 'never begun' called End() without Begin()", log.ToString());
			Assert.Contains("Warning: Already recording benchmark 'c', ignoring Begin()", log.ToString());
		}
		finally
		{
			Console.SetError(console);
			UnityEngine.Object.Destroy(profiler);
			// A frame runs after Destroy, which takes effect only at the end of a frame, so the
			// profiler is gone before the next test.
			Loop.Frame();
		}
	}

	[Fact]
	public void GalaxyMakerPlacesStarsThenPlanetsByZoomLevelWithUniqueNames()
	{
		// The screens are split on "--": one after opening the map, then one after each pair of
		// PageUp presses.
		string[] screens = HostTests.Play(HostTests.NewGame + "key M\nwait 1\nscreen\n" + string.Concat(Enumerable.Repeat("key PageUp\nwait 1\nkey PageUp\nwait 1\nscreen\n", 2))).Split("--\n");
		// Keeps each button's label and drops the number in parentheses after it.
		List<string>[] zoom = screens.Take(3).Select(s => s.Split('\n').Select(l => Regex.Match(l, @"^Button: (.+) \(\d+\)")).Where(m => m.Success).Select(m => m.Groups[1].Value).ToList()).ToArray();
		Assert.Contains("zoom 4,", screens[2]);
		// Stars show by zoom 2, their planets and stations from zoom 4; the namer leaves no two alike.
		Assert.True(zoom[0].Count < zoom[1].Count && zoom[1].Count < zoom[2].Count);
		// Zooming in only adds names; no name seen at a wider zoom may disappear.
		Assert.Empty(zoom[1].Except(zoom[2]).Concat(zoom[0].Except(zoom[1])));
		Assert.Equal(zoom[2].Count, zoom[2].Distinct().Count());
	}

	[Fact]
	public void TheAtmosphereNearAPlanetBuildsItsGroundFromItsHeightMap()
	{
		var atmosphere = ((HeightmapGenerator)UnityEngine.Object.Instantiate(Resources.Load("prefabs/Atmosphere", typeof(HeightmapGenerator)))).transform;
		// One frame lets the generator build its mesh before it is read.
		Loop.Frame();
		Mesh mesh = atmosphere.GetComponent<MeshFilter>().mesh;
		Color ground = atmosphere.GetComponent<Renderer>().material.color;
		UnityEngine.Object.Destroy(atmosphere.gameObject);
		Vector3[] v = mesh.vertices;
		Assert.Equal(9, v.Length);
		// Grey level times the height (30), spread over 200 by 200: a peak in the middle.
		Assert.True(Vector3.Distance(v[0], Vector3.zero) < 0.001f && Vector3.Distance(v[1], new Vector3(100, 15, 0)) < 0.001f && Vector3.Distance(v[4], new Vector3(100, 30, 100)) < 0.001f);
		// The first grid cell is split into two triangles, with the next row of vertices starting
		// at index 3.
		Assert.Equal(new[] { 0, 3, 1, 3, 4, 1 }, mesh.triangles.Take(6));
		Assert.Equal(0.45f, ground.r, 3);
	}
}
