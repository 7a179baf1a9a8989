/*
 * Drives the debug console as a player would. Each line is placed in the input and submitted with
 * the same message the input sends. The line must spawn an item, award XP through the location's
 * script, or advance time. With debug mode on for the submits, frames then run until the time
 * advance finishes. The test checks the hero, the clock and the output, then restores the hero's
 * item count and XP.
 */
using PRIVIVAN.Model;
using UnityEngine;
using Xunit;

public class ConsoleTests {
	[Fact]
	public void ATypedLineRunsItsCommandOrTheLocationsScriptAndTheOutputShowsIt() {
		TownTriggerTests.Town();
		CraftyConsole console = CraftyConsole.inst;
		PlayerCharacter hero = MCP.cp.ap.character[0];
		int items = hero.getItemCount(1), xp = hero.attribs["XP"].val;
		MCP.isDebugMode = true; // the -debug switch
		long time = MCP.currentTimeL;
		foreach (string line in new[] { "spawnItem 1", "awardXP(\"console\", 0, 50)", "advanceTime 2" }) {
			console.consolein.text = line;
			console.gameObject.SendMessage("OnConsoleSubmit", line);
			// The input is expected to be emptied after every submit.
			Assert.Equal(string.Empty, console.consolein.text);
		}
		MCP.isDebugMode = false;
		// Up to 100 simulated seconds, stopping as soon as the advance ends.
		for (int i = 0; i < 100 && TimeController.advancingTime; i++) Engine.Frame(1f);
		Assert.False(TimeController.advancingTime);
		// Two hours as asked by advanceTime 2, that is 7200 seconds.
		Assert.True(MCP.currentTimeL >= time + 2 * 3600);
		Assert.Equal(items + 1, hero.getItemCount(1));
		Assert.Equal(xp + 50, hero.attribs["XP"].val);
		Assert.Contains("Alrik received 50 XP: [thorwal] console", console.consoleout.text);
		hero.removeItemFromInventory(1, 1);
		hero.attribs["XP"].val = xp;
	}
}
