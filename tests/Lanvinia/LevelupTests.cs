using System.IO;
using System.Linq;
using System.Xml.Serialization;
using PRIVIVAN.Model;
using UnityEngine;
using Xunit;

public class LevelupTests {
	static T Add<T>(Transform parent) where T : Component {
		return TestGame.Add<T>(typeof(T).Name, parent);
	}

	static UISlider Bar(Transform parent) {
		UISlider bar = Add<UISlider>(parent);
		bar.foreground = Add<UISprite>(bar.transform).transform;
		return bar;
	}

	// A list of skills or spells with its headline and the line that it copies for each.
	static CraftyListingGroup Group(Transform parent, GameObject line) {
		CraftyListingGroup g = Add<CraftyListingGroup>(parent);
		g.headline = Add<CraftyLocalize>(g.transform).gameObject.AddComponent<UILabel>();
		g.lineParent = g.gameObject;
		g.oneLinePrefab = line;
		return g;
	}

	static WeaponSkillView Weapon(Transform parent, string id) {
		WeaponSkillView w = Add<WeaponSkillView>(parent);
		w.dataID = w.locaID = id;
		w.atbase = w.atcval = w.atdelta = w.pabase = w.pacval = w.padelta = w.caption = Add<UILabel>(w.transform);
		w.atperc = w.paperc = Bar(w.transform);
		w.atLevelup = w.paLevelup = Add<UISprite>(w.transform).gameObject;
		return w;
	}

	static CraftyScroll Scroll(Transform parent) {
		CraftyScroll s = Add<CraftyScroll>(parent);
		s.slider = Bar(s.transform);
		return s;
	}

	static AttributeView Attribute(Transform parent, string id) {
		AttributeView a = Add<AttributeView>(parent);
		a.dataID = id;
		a.locaID = "chartext_" + id.ToLower();
		a.currentValue = a.caption = a.deltaValue = Add<UILabel>(a.transform);
		a.progressBar = Bar(a.transform);
		return a;
	}

	// The character screen's window with its pages and its level-up part, as its scene holds them, the scene loaded (its object is the screen's parent).
	static CharacterScreen Screen() {
		GameObject scene = new GameObject("CharScreen");
		scene.SetActive(false);
		Transform t = scene.transform;
		CharacterScreen cs = Add<CharacterScreen>(t);
		cs.window = Add<UIPanel>(t);
		cs.tabs = Enumerable.Range(0, 6).Select(i => Add<UIPanel>(t)).ToArray();
		cs.tabButtons = new UICraftyImageButton[0];
		cs.ItemPrefab = new GameObject("Item");
		cs.ItemPrefab.transform.parent = t;
		cs.pbLoad = cs.pbBP = Bar(t);
		cs.fgLoad = Add<UIFilledSprite>(t);
		cs.lblWeight = cs.lblMovement = cs.lblWealth = Add<UILabel>(t);
		cs.closeButton = new GameObject("Close");
		cs.closeButton.transform.parent = t;
		cs.header = Add<CharScreenHeader>(t);
		cs.header.labelState = Add<CraftyMultiLocalize>(t).gameObject.AddComponent<UILabel>();
		cs.header.labelGod = cs.header.labelName = Add<UILabel>(t);
		cs.header.texImage = Add<UITexture>(t);
		cs.header.posAttribs = new AttributeView[0];
		cs.header.body = new GameObject[0];
		cs.header.switchButtons = cs.closeButton;
		cs.basevals = Add<CharScreenBasevals>(t);
		cs.basevals.baseVals = new AttributeView[0];
		cs.fightvals = Add<CharScreenFightvals>(t);
		cs.fightvals.calcAttack = cs.fightvals.calcParry = cs.fightvals.calcRanged = Add<UILabel>(t);
		cs.fightvals.wskills = new[] { Weapon(t, "schwerter"), Weapon(t, "waffenlos") };
		GameObject line = TestGame.Fill(Add<OneListingLine>(t)).gameObject;
		cs.skills = Add<CharScreenSkills>(t);
		cs.skills.scrollPanel = Add<UIPanel>(t);
		cs.skills.lblTries = cs.skills.shortname = cs.skills.val = cs.skills.description = Add<UILabel>(t);
		cs.skills.scrollControl = Scroll(t);
		cs.skills.group1 = Enumerable.Range(0, 3).Select(i => Group(t, line)).ToArray();
		cs.skills.group2 = Enumerable.Range(0, 3).Select(i => Group(t, line)).ToArray();
		cs.spells = Add<CharScreenSpells>(t);
		cs.spells.scrollPanel = Add<UIPanel>(t);
		cs.spells.desc = cs.spells.desc2 = cs.spells.shortname = cs.spells.val = cs.spells.lblTries = cs.spells.valRange = Add<UILabel>(t);
		cs.spells.scrollControl = Scroll(t);
		cs.spells.group1 = Enumerable.Range(0, 6).Select(i => Group(t, line)).ToArray();
		cs.spells.group2 = Enumerable.Range(0, 6).Select(i => Group(t, line)).ToArray();
		cs.stats = Add<CharScreenStatusvals>(t);
		cs.stats.levelxp = cs.stats.sizeheight = Add<UILabel>(t);
		cs.stats.pbHunger = cs.stats.pbThirst = Bar(t);
		cs.stats.inibase = Attribute(t, "inibase");
		cs.stats.constitution = Attribute(t, "KO");
		cs.stats.expview = Add<ExperienceView>(t);
		CharScreenLevelup lu = cs.gameObject.AddComponent<CharScreenLevelup>();
		lu.levelupBG = Add<UIAnchor>(t).gameObject.AddComponent<UITexture>();
		lu.levelupText = lu.levelupHL = Add<UILabel>(t);
		lu.levelupInvCover = Add<BoxCollider>(t);
		lu.levelupAvailable = Add<UISprite>(t).gameObject;
		lu.levelupTextObject = lu.levelupText.gameObject;
		Add<ContainerItemWindow>(t);
		scene.SetActive(true);
		Engine.Frame();
		return cs;
	}

	// A click on a dialog's choice, or on a dialog without choices.
	static void Answer(int choice) {
		Assert.True(Dialog._i.isVisible);
		if (choice < 0)
			Dialog._i.cancelDialog();
		else
			Dialog._i.closeDialog(Dialog._i.btChoice[choice].gameObject);
	}

	// The party's first hero as a hero file holds him, so that the party's own stays as it is, with the XP of the next level.
	static PlayerCharacter Hero() {
		XmlSerializer ser = new XmlSerializer(typeof(PlayerCharacter));
		StringWriter file = new StringWriter();
		ser.Serialize(file, MCP.cp.ap.character[0]);
		PlayerCharacter pc = (PlayerCharacter)ser.Deserialize(new StringReader(file.ToString()));
		pc.doLoad();
		pc.attribs["XP"].val = BaseSettings.getNextLevelXP(pc.level);
		return pc;
	}

	[Fact]
	public void WithEnoughXPTheLevelupRunsOnTheCharacterScreenAndLevelAndLifeRise() {
		TestGame.Start();
		CharacterScreen cs = Screen();
		PlayerCharacter pc = Hero();
		int level = pc.level;
		int le = pc.attribs["LE"].val;
		CharScreenLevelup lu = cs.GetComponent<CharScreenLevelup>();

		MCP.ShowCharacter(pc);
		Assert.True(lu.levelupAvailable.activeSelf);
		cs.startLevelup();
		Assert.True(cs.inLevelupMode);
		Answer(1); // no automatic level-up
		Answer(-1); // the life gained
		Answer(0); // a positive attribute to raise
		Answer(-1);
		Answer(0); // a negative attribute to lower
		Answer(-1);
		Answer(-1); // on to the skills
		Assert.Equal(level + 1, pc.level);
		Assert.True(pc.attribs["LE"].val > le);
		OneListingLine[] lines = cs.skills.group1[1].GetComponentsInChildren<OneListingLine>();
		Assert.Equal(new[] { "wildnisleben", "orientierung", "zechen" }, lines.Select(l => l.skill.skillname));
		cs.fightvals.wskills[0].OnATLevelup();
		Assert.Equal(pc.klasse.skillUps - 1, lu.levelupinfo.skillUps);
		// A skill at 0 rises at each try, twice at most: the rest of the points go two to each skill.
		cs.fightvals.wskills[0].OnPALevelup();
		cs.fightvals.wskills[1].OnATLevelup();
		cs.fightvals.wskills[1].OnPALevelup();
		foreach (OneListingLine l in lines) {
			l.doLevelup();
			l.doLevelup();
		}
		Engine.Frame(2f);
		Assert.False(cs.inLevelupMode);
		Assert.Equal(2, pc.skills["zechen"].val);

		WindowManager.CloseTopmostWindow(); // Escape
		Engine.Frame();
		Assert.False(cs.isVisible);
		Object.Destroy(cs.transform.parent.gameObject);
	}

	[Fact]
	public void AnsweredYesTheAutomaticLevelupSpendsEveryUpOnTheClassListsOfAMage() {
		TestGame.Start();
		CharacterScreen cs = Screen();
		PlayerCharacter pc = Hero();
		pc.klasse = CharacterClass.repo["magier"];
		CharScreenLevelup lu = cs.GetComponent<CharScreenLevelup>();

		MCP.ShowCharacter(pc);
		cs.startLevelup();
		Answer(0); // the automatic level-up
		Engine.Frame(2f); // on to the spells
		Engine.Frame(2f); // and to the end
		Assert.False(Dialog._i.isVisible);
		Assert.False(cs.inLevelupMode);
		Assert.Equal(new[] { 0, 0, 0, 0 }, new[] { lu.levelupinfo.posUps, lu.levelupinfo.negUps, lu.levelupinfo.skillUps, lu.levelupinfo.spellUps });
		// The mage's first attributes, as all of the hero's are alike.
		Assert.Contains("Positive Attribute Improvement: KL,", CraftyConsole.inst.consoleout.text);
		Assert.Contains("Negative Attribute Improvement: TA,", CraftyConsole.inst.consoleout.text);

		WindowManager.CloseTopmostWindow();
		Engine.Frame();
		Object.Destroy(cs.transform.parent.gameObject);
	}

	// Each step of an automatic level-up ends, even with nothing left to spend or points that no list entry can take.
	[Fact]
	public void TheAutomaticLevelupEndsWithoutSpellUpsWithPointsNoSkillTakesAndWithItsFirstAttributeAtTheMaximum() {
		TestGame.Start();
		CharacterScreen cs = Screen();
		CharScreenLevelup lu = cs.GetComponent<CharScreenLevelup>();
		System.Action<PlayerCharacter> auto = pc => {
			MCP.ShowCharacter(pc);
			cs.startLevelup();
			Answer(0);
			Engine.Frame(2f);
		};

		// Grand meditation takes the mage's only spell-up.
		PlayerCharacter mage = Hero();
		mage.klasse = new CharacterClass(CharacterClass.repo["magier"]);
		System.Xml.XmlDocument gm = new System.Xml.XmlDocument();
		gm.LoadXml("<grandmeditation><cost>1</cost><gain>1W6</gain></grandmeditation>");
		mage.klasse.grandmedi = new CharacterClass.GrandMeditation(gm.DocumentElement);
		auto(mage);
		Engine.Frame(2f);
		Engine.Frame(2f);
		Assert.False(cs.inLevelupMode);

		// Every skill on the list is at the maximum: the points left are told, then the level-up ends.
		PlayerCharacter full = Hero();
		foreach (string id in full.klasse.AutoLevelUpSkills)
			(full.skills.ContainsKey(id) ? (Skill)full.skills[id] : full.weaponskills[id]).val = GlobalSettings.charset.maxSkill;
		auto(full);
		Answer(-1); // the life gained
		Answer(-1);
		Engine.Frame();
		Assert.False(cs.inLevelupMode);

		// KK comes first on the list and has the lowest score, but it is at the maximum, so KL is raised.
		PlayerCharacter strong = Hero();
		foreach (string a in GlobalSettings.charset.levelup.positiveAttributes)
			strong.attribs[a].val = GlobalSettings.charset.maxAttr - (a == "KL" ? 1 : 0);
		auto(strong);
		Answer(-1);
		Engine.Frame(2f);
		Assert.Equal(0, lu.levelupinfo.posUps);
		Assert.False(cs.inLevelupMode);

		WindowManager.CloseTopmostWindow();
		Engine.Frame();
		Object.Destroy(cs.transform.parent.gameObject);
	}

	[Fact]
	public void AStackTakenFromAChestThatIsTooHeavyForTheHeroStaysInTheChest() {
		TestGame.Start();
		CharacterScreen cs = Screen();
		CraftySlider amount = TownBuildingTests.Boxes(cs.transform.parent);
		ContainerItemWindow.inst.limits = Add<UILabel>(cs.transform.parent);
		PlayerCharacter pc = Hero();
		pc.attribs["KK"].val = 0; // he can carry nothing more
		MCP.ShowCharacter(pc);
		CraftyDDContainer chest = Add<CraftyDDContainer>(cs.transform.parent), slot = Add<CraftyDDContainer>(cs.transform.parent);
		chest.name = "container0";
		slot.name = pc.inventory.Keys.First(k => k.StartsWith("inventory") && pc.inventory[k] == null);
		CraftyDDItem arrows = Add<CraftyDDItem>(chest.transform);
		arrows.itm = new Item(11) { count = 5 };

		cs.UpdateItemPosition(chest, slot, arrows);
		amount.OnSubmit("5");
		Assert.Equal(5, arrows.itm.count);
		Assert.Null(pc.inventory[slot.name]);
		GameHost.box.closeMessageBox(); // too heavy for him

		WindowManager.CloseTopmostWindow();
		Engine.Frame();
		Object.Destroy(cs.transform.parent.gameObject);
	}
}
