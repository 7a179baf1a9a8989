using System.Linq;
using PRIVIVAN.Model;
using UnityEngine;
using Xunit;

// dngship's shut door and chest on its floor 0, opened by a lock pick and by Foramen.
public class DungeonTests {
	static DungeonDoor door;
	static Chest chest;
	static DungeonState before;
	static bool hint;

	// Into dngship as on a first visit, with the boxes that its menus ask in (under the object returned).
	static GameObject Enter() {
		TestGame.Start();
		MCP.cp.dungeonstate.TryGetValue("dngship", out before);
		MCP.cp.dungeonstate.Remove("dngship");
		hint = MCP.cp.dungeonhint;
		PartyBarTests.Load("dngship");
		door = GameObject.Find("dngship").GetComponentInChildren<DungeonDoor>();
		chest = GameObject.Find("dngship").GetComponentInChildren<Chest>();
		Dialog._i.closeDialog(0);
		GameObject under = new GameObject("Boxes");
		TownBuildingTests.Boxes(under.transform);
		under.SetActive(false);
		RadialMenu menu = TestGame.Fill(TestGame.Add<RadialMenu>("RadialMenu", under.transform));
		menu.prefabIcon.AddComponent<RadialMenuIcon>();
		under.SetActive(true);
		return under;
	}

	// A magier as the generator makes him, from the starting game's hero, in the party with his AE.
	internal static PlayerCharacter Magier() {
		PlayerCharacter m = TestGame.StartingHero();
		m.klasse.cclass = "magier";
		m.doLoad();
		CharacterClass.repo["magier"].initSkillsAndSpells(m);
		m.attribs["AE"].val = m.attribs["cAE"].val = 30;
		DDCharacters.AddCharacter(m);
		return m;
	}

	static void Leave(GameObject under) {
		WindowManager.ForceCloseAllWindows();
		Object.DestroyImmediate(under);
		PartyBarTests.Load("thorwal");
		MCP.cp.dungeonstate.Remove("dngship");
		if (before != null) MCP.cp.dungeonstate.Add("dngship", before);
		MCP.cp.dungeonhint = hint;
	}

	// Up to 20 tries: the object clicked, its menu's entry chosen for the hero; until it opens, each try's failure is told by one of the failure texts.
	static void Open(DungeonInteractionObject obj, System.Action click, string entry, PlayerCharacter who, System.Action beforeTry, params string[] failures) {
		for (int i = 0; i < 20 && obj.lockstate != LockableState.open; i++) {
			beforeTry();
			click();
			((DungeonView)MCP.mInst.currentLocation).handleMenuClick(entry);
			CharChoiceBox.toggleSelection(who);
			if (obj.lockstate != LockableState.open) {
				Assert.Contains(GameHost.box.text.text, failures.Select(f => LanveLio.Loca(f, who.shortname)));
				GameHost.box.closeMessageBox();
			}
		}
		Assert.Equal(LockableState.open, obj.lockstate);
	}

	[Fact]
	public void AHeroWithALockPickPicksTheShutDoorsLockOrIsToldHeFailed() {
		GameObject boxes = Enter();
		DungeonView dungeon = (DungeonView)MCP.mInst.currentLocation;
		PlayerCharacter pc = MCP.cp.ap.character[0];
		Item pick = new Item(7);
		pc.addToInventory(pick);
		int skill = pc.skills["schloesser"].val;
		pc.skills["schloesser"].val = 10;
		Assert.Equal(LockableState.closed, door.lockstate);
		// A failure may break the pick, which is mended for the next try.
		Open(door, () => dungeon.doorClicked(door), "pick", pc, () => { pick.isBroken = false; pc.sanitycheck(); }, "text_lockpickfail", "text_lockpickbreakfail");
		pc.removeItemFromInventory(7, 1, false);
		pc.skills["schloesser"].val = skill;
		Leave(boxes);
	}

	[Fact]
	public void AMagierOpensTheChestByForamenAndItsItemsGoIntoThePacksThroughTheLootWindow() {
		GameObject boxes = Enter();
		DungeonView dungeon = (DungeonView)MCP.mInst.currentLocation;
		LootController loot = TradeTests.Loot(boxes.transform);
		PlayerCharacter m = Magier();
		PartyPart party = MCP.cp.ap;
		int potions = party.getItemCount(4), flasks = party.getItemCount(6);
		Assert.Equal(LockableState.closed, chest.lockstate);
		Open(chest, () => dungeon.chestClicked(chest), "foramen", m, () => m.attribs["cAE"].val = 30, "text_foramenfail", "text_foramenbadfail");
		for (int i = 0; i < 5 && !loot.isVisible; i++) Engine.Frame(1f);
		loot.autoLoot();
		Assert.Equal(potions + 2, party.getItemCount(4));
		Assert.Equal(flasks + 1, party.getItemCount(6));
		Assert.Empty(MCP.cp.dungeonstate["dngship"].itemset["chest_0_1"].entry);
		party.removeInventoryItem(4, 2);
		party.removeInventoryItem(6, 1);
		party.removeCharacter(m);
		DDCharacters.RemoveCharacter(m);
		Leave(boxes);
	}

	// A secret door whose one clip closed it backwards runs that clip forward again when a script forces it open.
	[Fact]
	public void AScriptForcingAShutSecretDoorOpenPlaysItsOneClipForward() {
		GameObject boxes = Enter();
		SecretDoor wall = new GameObject("SecretDoor").AddComponent<SecretDoor>();
		wall.transform.parent = door.transform.parent;
		wall.doorid = 9;
		wall.anim = wall.gameObject.AddComponent<Animation>();
		wall.toopen = wall.toclose = new AnimationClip { name = "wall" };
		wall.dds = door.dds;
		wall.lockstate = LockableState.open;
		MCP.mInst.currentLocation.engine.Execute("setDoorState('9', 1); forceDoorState('9', 2);");
		Assert.Equal(LockableState.open, wall.lockstate);
		Assert.Equal(1f, wall.anim["wall"].speed);
		Leave(boxes);
	}

	[Fact]
	public void AFightKnownNowhereIsRefusedAndTheFloorsTriggersStillFire() {
		GameObject boxes = Enter();
		DungeonView dungeon = (DungeonView)MCP.mInst.currentLocation;
		string last = MCP.cp.ap.lastTrigger;
		Assert.Throws<RPGException>(() => dungeon.startBattle("nofight"));
		dungeon.triggerEntered("0_nowhere");
		string fired = MCP.cp.ap.lastTrigger;
		MCP.cp.ap.lastTrigger = last;
		Leave(boxes);
		Assert.Equal("0_nowhere", fired);
	}
}
