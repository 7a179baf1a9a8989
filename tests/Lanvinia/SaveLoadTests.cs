/*
 * Drives the load screen and the party loader as a player would. The first test builds the save
 * window's parts, saves under a name in the cloud folder, changes the hero's money, then loads the
 * save and checks that the party was replaced and the money restored. The second test round-trips
 * the party through XML, sets its position to a floor the dungeon lacks, and checks that loading
 * moves it to level 0.
 */
using System.IO;
using System.Xml.Serialization;
using PRIVIVAN.Model;
using UnityEngine;
using Xunit;

public class SaveLoadTests {
	static void Frames(int n) { for (int i = 0; i < n; i++) Engine.Frame(); }

	[Fact]
	public void TheCloudChoiceSavesUnderANameAndLoadingRestoresTheParty() {
		TestGame.Start();
		// The window under MCP's object, which a level load keeps, with its list, scroll bar, details and row.
		SaveLoadControl w = TestGame.Fill(TestGame.Add<SaveLoadControl>(MCP.mInst));
		TestGame.Fill(w.selGameInfo);
		TestGame.Fill(w.action);
		// The scroll view must point at the list panel before Fill, or Fill would give it a fresh
		// empty panel.
		w.scrollContent.panel = w.content;
		TestGame.Fill(w.scrollContent).gameObject.AddComponent<BoxCollider>();
		w.scrollContent.slider.gameObject.AddComponent<BoxCollider>();
		w.scrollContent.slider.thumb = TestGame.Add<BoxCollider>(w.scrollContent.slider).transform;
		SaveGameEntry row = w.gamePrefab.AddComponent<SaveGameEntry>();
		row.entryname = TestGame.Add<UILabel>(row);
		row.entrytime = TestGame.Add<UILabel>(row);
		row.selBg = TestGame.Add<UISprite>(row);
		Frames(1);
		string name = MCP.mInst.loadGameName, file = GlobalSettings.SteamCloudPath + "t14save.dsa1save";
		// This removes a file left by an earlier run, so the later File.Exists check proves that
		// this save wrote it.
		File.Delete(file);
		w.OnSteamcloudChange(true);
		PlayerCharacter hero = MCP.cp.ap.character[0];
		int money = hero.attr("Geld");

		SaveLoadControl.showSave();
		w.saveGameName.text = "t14save";
		w.OnActionClick();
		Frames(5);
		Assert.True(File.Exists(file));
		// The money is changed only after saving, so the load has to bring back the saved amount
		// to pass.
		hero.attribs["Geld"].val = money + 77;

		SaveLoadControl.showLoad();
		foreach (SaveGameEntry e in w.content.GetComponentsInChildren<SaveGameEntry>())
			if (e.entryname.text == "t14save") e.OnClick();
		// Clicking the row fills the details box, and its members label names the saved hero.
		Assert.Equal(hero.shortname, w.selGameInfo.members.text);
		w.OnActionClick();
		Frames(20);
		// The load builds new character objects, so the old hero reference no longer belongs to
		// the party.
		Assert.NotSame(hero, MCP.cp.ap.character[0]);
		Assert.Equal(money, MCP.cp.ap.character[0].attr("Geld"));

		w.OnSteamcloudChange(false);
		File.Delete(file);
		MCP.mInst.loadGameName = name;
		WindowManager.ForceCloseAllWindows();
		Object.Destroy(w.gameObject);
	}

	[Fact]
	public void AGameSavedOnAFloorTheDungeonLacksLoadsAtTheDungeonsEntrance() {
		TestGame.Start();
		// This records whether the party already had a state for dngship, so cleanup removes only
		// one that the load created.
		bool known = MCP.cp.dungeonstate.ContainsKey("dngship");
		// The running party as a save holds it, standing in dngship on a floor that the dungeon does not have.
		XmlSerializer x = new XmlSerializer(typeof(Party));
		StringWriter saved = new StringWriter();
		// The party prepares its fields for saving before it is serialized, as a real save would.
		MCP.cp.doSave();
		x.Serialize(saved, MCP.cp);
		// Deserializing gives a separate Party, so Assert.Same later shows that the load adopted
		// exactly this object.
		Party p = (Party)x.Deserialize(new StringReader(saved.ToString()));
		p.ap.loc.dungeon = "dngship";
		p.ap.loc.dlevel = 5;
		MCP.LoadGameStatic(p);
		// Up to 300 frames are allowed for the loading screen to close.
		for (int i = 0; i < 300 && MCP.mInst.loadingScreen.gameObject.activeSelf; i++) Engine.Frame();
		Assert.False(MCP.mInst.loadingScreen.gameObject.activeSelf);
		Assert.Same(p, MCP.cp);
		Assert.Equal(0, MCP.cp.ap.loc.dlevel);

		// The dungeon opens with a hint dialog that must be closed before the party leaves for
		// thorwal.
		Dialog._i.closeDialog(0);
		PartyBarTests.Load("thorwal");
		if (!known) MCP.cp.dungeonstate.Remove("dngship");
	}
}
