using System.IO;
using UnityEngine.Internal;
using Loop = UnityEngine.Internal.Engine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class HostTests
{
	/// <summary>Runs the start's commands from scene 0 and returns what it printed.</summary>
	public static string Play(string commands)
	{
		SceneTable.Fill();
		Loop.LoadScene(0);
		var output = new StringWriter();
		Program.Run(new StringReader(commands), output);
		return output.ToString();
	}

	[Fact]
	public void SplashShowsALoadingLine()
	{
		string screen = Play("frames 2\nscreen\n");
		Assert.Matches("GUIText: (Loading Torpedo Tubes|Based on a True Story|Welcome to the BBQ|Careful what you ask for|Let's get this shitshow started)", screen);
	}
}
