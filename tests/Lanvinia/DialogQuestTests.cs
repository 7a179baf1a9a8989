/*
 * Two dialog tests. The first builds a questbook from bare components and enters the innkeeper's
 * house, building 12 of thorwal, to open his dialog. Picking its only answer must end the dialog
 * and set the rat quest to step 1, and the questbook must then list that quest alone under its
 * localized title. The second registers a two-entry dialog whose entries forward to each other and
 * runs it on a background thread. Finishing within ten seconds shows that the depth cap stops the
 * forwarding.
 */
using System.Threading;
using System.Xml;
using UnityEngine;
using Xunit;

public class DialogQuestTests {
	static T Widget<T>(string name) where T : Component {
		// Every widget gets its own fresh GameObject.
		return new GameObject(name).AddComponent<T>();
	}

	[Fact]
	public void TheInnkeepersAnswerStartsTheRatQuestAndTheQuestbookListsIt() {
		TownView town = TownTriggerTests.Town();
		Dialog dlg = Dialog._i;
		QuestbookControl book = Widget<QuestbookControl>("Questbook");
		book.window = book.gameObject.AddComponent<UIPanel>();
		book.questbook = book.gameObject;
		book.listPanel = Widget<UIPanel>("List");
		book.csList = book.listPanel.gameObject.AddComponent<CraftyScroll>();
		book.csList.panel = book.listPanel.gameObject.AddComponent<CraftyDraggablePanel>();
		book.contentPanel = book.contentParentPanel = Widget<UIPanel>("Content");
		book.catButtons = new QuestbookButton[0];
		book.prefabHeadline = Widget<UILabel>("Headline").gameObject;
		GameObject entry = new GameObject("Entry");
		// The row prefab is inactive while its label and background are assigned, so its startup
		// sees them set.
		entry.SetActive(false);
		QuestbookEntry qbe = entry.AddComponent<QuestbookEntry>();
		qbe.lbl = entry.AddComponent<UILabel>();
		qbe.selBg = entry.AddComponent<UISprite>();
		entry.SetActive(true);
		book.prefabEntry = entry;
		Engine.Frame();

		// Entering the innkeeper's house (building 12 of thorwal) opens his dialog; its only answer is chosen.
		BuildingData house = Widget<BuildingData>("House");
		house.ut1 = "12";
		house.trigger = string.Empty;
		town.enteredTrigger(house);
		Assert.True(dlg.isVisible);
		dlg.closeDialog(dlg.btChoice[0].gameObject);
		Assert.False(dlg.isVisible);
		Assert.Null(town.cdlg); // the town's callback ended the dialog
		Assert.Equal(1, MCP.cp.getQuestState("q_rats").step);

		QuestbookControl.show();
		QuestbookEntry[] listed = book.listPanel.GetComponentsInChildren<QuestbookEntry>();
		Assert.Single(listed);
		Assert.Equal("q_rats", listed[0].id);
		Assert.Equal(LanveLio.Loca("quest_rats"), listed[0].lbl.text);
		WindowManager.ForceCloseAllWindows();
		// The quest state is removed so later tests start without the rat quest.
		MCP.cp.queststate.Remove("q_rats");
	}

	[Fact]
	public void EntriesThatOnlyForwardToEachOtherStopAtTheDepthCap() {
		TestGame.Start();
		XmlDocument doc = new XmlDocument();
		// Entry 1 answers to entry 2 and entry 2 back to entry 1, so only the depth cap can end
		// the chain.
		doc.LoadXml("<d><partner><id>loop</id></partner><text><id>1</id><adddata>255</adddata><response1 goto='2'/></text>"
			+ "<text><id>2</id><adddata>255</adddata><response1 goto='1'/></text></d>");
		DialogPartner loop = new DialogPartner(doc.SelectSingleNode("d/partner"));
		foreach (XmlNode n in doc.SelectNodes("d/text")) loop.data.Add(n["id"].InnerText, new DialogEntry(n));
		GeneralDialog.dialog.Add("loop", loop);
		// A background thread keeps a run that never ends from holding the test process open; Join
		// returns false after ten seconds.
		Thread run = new Thread(() => new GeneralDialog("loop", MCP.cp.ap, null, null).start()) { IsBackground = true };
		run.Start();
		bool ended = run.Join(10000);
		// Unregistered before the assertion, so a failure does not leave "loop" in the shared
		// dialog table.
		GeneralDialog.dialog.Remove("loop");
		Assert.True(ended);
	}
}
