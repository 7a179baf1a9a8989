using System.Xml;
using PRIVIVAN.Model;
using Tests.PRIVIVAN;
using Xunit;

public class TavernBillTests {
	static XmlNode Node(string xml) {
		XmlDocument doc = new XmlDocument();
		doc.LoadXml(xml);
		return doc.DocumentElement;
	}

	// The tavern's dialog made of the given entries, in place of the game's dialogs (which the caller hands back).
	internal static void Tavern(params string[] entries) {
		DialogPartner tavern = new DialogPartner(Node("<partner><id>tavern_1</id></partner>"));
		foreach (string t in entries) {
			DialogEntry e = new DialogEntry(Node(t));
			tavern.data[e.id] = e;
		}
		GeneralDialog.dialog = new System.Collections.Generic.Dictionary<string, DialogPartner>();
		GeneralDialog.dialog["tavern_1"] = tavern;
	}

	[Fact]
	public void PayingTheBillChargesTheRound() {
		PlayerCharacter pc = GameData.Hero();
		// The started game's party, settings and dialogs are handed back at the end.
		Party game = MCP.cp;
		GlobalSettings.TavernSettings settings = GlobalSettings.tavern;
		System.Collections.Generic.Dictionary<string, DialogPartner> dialogs = GeneralDialog.dialog;
		MCP.cp = MCPIF.cp;
		GlobalSettings.tavern = new GlobalSettings.TavernSettings();
		pc.attribs["Geld"].val = 290;
		Tavern("<text><id>1</id><adddata>calcround</adddata><empty>true</empty><response1 goto=\"2\"/><response2 goto=\"leave\"/></text>",
				"<text><id>2</id><adddata>paybill</adddata><empty>true</empty><response1 goto=\"leave\"/></text>");
		string result = null;
		new TavernDialog(MCP.cp.ap, r => result = r, null).start();
		Assert.Equal("leave", result);
		// One round at price class 1, rounded up to 10.
		Assert.Equal(280, pc.attr("Geld"));
		MCP.cp = game;
		GlobalSettings.tavern = settings;
		GeneralDialog.dialog = dialogs;
	}

	// A dialog started without the tavern's crowd rolls it when an entry asks for it.
	[Fact]
	public void AnUnsetCrowdIsRolledWhenTheDialogAsksForIt() {
		System.Collections.Generic.Dictionary<string, DialogPartner> dialogs = GeneralDialog.dialog;
		Tavern("<text><id>1</id><adddata>byfill</adddata><empty>true</empty><response1 goto=\"fill1\"/><response2 goto=\"fill2\"/><response3 goto=\"fill3\"/></text>");
		string result = null;
		TavernDialog talk = new TavernDialog(new PartyPart(), r => result = r, null);
		talk.start();
		GeneralDialog.dialog = dialogs;
		Assert.Equal("fill" + talk.fillstate, result);
	}
}
