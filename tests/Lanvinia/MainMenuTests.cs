using System.IO;
using System.Linq;
using PRIVIVAN.Model;
using UnityEngine;
using Xunit;

public class MainMenuTests {
	[Fact]
	public void TheExitLeadsToTheMainMenuWhoseContinueLoadsTheNewestSave() {
		TestGame.Start();
		// The load screen, whose Start makes it the one that saves go through.
		TestGame.Fill(TestGame.Add<SaveLoadControl>(MCP.mInst));
		Engine.Frame();
		string name = MCP.mInst.loadGameName, file = GlobalSettings.SavegamePath + "t24save.dsa1save";
		PlayerCharacter hero = MCP.cp.ap.character[0];
		int money = hero.attr("Geld");
		hero.attribs["Geld"].val = money + 77;
		long time = MCP.currentTimeL;
		// A second hero joins as the party manager adds one, and gets the bar's second slot.
		PlayerCharacter second = TestGame.StartingHero();
		second.doLoad();
		DDCharacters.AddCharacter(second);
		Assert.Same(second, DDCharacters.charViewList[1].basechar);
		MCP.mInst.SaveGame("t24save");
		hero.attribs["Geld"].val = money;

		TestGame.Add<PauseMenu>(MCP.mInst).SendMessage("OnButtonClick", new GameObject("btExit"));
		Engine.Frame();
		Assert.True(MCP.mInst == null);
		// The main menu's load screen, on the menu's object as its scene holds it.
		TestGame.Fill(GameObject.Find("MainMenu").AddComponent<SaveLoadControl>());
		Engine.Frame();
		SaveLoadControl.continueMenuGame();
		Engine.Frame();
		Assert.True(GameHost.Run(3000));
		Assert.Equal(money + 77, MCP.cp.ap.character[0].attr("Geld"));
		Assert.Equal(time, MCP.currentTimeL);
		Assert.Equal("thorwal", MCP.mInst.currentLocation.intname);
		// Both heroes are back on the bar.
		Assert.Equal(MCP.cp.ap.character, DDCharacters.charViewList.Take(2).Select(v => v.basechar));
		Assert.Equal(2, MCP.cp.ap.character.Count);
		Assert.Null(GameObject.FindGameObjectWithTag("LoadGameComm"));

		MCP.cp.ap.character[0].attribs["Geld"].val = money;
		second = MCP.cp.ap.character[1];
		MCP.cp.ap.removeCharacter(second);
		DDCharacters.RemoveCharacter(second);
		MCP.mInst.loadGameName = name;
		File.Delete(file);
	}
}
