/*
 * Tests the character generator end to end. A generator scene is wired by hand from bare UI
 * components while inactive. Once active, the test localizes it, picks the last class, names the
 * hero, rolls, exchanges points and saves. It then reads the one new file in the character folder
 * back as a hero. The finally block deletes the saved files and tears the scene down even when an
 * assertion fails.
 */
using System.IO;
using System.Linq;
using PRIVIVAN.Model;
using UnityEngine;
using Xunit;

public class CharacterGeneratorTests {
	// An attribute's field: its value, caption, minimum and hover background.
	static oneEntry Entry(Transform parent) {
		// Each widget is a child of the entry, so the entry and its labels move and are destroyed
		// together.
		oneEntry e = TestGame.Add<oneEntry>("Entry", parent);
		e.val = TestGame.Add<UILabel>("Val", e.transform);
		e.caption = TestGame.Add<UILabel>("Caption", e.transform);
		e.min = TestGame.Add<UILabel>("Min", e.transform);
		e.hoverBg = TestGame.Add<UIPanel>("Hover", e.transform);
		return e;
	}

	/// <summary>
	/// A button with its caption label as a child, wired as the button's targetLabel.
	/// </summary>
	static UICraftyImageButton Button(string name, Transform parent) {
		UICraftyImageButton b = TestGame.Add<UICraftyImageButton>(name, parent);
		b.targetLabel = TestGame.Add<UILabel>("Caption", b.transform);
		return b;
	}

	[Fact]
	public void AHeroIsRolledExchangedNamedAndSavedAndListedWithItsClassAndLevel() {
		TestGame.Start();
		GameObject scene = new GameObject("Chargen");
		// Unity defers Awake and OnEnable of components on an inactive object, so the generator
		// starts only after every field below is assigned.
		scene.SetActive(false);
		Transform t = scene.transform;
		CharLoadScreen load = TestGame.Add<CharLoadScreen>("CharLoad", t);
		load.window = TestGame.Add<UIPanel>("Window", load.transform);
		CharacterGenerator cg = TestGame.Add<CharacterGenerator>("CharacterGenerator", t);
		cg.window = TestGame.Add<UIPanel>("Window", t);
		// Seven positive and seven negative attribute fields. The order positive-then-negative is
		// what lets the rolled values be split with Take(7) and Skip(7) further down.
		cg.positiveVals = Enumerable.Range(0, 7).Select(i => Entry(t)).ToArray();
		cg.negativeVals = Enumerable.Range(0, 7).Select(i => Entry(t)).ToArray();
		cg.baseValues = Enumerable.Range(0, 4).Select(i => TestGame.Add<UILabel>("Base", t)).ToArray();
		cg.baseCaptions = Enumerable.Range(0, 4).Select(i => TestGame.Add<UILabel>("BaseCaption", t)).ToArray();
		cg.shortName = TestGame.Add<UIInput>("ShortName", t);
		cg.longName = TestGame.Add<UIInput>("LongName", t);
		cg.classDD = TestGame.Add<UICraftyPopupList>("Class", t);
		cg.classDD.eventReceiver = cg.gameObject;
		// The popup reports a changed selection by sending this message name to the generator's
		// object.
		cg.classDD.functionName = "OnClassChange";
		cg.btGender = Button("Gender", t);
		cg.rollResult = TestGame.Add<UILabel>("RollResult", t);
		cg.btRoll = Button("Roll", t);
		cg.btExchange = Button("Exchange", t);
		cg.btSave = Button("Save", t);
		cg.charImage = TestGame.Add<UITexture>("Picture", t);
		cg.vischarParent = new GameObject("Avatar");
		cg.vischarParent.transform.parent = t;
		scene.SetActive(true);
		Engine.Frame();
		cg.OnLocalize(); // as the language's broadcast reaches it
		CharacterGenerator.show();
		cg.classDD.selectionIndex = cg.classDD.items.Count - 1; // a click on the last class
		cg.regenName(); // the name button
		Assert.DoesNotContain("name_", cg.longName.text);

		cg.OnRoll();
		// After a roll, clicking every field once is what the test expects to enable saving.
		foreach (oneEntry e in cg.positiveVals.Concat(cg.negativeVals)) e.OnClick();
		Assert.True(cg.btSave.isEnabled);
		// Snapshot of the rolled values before the exchange, so its effect can be measured as a
		// difference in sums.
		int[] rolled = cg.positiveVals.Concat(cg.negativeVals).Select(e => e.cVal).ToArray();
		cg.OnExchange();
		cg.positiveVals.OrderBy(e => e.cVal).First().OnClick();
		foreach (oneEntry e in cg.negativeVals.OrderBy(e => e.cVal).Take(2).ToArray()) e.OnClick();
		// One click on the lowest positive field must add exactly 1 to the positive total, and two
		// clicks on the two lowest negative fields must add 2 to the negative total.
		Assert.Equal(rolled.Take(7).Sum() + 1, cg.positiveVals.Sum(e => e.cVal));
		Assert.Equal(rolled.Skip(7).Sum() + 2, cg.negativeVals.Sum(e => e.cVal));

		cg.shortName.text = "Testheld";
		cg.longName.text = "Testheld Alriksson";
		string klasse = cg.classDD.selection;
		string[] before = Directory.GetFiles(GlobalSettings.CharacterPath);
		cg.OnSave();
		// The new save is found by comparing the folder before and after OnSave; Assert.Single
		// below requires exactly one new file.
		string[] saved = Directory.GetFiles(GlobalSettings.CharacterPath).Except(before).ToArray();
		try {
			LoadPlayerChar hero = new LoadPlayerChar(Assert.Single(saved));
			Assert.Equal("Testheld Alriksson", hero.longname);
			// The last entry in the class list is expected to be the magier.
			Assert.Equal("magier", hero.cc.id);
			Assert.Equal(0, hero.level);
			Assert.Contains(klasse, hero.stats);
		} finally {
			foreach (string f in saved) File.Delete(f);
			WindowManager.ForceCloseAllWindows();
			Object.Destroy(scene);
		}
	}
}
