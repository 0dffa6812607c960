/*
 * Plays short command scripts from a new game and reads flight state from the HUD text of each
 * screen. Speed turns the "v:" label into a number, multiplying by 1000 when it carries K, so
 * thrust, cruise and boost can be compared. Play, Screens and Session come from HostTests through
 * using static. A data folder is passed where a test later reads files the game wrote there.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static HostTests;

/// <summary>Flying from the start with the default keys: flight, autopilot, camera views, view toggles and pause, screenshot.</summary>
public class FlightTests
{
	/// <summary>The speed the HUD shows beside the target (negative when the gap grows).</summary>
	static float Speed(string screen)
	{
		// For example, "v: -1.2K/s" gives -1200. The invariant culture keeps the dot as the
		// decimal point on any machine.
		Match m = Regex.Match(screen, @"Label: v: (-?[\d.]+)(K?)/s");
		Assert.True(m.Success, "no speed on the HUD:\n" + screen);
		return float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture) * (m.Groups[2].Value == "K" ? 1000 : 1);
	}

	[Fact]
	public void ThrustCruiseBoostAndTurnMoveTheShip()
	{
		// Home targets the station 25.0K away with the ship at rest. Screens follow held W, then
		// B, then S with boost and W held, and finally Q, after which the distance label is gone.
		string[] s = Screens("key Home\nwait 2\nscreen\nhold W\nwait 2\nrelease W\nscreen\nkey B\nwait 3\nscreen\n"
			+ "key S\nhold LeftShift\nhold W\nwait 2\nscreen\nrelease W\nrelease LeftShift\nhold Q\nwait 1\nrelease Q\nscreen\n");
		Assert.Contains("Label: d: 25.0K", s[0]);
		Assert.Equal(0, Speed(s[0]));
		float thrust = Speed(s[1]), cruise = Speed(s[2]), boost = Speed(s[3]);
		// Boost must beat twice the cruise speed, which must itself beat thrust; the message
		// prints all three.
		Assert.True(thrust > 100 && cruise > thrust && boost > 2 * cruise, thrust + " " + cruise + " " + boost);
		Assert.DoesNotContain("Label: d:", s[4]);
	}

	[Fact]
	public void TwoShortTapsOfThrustCruiseAndReleasingAHeldThrustStopsIt()
	{
		// Two W taps five frames apart start a cruise above 200. A held W, once released, stops
		// it, so the speed falls.
		string[] s = Screens("key Home\nwait 2\nkey W\nframes 5\nkey W\nwait 3\nscreen\nhold W\nwait 1\nrelease W\nwait 3\nscreen\n");
		float cruising = Speed(s[0]);
		Assert.True(cruising > 200 && Speed(s[1]) < cruising, cruising + " " + Speed(s[1]));
	}

	[Fact]
	public void AutopilotTogglesAndFliesTheDockingRunToTheStation()
	{
		// Toggling T twice shows no "Disengaged". F and T then engage the autopilot, and 15
		// seconds later the docked screen offers Repair.
		string[] s = Screens("key T\nframes 2\nkey T\nframes 2\nscreen\nkey F\nwait 1\nkey T\nframes 2\nscreen\nkey T\nframes 2\nscreen\nwait 15\nscreen\n");
		Assert.DoesNotContain("Disengaged", s[0]);
		Assert.Contains("Label: Autopilot Disengaged", s[1]);
		Assert.EndsWith("Label: Autopilot Engaged\n", s[2]);
		Assert.Contains("Button: Repair", s[3]);
	}

	[Fact]
	public void RemoteControlGoesToTheTargetedStationAndBackByTargetingTheShipOrCancelling()
	{
		string[] s;
		var p = new Session(NewDataFolder());
		// The Session is made outside the using block so that p.Errors can still be read after it
		// is disposed.
		using (p) s = new[] { p.Do(NewGame + "key End\nframes 5\n"), p.Do("key End\nframes 5\n"), p.Do("key End\nframes 5\nkey Escape\nframes 5\n"), p.Do("key End\nframes 5\n") };
		// Four End presses and an Escape switch the control target, and no error may come from
		// ControlTarget.LateUpdate.
		Assert.DoesNotContain("ControlTarget.LateUpdate", p.Errors.ToString());
		Assert.Contains("Label: with\nLabel: Maverick\n", s[0]);
		Assert.Contains("Label: with\nLabel: Deep Forward A\n", s[1]);
		Assert.DoesNotContain("Label: Maverick\n", s[2]);
		Assert.Contains("Label: with\nLabel: Deep Forward A\n", s[3]);
	}

	[Fact]
	public void ZoomLookAtTargetAndCinemaMoveTheCamera()
	{
		// PageUp brings up the fpsMaskTexture, N hides the HUD, and Escape brings it back.
		string[] s = Screens("screen\nkey PageUp\nwait 1\nscreen\nkey PageDown\nkey Home\nwait 2\nscreen\nkey N\nwait 1\nscreen\nkey Escape\nwait 1\nscreen\n");
		Assert.DoesNotContain("fpsMaskTexture", s[0]);
		Assert.Contains("Texture: fpsMaskTexture", s[1]);
		Assert.Contains("Label: d: 25.0K", s[2]);
		Assert.DoesNotContain("Button: F11 Show Inventory", s[3]);
		Assert.Contains("Button: F11 Show Inventory", s[4]);
	}

	[Fact]
	public void HideGuiFullscreenMouseModeInvertYAndPause()
	{
		string dir = NewDataFolder();
		// s[2] is taken paused with W held for 30 frames, and after resuming the speed must still
		// be 0. The options file in the data folder must keep fullscreen and mouse steering on.
		string[] s = Screens("key Backslash\nframes 2\nscreen\nkey Backslash\nkey Insert\nkey Y\nkey Delete\nkey Home\nwait 2\nscreen\n"
			+ "key P\nhold W\nframes 30\nscreen\nrelease W\nkey P\nframes 2\nscreen\n", dir);
		Assert.DoesNotContain("Button: F11 Show Inventory", s[0]);
		Assert.Contains("Button: F11 Show Inventory", s[1]);
		Assert.Contains("Mouse Steering Mode", s[1]);
		Assert.Contains("Label: Y-axis input switched to stick mode (inverted)", s[1]);
		Assert.Contains("Box: Fader 50%\nLabel: Game Paused\n", s[2]);
		Assert.DoesNotContain("Button: F11 Show Inventory", s[2]);
		Assert.Contains("Label: Game Resumed", s[3]);
		Assert.Equal(0, Speed(s[3]));
		string options = File.ReadAllText(Path.Combine(dir, "Options-BBQ.txt"));
		Assert.Contains("b\tfullscreen\tTrue", options);
		Assert.Contains("b\tmouseSteeringMode\tTrue", options);
	}

	[Fact]
	public void ScreenshotWritesAPngInThePicturesFolderAndNamesIt()
	{
		string home = NewDataFolder();
		// HOME and XDG_CONFIG_HOME point into the fresh folder, so the screenshot must land in its
		// Pictures folder.
		Match m = Regex.Match(Play(NewGame + "key Print\nframes 2\nscreen\n", home, ("HOME", home), ("XDG_CONFIG_HOME", Path.Combine(home, ".config"))), @"Label: Saved screenshot: (.+\.png)\n");
		Assert.True(m.Success);
		Assert.Equal(Path.Combine(home, "Pictures"), Path.GetDirectoryName(m.Groups[1].Value));
		// The first four bytes must be the PNG signature.
		Assert.Equal(new byte[] { 137, 80, 78, 71 }, File.ReadAllBytes(m.Groups[1].Value).Take(4));
	}
}
