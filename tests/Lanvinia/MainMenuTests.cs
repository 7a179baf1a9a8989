using System.IO;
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
		Assert.Null(GameObject.FindGameObjectWithTag("LoadGameComm"));

		MCP.cp.ap.character[0].attribs["Geld"].val = money;
		MCP.mInst.loadGameName = name;
		File.Delete(file);
	}
}
