/*
 * Checks that starting the game loads the starting party in thorwal, along with the class, fight,
 * dungeon, dialog and trader data that other tests rely on.
 */
using PRIVIVAN.Model;
using Xunit;

public class GameStartTests {
	[Fact]
	public void McpLoadsTheDataAndTheStartingParty() {
		TestGame.Start();
		Assert.Equal("Alrik", MCP.cp.ap.character[0].shortname);
		Assert.Equal("thorwal", MCP.cp.ap.loc.dungeon);
		Assert.True(CharacterClass.repo.ContainsKey("viking"));
		Assert.True(GlobalFight.repo.ContainsKey("road_orcs"));
		Assert.True(Dungeondefinition.repo.ContainsKey("dngship"));
		Assert.True(GeneralDialog.dialog["innkeeper"].data.ContainsKey("1"));
		Assert.True(TraderData.townTraderData["thorwal"].TraderData.ContainsKey(1));
	}
}
