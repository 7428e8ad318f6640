using Xunit;

/// <summary>Jobs 1, 2 and 23: the start, a new game and the animations, through the host.</summary>
public class StartTests
{
	[Fact]
	public void StartShowsTheMainMenu()
	{
		string screen = HostRun.After(HostRun.Run("wait 2; screen"), "screen");
		Assert.Contains("\"P I T M A N\"", screen);
		foreach (string button in new[] { "Start New Adventure", "Load", "Options", "Help", "Credits" }) {
			Assert.Contains("button", screen);
			Assert.Contains("\"" + button + "\"", screen);
		}
		Assert.Contains("\"2011-2013 (c) Example Studio\"", screen);
	}
}
