/*
 * Runs town triggers in the started game's thorwal. The tests build a building trigger of a given
 * type with Building and call the town's enteredTrigger method. One test registers a quest house
 * trigger and checks that its script sets a special state. One opens a tavern-and-inn building and
 * moves between the two inside controllers. The last checks that cancelling a character choice
 * still calls a script callback with -1.
 */
using System.Collections.Generic;
using System.Xml;
using PRIVIVAN;
using PRIVIVAN.Model;
using UnityEngine;
using Xunit;

public class TownTriggerTests {
	// The started game in thorwal, the town that the host built for its level.
	internal static TownView Town() {
		TestGame.Start();
		return (TownView)MCP.mInst.currentLocation;
	}

	/// <summary>
	/// A bare building of the given trigger type with an empty trigger script.
	/// </summary>
	static BuildingData Building(TriggerType tt) {
		BuildingData bd = new GameObject(tt.ToString()).AddComponent<BuildingData>();
		bd.triggertyp = tt;
		bd.ut1 = "7";
		bd.trigger = string.Empty;
		return bd;
	}

	[Fact]
	public void HouseTriggerTypedWithTheDeclaredNameFires() {
		TownView town = Town();
		XmlDocument doc = new XmlDocument();
		doc.LoadXml("<quest><id>q_smith</id><housetrigger town='thorwal' type='schmied'>setSpecialState('smith', 'met');</housetrigger></quest>");
		QuestDefinition q = new QuestDefinition(doc.DocumentElement);
		QuestDefinition.quest["q_smith"] = q;
		// Registering the quest alone is not enough; the town looks up house triggers in this
		// shared list.
		QuestDefinition.trigger.AddRange(q.housetrigger);
		GameObject book = new GameObject("Questbook");
		book.SetActive(false);
		QuestbookControl.mInst = book.AddComponent<QuestbookControl>();

		town.enteredTrigger(Building(TriggerType.schmied));
		// The quest is taken out before the assert, so a failure does not leave it active for
		// later tests.
		QuestDefinition.quest.Remove("q_smith");
		QuestDefinition.trigger.RemoveAll(t => t.triggers == "q_smith");
		Assert.Equal("met", town.getSpecialState("smith"));
	}

	[Fact]
	public void TavernAndInnOpensItsTavernWhoseRoomLeadsToTheInnAndBack() {
		TownView town = Town();
		TavernController tavern = new GameObject("tavernControl").AddComponent<TavernController>();
		HostelController inn = new GameObject("hostelControl").AddComponent<HostelController>();
		// These are the inside controllers that the building and the menu clicks switch between.
		MCP.mInst.houseControl = new List<InsideSceneController> { tavern, inn };
		MCP.mInst.insideScenes["tavern"] = new GameObject("tavernScene").AddComponent<InsideScene>().gameObject;
		MCP.mInst.insideScenes["hostel"] = new GameObject("hostelScene").AddComponent<InsideScene>().gameObject;

		town.enteredTrigger(Building(TriggerType.taverneundherberge));
		Assert.Same(tavern, MCP.mInst.currentControl);
		tavern.handleMenuClick("hostel");
		Assert.Same(inn, MCP.mInst.currentControl);
		inn.handleMenuClick("tavern");
		Assert.Same(tavern, MCP.mInst.currentControl);
		// Left open, the tavern would take the next inside scene that a later test loads.
		MCP.mInst.currentControl = null;
	}

	[Fact]
	public void AChoiceWhoseCallbackSaysAlwaysInCapitalsStillAnswersACancel() {
		TownView town = Town();
		GameObject boxes = new GameObject("Boxes");
		TownBuildingTests.Boxes(boxes.transform);
		// The variable starts at 9, so reading -1 proves that the callback ran with the cancel
		// value.
		town.engine.Execute("var picked = 9; function OnPickAlways(ep) { picked = ep; }");
		town.chooseSingleCharacter("text_whoforamen", "OnPickAlways");
		// Closing the choice window without picking counts as a cancel.
		WindowManager.CloseTopmostWindow();
		Object.DestroyImmediate(boxes);
		Assert.Equal(-1, town.engine.Evaluate<int>("picked"));
	}
}
