using PRIVIVAN.Model;
using Xunit;

public class ConsoleTests {
	[Fact]
	public void ATypedLineRunsItsCommandOrTheLocationsScriptAndTheOutputShowsIt() {
		TownTriggerTests.Town();
		CraftyConsole console = CraftyConsole.inst;
		PlayerCharacter hero = MCP.cp.ap.character[0];
		int items = hero.getItemCount(1), xp = hero.attribs["XP"].val;
		MCP.isDebugMode = true; // the -debug switch
		foreach (string line in new[] { "spawnItem 1", "awardXP(\"console\", 0, 50)" }) {
			console.consolein.text = line;
			console.gameObject.SendMessage("OnConsoleSubmit", line);
			Assert.Equal(string.Empty, console.consolein.text);
		}
		MCP.isDebugMode = false;
		Assert.Equal(items + 1, hero.getItemCount(1));
		Assert.Equal(xp + 50, hero.attribs["XP"].val);
		Assert.Contains("Alrik received 50 XP: [thorwal] console", console.consoleout.text);
		hero.removeItemFromInventory(1, 1);
		hero.attribs["XP"].val = xp;
	}
}
